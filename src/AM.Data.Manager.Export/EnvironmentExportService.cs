/*
 * Packages an environment's directory into a temporary archive for download, and unpacks an
 * uploaded archive back into the environments share. Export writes a uniquely named .amenv temp
 * file through EnvironmentExporter and returns it as a read-only stream that deletes the file when
 * closed. Import looks in the upload's temp folder for the first .amenv file and passes it to
 * EnvironmentImporter. It then removes the upload folder whether or not an archive was found.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AM.Data.Share.Paths;
using BraviDor.Data;
using BraviDor.Data.Threading;
using Microsoft.Extensions.Logging;

namespace AM.Data.Manager.Export
{
    public class EnvironmentExportService : IEnvironmentExportService
    {
        private readonly IAmSharePath _sharePath;
        private readonly ILogger<EnvironmentExportService> _logger;

        public EnvironmentExportService(IAmSharePath sharePath, ILogger<EnvironmentExportService> logger)
        {
            _sharePath = sharePath;
            _logger = logger;
        }

        public Stream ExportToTemp(Guid environmentId)
        {
            string environmentOutputTempPath = AmTemp.NewTempFile($"{Guid.NewGuid()}.amenv");

            EnvironmentExporter environmentExporter = new EnvironmentExporter(_sharePath, environmentId);
            environmentExporter.Export(environmentOutputTempPath);

            // DeleteOnClose ties the temp file's lifetime to the returned stream: the caller must
            // dispose it, and disposing removes the file.
            return new FileStream(environmentOutputTempPath, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, FileOptions.DeleteOnClose);
        }

        public async Task<EnvironmentInfo> ImportFromTemp(Guid uploadId, IProgress<IProgressInfo> progress)
        {
            EnvironmentInfo environment = null;

            var uploadDirectoryPath = AmTemp.GetTempPath(uploadId.ToString());

            DirectoryInfo uploadDirectory = new DirectoryInfo(uploadDirectoryPath);

            // The extension comparison is case-sensitive, so a file named X.AMENV is not picked
            // up; with no match, the method returns null.
            FileInfo amEnvFile = uploadDirectory.EnumerateFiles().FirstOrDefault(f => f.Extension == ".amenv");
            if (amEnvFile != null)
            {
                EnvironmentImporter importer = new EnvironmentImporter(_sharePath);
                environment = await importer.Import(amEnvFile.FullName, progress);
            }

            // This step is reached only when the import succeeds or no archive is present; an
            // exception thrown by Import propagates and skips it.
            await CleanupUploadFolder(uploadDirectoryPath);

            return environment;
        }

        private async Task CleanupUploadFolder(string path)
        {
            await Task.Run(() =>
            {
                try
                {
                    AmTemp.DeleteDirectory(path, true);
                }
                catch (Exception e)
                {
                    // Deletion errors are logged and swallowed, so a failed cleanup does not fail
                    // an import that has already completed.
                    _logger.LogError(e, "Temp folder deletion failed.");
                }
            });
        }
    }
}
