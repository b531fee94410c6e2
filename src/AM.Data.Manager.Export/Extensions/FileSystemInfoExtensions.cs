/*
 * Tests the Directory attribute flag so the exporter can tell folders from files while walking
 * FileSystemInfo items.
 */
using System.IO;
using BraviDor.Data.Threading;

namespace AM.Data.Manager.Export.Extensions
{
    public static class FileSystemInfoExtensions
    {
        public static bool IsDirectory(this FileSystemInfo fileSystemInfo)
        {
            return (fileSystemInfo.Attributes & FileAttributes.Directory) == FileAttributes.Directory;
        }
    }
}
