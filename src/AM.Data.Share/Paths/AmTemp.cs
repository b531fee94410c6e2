/*
 * Names paths under an "AM" folder in the system temp directory.
 */
using System.IO;

namespace AM.Data.Share.Paths
{
    public static class AmTemp
    {
        /// <summary>
        /// The temp root is computed once, when the type is first used.
        /// </summary>
        private static readonly string TempRoot = Path.Combine(Path.GetTempPath(), "AM");

        public static string GetTempPath(string name)
        {
            return Path.Combine(TempRoot, name);
        }

        public static string NewTempFile(string fileName)
        {
            Directory.CreateDirectory(TempRoot);
            // NewTempFile creates only the AM folder and returns a path; it does not create the
            // file itself.
            return GetTempPath(fileName);
        }

        public static void DeleteDirectory(string path, bool recursive)
        {
            Directory.Delete(path, recursive);
        }
    }
}
