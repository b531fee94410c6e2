/*
 * Contract for exporting an environment as a readable archive stream and for importing an uploaded
 * archive identified by its upload id.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using BraviDor.Data.Threading;

namespace AM.Data.Manager.Export
{
    public interface IEnvironmentExportService
    {
        Stream ExportToTemp(Guid environmentId);

        Task<EnvironmentInfo> ImportFromTemp(Guid uploadId, IProgress<IProgressInfo> progress);
    }
}
