/*
 * Abstraction over the share layout that exposes only the environment path builder.
 */
namespace AM.Data.Share.Paths
{
    public interface IAmSharePath
    {
        AmEnvironmentPath Environment { get; }
    }
}
