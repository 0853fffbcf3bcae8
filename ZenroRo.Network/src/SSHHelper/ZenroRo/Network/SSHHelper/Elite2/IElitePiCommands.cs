/*
 * Declares asynchronous commands for an Elite Pi device. These read current parameters, IP info
 * and status, run a program from a command line, send live data lines and unzip a remote file.
 */
using ZenroRo.Core.Tools;
using ZenroRo.Network.SSHHelper.ZenroRo.Network.SSHHelper.Elite;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace ZenroRo.Network.SSHHelper.ZenroRo.Network.SSHHelper.Elite2
{
    public interface IElitePiCommands
    {
        Task<GetCurrentParamsResponseDTO> GetCurrentParams(CancellationToken cancellationToken);
        Task<IPInfoResponseDTO> GetIPInfoAsync(CancellationToken cancellationToken);
        Task<RequestStatusResponseDTO> RequestStatusAsync(CancellationToken cancellationToken);
        Task<RunProgramResponseDTO> RunProgramAsync(string commandline, CancellationToken cancellationToken);
        /// <summary>
        /// Each array element pairs a text line with one byte of data.
        /// </summary>
        Task SendLiveDataLinesAsync((string line, byte data)[] linesAndData, CancellationToken cancellationToken);
        Task<UnzipFileResponseDTO> UnzipFileAsync(string remoteFileName,
    string destination,
    bool restoreDirectories,
    CancellationToken cancellationToken);
    }




}
