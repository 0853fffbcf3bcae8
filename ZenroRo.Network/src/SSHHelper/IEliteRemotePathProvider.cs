/*
 * Declares asynchronous lookups that return path and file-name strings, including conversion of a
 * folder to a Windows path, and synchronous builders that return temporary remote paths as
 * EliteRemotePath.
 */
using System.Threading.Tasks;

namespace ZenroRo.Network.SSHHelper
{

    public interface IEliteRemotePathProvider
    {
        public Task<string> ConvertToWindowsPathAsync(string folder);

        public Task<string> GetCommandPathAsync(EliteRemotePath x);

        public Task<string> GetExeFileNameAsync();

        public Task<string> GetIniFileNameAsync();

        public EliteRemotePath GetTempPath(string extension = "tmp");

        public EliteRemotePath GetTempFilePath(string fileName);

        public Task<string> GetWorkingDirectoryAsync();

        public Task<string> GetResultJSONPathAsync();
    }
}
