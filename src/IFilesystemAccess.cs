/*
 * Puts the file-existence check behind an interface, so implementations can be swapped.
 */
namespace L2AutoTradeBootstrap
{
    public interface IFilesystemAccess
    {
        bool FileExists(string path);
    }
}
