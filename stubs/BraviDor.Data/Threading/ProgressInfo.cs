// Stand-in for the maker's unpublished BraviDor.Data library: only what AM.Data.Manager.Export calls.
namespace BraviDor.Data.Threading
{
    public class ProgressInfo : IProgressInfo
    {
        public ProgressInfo(string message, string details, long currentCount, long totalCount)
        {
            Message = message;
            Details = details;
            CurrentCount = currentCount;
            TotalCount = totalCount;
        }

        public string Message { get; }

        public string Details { get; }

        public long CurrentCount { get; }

        public long TotalCount { get; }
    }
}
