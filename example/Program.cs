/*
 * Command-line driver for EnvironmentExportService. args[0] picks "export" or "import", and
 * args[1] is the share root. Export copies the stream ExportToTemp returns for environment id
 * args[2] into file args[3]. Import copies file args[2] into a fresh upload folder under the AM
 * temp root and imports from that folder, printing every progress report.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using AM.Data.Share.Paths;
using BraviDor.Data.Threading;
using Microsoft.Extensions.Logging.Abstractions;

namespace AM.Data.Manager.Export.Example
{
    // Does the part of the data manager's download and upload endpoints.
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            var service = new EnvironmentExportService(new AmSharePath(args[1]), NullLogger<EnvironmentExportService>.Instance);

            if (args[0] == "export")
            {
                using (var stream = service.ExportToTemp(Guid.Parse(args[2])))
                using (var output = File.Create(args[3]))
                {
                    stream.CopyTo(output);
                }
            }
            else if (args[0] == "import")
            {
                var uploadId = Guid.NewGuid();
                // ImportFromTemp receives only the upload id, so the folder must be named by that
                // id's string form under the AM temp root.
                var uploadPath = AmTemp.GetTempPath(uploadId.ToString());
                Directory.CreateDirectory(uploadPath);
                File.Copy(args[2], Path.Combine(uploadPath, Path.GetFileName(args[2])));

                // Progress<T> runs this callback through the captured context, or the thread pool
                // in a console app, so lines may print after the await returns.
                var progress = new Progress<IProgressInfo>(p => Console.WriteLine($"{p.Message} {p.Details} {p.CurrentCount}/{p.TotalCount}"));
                var environment = await service.ImportFromTemp(uploadId, progress);
                // A null result means the upload folder held no .amenv file.
                Console.WriteLine(environment == null ? "No .amenv file found." : $"Imported {environment.Id} {environment.Name}");
            }
        }
    }
}
