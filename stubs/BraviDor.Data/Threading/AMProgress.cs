// Stand-in for the maker's unpublished BraviDor.Data library: only what AM.Data.Manager.Export calls.
using System;

namespace BraviDor.Data.Threading
{
    public class AMProgress
    {
        private readonly IProgress<ProgressInfo> _progress;
        private string _message;
        private long _currentCount;

        public AMProgress(IProgress<ProgressInfo> progress)
        {
            _progress = progress;
        }

        public long TotalCount { get; set; }

        public void Report(string message)
        {
            _message = message;
            _progress.Report(new ProgressInfo(_message, null, _currentCount, TotalCount));
        }

        public void UpdateDetails(long currentCount, string details)
        {
            _currentCount = currentCount;
            _progress.Report(new ProgressInfo(_message, details, _currentCount, TotalCount));
        }
    }
}
