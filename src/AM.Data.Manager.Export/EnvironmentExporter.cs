/*
 * Writes one environment's directory tree into a zip archive whose entries all sit under a
 * top-level folder named after the environment id. That is the layout the importer requires. Files
 * and subfolders are walked recursively, and anything inside the auditing, imagedeployment,
 * logging or monitoring subfolders is left out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using AM.Data.Manager.Export.Extensions;
using AM.Data.Share.Paths;

namespace AM.Data.Manager.Export
{
    public class EnvironmentExporter
    {
        private readonly IAmSharePath _sharePath;
        private readonly Guid _environmentId;
        /// <summary>
        /// These are names of subfolders directly under the environment directory whose contents
        /// are skipped; ShouldExclude matches them by path prefix.
        /// </summary>
        private readonly List<string> _exclusionList = new List<string>() { "auditing", "imagedeployment", "logging", "monitoring" };

        public EnvironmentExporter(IAmSharePath sharePath, Guid environmentId)
        {
            _sharePath = sharePath;
            _environmentId = environmentId;
        }

        public void Export(string outputPath)
        {
            string envPath = _sharePath.Environment.GetEnvironmentDirectory(_environmentId);

            DirectoryInfo envDirectory = new DirectoryInfo(envPath);
            if (!Directory.Exists(envPath))
            {
                throw new DirectoryNotFoundException();
            }

            using (var stream = new FileStream(outputPath, FileMode.Create))
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create))
            {
                // This explicit directory entry makes the id folder exist in the archive even when
                // the directory is empty or every item is excluded.
                zip.CreateEntry($"{_environmentId}/");

                foreach (var file in envDirectory.EnumerateFileSystemInfos("*", SearchOption.AllDirectories))
                {
                    if (!ShouldExclude(envPath, file))
                    {
                        // Strips the environment path and its separator and prefixes the id. For
                        // example, <env>\config\environment.xml becomes
                        // <id>\config\environment.xml.
                        var itemRelativePath = Path.Combine(_environmentId.ToString(), file.FullName.Substring(envPath.Length + 1));

                        if (file.IsDirectory())
                        {
                            zip.CreateEntry($"{itemRelativePath}/");
                        }
                        else
                        {
                            zip.CreateEntryFromFile(file.FullName, itemRelativePath);
                        }
                    }
                }
            }
        }

        private bool ShouldExclude(string sourcePath, FileSystemInfo file)
        {
            // Appending a separator to directories lets an excluded folder match itself, so
            // <env>\logging\ is caught. A sibling such as <env>\loggingold\ or a top-level file
            // named logging is not caught.
            var testPath = file.IsDirectory() ? $"{file.FullName}{Path.DirectorySeparatorChar}" : file.FullName;

            foreach (var path in _exclusionList)
            {
                if (testPath.StartsWith($"{Path.Combine(sourcePath, path)}{Path.DirectorySeparatorChar}"))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
