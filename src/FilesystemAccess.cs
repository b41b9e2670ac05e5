/*
 * Implements IFilesystemAccess by passing file-existence checks to File.Exists.
 */
using System.IO;

namespace L2AutoTradeBootstrap
{
    public class FilesystemAccess : IFilesystemAccess
    {
        public bool FileExists(string path)
        {
            return File.Exists(path);
        }
    }
}
