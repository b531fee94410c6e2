/*
 * Builds environment folder paths. Each environment lives in a subfolder of the given root, named
 * by its Guid's default string form: lowercase hex with hyphens.
 */
using System;
using System.IO;

namespace AM.Data.Share.Paths
{
    public class AmEnvironmentPath
    {
        private readonly string _environmentsRoot;

        public AmEnvironmentPath(string environmentsRoot)
        {
            _environmentsRoot = environmentsRoot;
        }

        public string GetEnvironmentsRootDirectory()
        {
            return _environmentsRoot;
        }

        public string GetEnvironmentDirectory(Guid environmentId)
        {
            return Path.Combine(GetEnvironmentsRootDirectory(), environmentId.ToString());
        }
    }
}
