/*
 * Resolves the share root to an absolute path against the current directory, so relative roots
 * work, and places environments under its "environments" subfolder.
 */
using System.IO;

namespace AM.Data.Share.Paths
{
    public class AmSharePath : IAmSharePath
    {
        public AmSharePath(string rootPath)
        {
            Environment = new AmEnvironmentPath(Path.Combine(Path.GetFullPath(rootPath), "environments"));
        }

        public AmEnvironmentPath Environment { get; }
    }
}
