/*
 * Extracts every zip entry under a destination folder while reporting byte progress. Entries that
 * would resolve outside that folder are skipped without error. Names ending in a slash become
 * directories, and all other entries are copied to files after their parent folders are created.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using BraviDor.Data;
using BraviDor.Data.Threading;

namespace AM.Data.Manager.Export.Extensions
{
    public static class ZipExtensions
    {
        public static async Task ExtractToDirectory(this ZipArchive zip, string destinationPath, AMProgress progress)
        {
            // The total is the sum of uncompressed entry lengths, so progress measures extracted
            // bytes rather than archive size.
            progress.TotalCount = zip.Entries.Sum(e => e.Length);
            var currentBytes = 0L;
            var rootPath = Path.GetFullPath(destinationPath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;

            foreach (var entry in zip.Entries)
            {
                var targetPath = Path.GetFullPath(Path.Combine(destinationPath, entry.FullName));
                if (!targetPath.StartsWith(rootPath, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                if (entry.FullName.EndsWith('/') || entry.FullName.EndsWith('\\'))
                {
                    Directory.CreateDirectory(targetPath);
                }
                else
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(targetPath));

                    await using var inputStream = entry.Open();
                    // File.Create overwrites any existing file at the target path.
                    await using var outputStream = File.Create(targetPath);
                    await using var progressStream = new StreamWithProgress(outputStream,
                        null,
                        new Progress<int>(i =>
                        {
                            currentBytes += i;
                            progress.UpdateDetails(currentBytes, $"Extracting {entry.FullName}");
                        }));

                    await inputStream.CopyToAsync(progressStream);
                }
            }
        }
    }
}
