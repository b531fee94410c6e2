// Stand-in for the maker's unpublished BraviDor.Data library: only what AM.Data.Manager.Export calls.
namespace BraviDor.Data.Threading
{
    public interface IProgressInfo
    {
        string Message { get; }

        string Details { get; }

        long CurrentCount { get; }

        long TotalCount { get; }
    }
}
