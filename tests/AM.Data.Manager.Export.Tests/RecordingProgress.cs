using System;
using System.Collections.Concurrent;
using BraviDor.Data.Threading;

namespace AM.Data.Manager.Export.Tests
{
    // Records each report when it is made: Progress<T> would deliver them later, on another thread.
    public class RecordingProgress : IProgress<IProgressInfo>
    {
        /// <summary>
        /// A concurrent queue, since the service's own Progress&lt;int&gt; callbacks may report
        /// from other threads while the test reads.
        /// </summary>
        public ConcurrentQueue<IProgressInfo> Reports { get; } = new ConcurrentQueue<IProgressInfo>();

        public void Report(IProgressInfo value)
        {
            Reports.Enqueue(value);
        }
    }
}
