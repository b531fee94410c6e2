/*
 * Restores an environment from an .amenv zip into the environments root on the share. It first
 * reads the id and name from the archive's environment.xml. It then rejects the whole archive if
 * any entry would land outside that id's folder, and only after that extracts with progress
 * reporting. A missing file raises FileNotFoundException; a malformed archive raises
 * InvalidFileException.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;
using AM.Data.Manager.Export.Exceptions;
using AM.Data.Manager.Export.Extensions;
using AM.Data.Share.Paths;
using BraviDor.Data.Threading;

namespace AM.Data.Manager.Export
{
    public class EnvironmentImporter
    {
        /// <summary>
        /// Matches a GUID-shaped folder at the archive root followed by config/environment.xml,
        /// accepting either slash. Guid.Parse later decides whether the folder name is a real id.
        /// </summary>
        private const string EnvironmentXmlRegex = @"^[a-z0-9]{8}-[a-z0-9]{4}-[a-z0-9]{4}-[a-z0-9]{4}-[a-z0-9]{12}[\\\/]config[\\\/]environment.xml$";

        private readonly IAmSharePath _sharePath;

        public EnvironmentImporter(IAmSharePath sharePath)
        {
            _sharePath = sharePath;
        }

        public async Task<EnvironmentInfo> Import(string path, IProgress<ProgressInfo> progress)
        {
            if (!File.Exists(path))
            {
                throw new FileNotFoundException();
            }

            using (ZipArchive zip = ZipFile.OpenRead(path))
            {
                var environmentInfo = await ReadEnvironmentInfo(zip);

                var environmentsRoot = _sharePath.Environment.GetEnvironmentsRootDirectory();
                // This check runs before any extraction, so a rejected archive writes nothing to
                // the share.
                EnsureEntriesWithinEnvironment(zip, environmentsRoot, environmentInfo.Id);
                
                AMProgress amProgress = new AMProgress(progress);
                amProgress.Report($"Importing {environmentInfo.Name}");
                // Extraction targets the environments root rather than the id folder, because
                // every entry name already begins with the id folder.
                await zip.ExtractToDirectory(environmentsRoot, amProgress);

                return environmentInfo;
            }
        }

        private static void EnsureEntriesWithinEnvironment(ZipArchive zip, string environmentsRoot, Guid environmentId)
        {
            // The trailing separator is normalised so that a prefix match on <id> cannot also
            // accept a longer sibling name such as <id>x.
            var environmentPath = Path.GetFullPath(Path.Combine(environmentsRoot, environmentId.ToString()))
                .TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;

            foreach (var entry in zip.Entries)
            {
                // GetFullPath resolves ".." segments, so <id>/../other/file resolves outside the
                // id folder and fails the check. Entries under any folder other than the id read
                // from environment.xml are rejected as well.
                var targetPath = Path.GetFullPath(Path.Combine(environmentsRoot, entry.FullName));
                if (!targetPath.StartsWith(environmentPath, StringComparison.OrdinalIgnoreCase))
                {
                    throw new InvalidFileException("Invalid environment archive file.", null);
                }
            }
        }

        private async Task<EnvironmentInfo> ReadEnvironmentInfo(ZipArchive zip)
        {
            var environmentInfo = new EnvironmentInfo();

            try
            {
                var regex = new Regex(EnvironmentXmlRegex, RegexOptions.IgnoreCase);
                // First throws when no entry matches. That, a bad GUID, unparseable XML or a
                // missing Id or Name element all surface as InvalidFileException.
                var environmentXmlEntry = zip.Entries.First(e => regex.IsMatch(e.FullName));

                var environmentDocument = await GetEnvironmentDocument(environmentXmlEntry);

                environmentInfo.Id = Guid.Parse(environmentDocument.Root.Element("Id").Value);
                environmentInfo.Name = environmentDocument.Root.Element("Name").Value;
            }
            catch (Exception e)
            {
                throw new InvalidFileException("Invalid environment archive file.", e);
            }

            return environmentInfo;
        }

        private async Task<XDocument> GetEnvironmentDocument(ZipArchiveEntry environmentXmlEntry)
        {
            string xml;
            using (var streamReader = new StreamReader(environmentXmlEntry.Open()))
            {
                xml = await streamReader.ReadToEndAsync();
            }

            return XDocument.Parse(xml);
        }
    }
}
