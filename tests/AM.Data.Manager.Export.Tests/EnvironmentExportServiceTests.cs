/*
 * Tests EnvironmentExportService end to end on real folders. The constructor builds a source share
 * under a fresh temp root, and Dispose deletes that root. The share holds one environment with a
 * config XML, two kept files, and four folders the export must leave out. Export tests open the
 * returned stream as a zip. Import tests place an upload in the AmTemp folder named by an upload
 * id, either a real export or a hand-built zip. They then check the target share, what is left in
 * temp, and the progress reports.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AM.Data.Manager.Export.Exceptions;
using AM.Data.Share.Paths;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace AM.Data.Manager.Export.Tests
{
    // One class, so that no two tests use the AmTemp folder at once.
    public class EnvironmentExportServiceTests : IDisposable
    {
        /// <summary>
        /// These are the files the export must keep, already in ordinal order so the import test
        /// can compare them with its sorted listing. "auditingx" shares a prefix with the excluded
        /// "auditing" folder but must still be kept.
        /// </summary>
        private static readonly string[] ExportedFiles = { "apps/web/app.txt", "auditingx/kept.txt", "config/environment.xml" };

        private readonly Guid _environmentId = Guid.NewGuid();
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own root.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly string _sourceRoot;
        private readonly string _targetRoot;

        public EnvironmentExportServiceTests()
        {
            _sourceRoot = Path.Combine(_root, "source");
            _targetRoot = Path.Combine(_root, "target");

            // This mirrors the AmSharePath layout: root/environments/<id>.
            var environmentPath = Path.Combine(_sourceRoot, "environments", _environmentId.ToString());
            WriteFile(Path.Combine(environmentPath, "config", "environment.xml"), EnvironmentXml(_environmentId.ToString()));
            WriteFile(Path.Combine(environmentPath, "apps", "web", "app.txt"), "app");
            WriteFile(Path.Combine(environmentPath, "auditingx", "kept.txt"), "kept");
            // None of these folders, nor their files, may appear in the export.
            foreach (var excluded in new[] { "auditing", "imagedeployment", "logging", "monitoring" })
            {
                WriteFile(Path.Combine(environmentPath, excluded, "excluded.txt"), "excluded");
            }
        }

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        [Fact]
        public void ExportToTemp_ZipsEnvironmentWithoutExcludedFolders()
        {
            // A relative share root, as a caller may give.
            var service = CreateService(Path.GetRelativePath(Directory.GetCurrentDirectory(), _sourceRoot));
            string tempFile;

            using (var stream = service.ExportToTemp(_environmentId))
            using (var zip = new ZipArchive(stream))
            {
                // The returned stream is a FileStream over a temp file; its name is kept to check
                // that the file is gone once the stream is disposed.
                tempFile = ((FileStream)stream).Name;
                var names = zip.Entries.Select(e => e.FullName).ToList();

                // The first entry is the directory entry for the environment folder, so every path
                // is rooted at "<id>/". The remaining order is not fixed, so both sides are sorted
                // ordinally.
                Assert.Equal($"{_environmentId}/", names[0]);
                // Directory entries end with "/"; the expected list has no excluded folders.
                var expected = new[] { "apps/", "apps/web/", "auditingx/", "config/" }.Concat(ExportedFiles).OrderBy(n => n, StringComparer.Ordinal);
                Assert.Equal(expected.Select(n => $"{_environmentId}/{n}"), names.Skip(1).OrderBy(n => n, StringComparer.Ordinal));
            }

            Assert.False(File.Exists(tempFile));
        }

        [Fact]
        public void ExportToTemp_MissingEnvironment_ThrowsAndLeavesNoTempFile()
        {
            // With an empty name this is the AM temp root itself. It is created so the listing
            // works even if no test has used it yet.
            var tempDirectory = Directory.CreateDirectory(AmTemp.GetTempPath(string.Empty));
            // GetFiles runs here, so this is a snapshot taken before the export, even though
            // Select is deferred.
            var tempFiles = tempDirectory.GetFiles().Select(f => f.Name);

            // A random id has no environment folder, so the export must fail; the next line checks
            // that no temp file was left behind.
            Assert.Throws<DirectoryNotFoundException>(() => CreateService(_sourceRoot).ExportToTemp(Guid.NewGuid()));
            Assert.Equal(tempFiles, tempDirectory.GetFiles().Select(f => f.Name));
        }

        [Fact]
        public async Task ImportFromTemp_ImportsExportedEnvironment()
        {
            var uploadId = Guid.NewGuid();
            using (var stream = CreateService(_sourceRoot).ExportToTemp(_environmentId))
            using (var upload = File.Create(UploadFile(uploadId, "upload.amenv")))
            {
                stream.CopyTo(upload);
            }

            var progress = new RecordingProgress();
            // The import goes into a separate target share, so imported files cannot be confused
            // with the source.
            var environment = await CreateService(_targetRoot).ImportFromTemp(uploadId, progress);

            Assert.Equal(_environmentId, environment.Id);
            Assert.Equal("Test environment", environment.Name);
            Assert.False(Directory.Exists(AmTemp.GetTempPath(uploadId.ToString())));

            var sourcePath = Path.Combine(_sourceRoot, "environments", _environmentId.ToString());
            var importedPath = Path.Combine(_targetRoot, "environments", _environmentId.ToString());
            var importedFiles = Directory.GetFiles(importedPath, "*", SearchOption.AllDirectories)
                .Select(f => Path.GetRelativePath(importedPath, f)).OrderBy(f => f, StringComparer.Ordinal);
            // GetFiles lists files only, so the empty folders from the archive do not show up
            // here.
            Assert.Equal(ExportedFiles, importedFiles);
            foreach (var file in ExportedFiles)
            {
                Assert.Equal(File.ReadAllText(Path.Combine(sourcePath, file)), File.ReadAllText(Path.Combine(importedPath, file)));
            }

            // This is the total bytes of the kept files; some progress report must reach this
            // count as both current and total.
            var total = ExportedFiles.Sum(f => new FileInfo(Path.Combine(sourcePath, f)).Length);
            Assert.Contains(progress.Reports, r => r.Message == "Importing Test environment");
            // The byte counts come through the library's own Progress<int>, which delivers them later.
            Assert.True(SpinWait.SpinUntil(() => progress.Reports.Any(r => r.CurrentCount == total && r.TotalCount == total), 5000));
        }

        [Fact]
        public async Task ImportFromTemp_WithoutAmenvFile_ReturnsNullAndRemovesUploadFolder()
        {
            var uploadId = Guid.NewGuid();
            // A file without the .amenv extension must give a null result and still have its
            // upload folder removed.
            File.WriteAllText(UploadFile(uploadId, "upload.zip"), "not an environment");

            Assert.Null(await CreateService(_targetRoot).ImportFromTemp(uploadId, new RecordingProgress()));
            Assert.False(Directory.Exists(AmTemp.GetTempPath(uploadId.ToString())));
        }

        /// <summary>
        /// In each row, {0} is the environment id and {1} is a fresh Guid. The four cases are an
        /// XML at the wrong entry path, an id that is not a Guid, an entry under another top
        /// folder, and an entry that climbs out with "..".
        /// </summary>
        [Theory]
        [InlineData("{0}/config/settings.xml", "{0}", "{0}/x.txt")]
        [InlineData("{0}/config/environment.xml", "not-a-guid", "{0}/x.txt")]
        [InlineData("{0}/config/environment.xml", "{0}", "{1}/x.txt")]
        [InlineData("{0}/config/environment.xml", "{0}", "{0}/../x.txt")]
        public async Task ImportFromTemp_InvalidArchive_ThrowsAndWritesNothing(string xmlEntry, string id, string otherEntry)
        {
            var uploadId = Guid.NewGuid();
            using (var zip = ZipFile.Open(UploadFile(uploadId, "upload.amenv"), ZipArchiveMode.Create))
            {
                WriteEntry(zip, string.Format(xmlEntry, _environmentId), EnvironmentXml(string.Format(id, _environmentId)));
                WriteEntry(zip, string.Format(otherEntry, _environmentId, Guid.NewGuid()), "x");
            }

            await Assert.ThrowsAsync<InvalidFileException>(() => CreateService(_targetRoot).ImportFromTemp(uploadId, new RecordingProgress()));
            // The target root is never created, so nothing was written before validation failed.
            Assert.False(Directory.Exists(_targetRoot));
            // The test removes the upload folder itself, since it asserts nothing about cleanup on
            // failure.
            AmTemp.DeleteDirectory(AmTemp.GetTempPath(uploadId.ToString()), true);
        }

        private static EnvironmentExportService CreateService(string shareRoot)
        {
            return new EnvironmentExportService(new AmSharePath(shareRoot), NullLogger<EnvironmentExportService>.Instance);
        }

        private static string EnvironmentXml(string id)
        {
            // The import tests expect the Name "Test environment" to come back on the result.
            return $"<Environment><Id>{id}</Id><Name>Test environment</Name></Environment>";
        }

        /// <summary>
        /// This creates the upload folder named by the id and returns a path inside it, without
        /// creating the file.
        /// </summary>
        private static string UploadFile(Guid uploadId, string fileName)
        {
            var uploadPath = AmTemp.GetTempPath(uploadId.ToString());
            Directory.CreateDirectory(uploadPath);
            return Path.Combine(uploadPath, fileName);
        }

        private static void WriteFile(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        private static void WriteEntry(ZipArchive zip, string name, string text)
        {
            // Disposing the writer closes the entry stream, which must happen before the next
            // CreateEntry, since a zip in Create mode allows only one open entry.
            using (var writer = new StreamWriter(zip.CreateEntry(name).Open()))
            {
                writer.Write(text);
            }
        }
    }
}
