
/*
 * Declares the first group of device commands as async calls, each taking a CancellationToken as
 * its last argument. Most return a typed response object, while LocatorMessageShowAsync and
 * SetTimeZoneAsync return a bare Task. Software updates are fed from a Stream and report their
 * progress through a BackgroundProgressHelper.
 */
using ZenroRo.Network.SSHHelper;
using ZenroRo.Network.SSHHelper.ZenroRo;
using ZenroRo.Network.SSHHelper.ZenroRo.Network.SSHHelper;
using ZenroRo.Network.SSHHelper.ZenroRo.Network.SSHHelper.Elite;

using Renci.SshNet;
using Renci.SshNet.Common;
using Renci.SshNet.Sftp;

using System;
using System.Threading;
using System.Threading.Tasks;
using ZenroRo.Core.Tools.BackgroundProgress;
using ZenroRo.Elite.TotalClient.DAL.DeviceModel;
using System.IO;

namespace ZenroRo.Elite.TotalClient
{
    public interface ICommandSet1
    {      
        Task<IRestartDeviceReponse> RestartDeviceAsync(CancellationToken cancellationToken);
        Task<RestartDisplaySoftwareReponse> RestartDisplaySoftwareAsync(string arguments, CancellationToken cancellationToken);        
        Task<GetScreenResponse> GetScreenShotAsync(GetScreenRequest getScreenRequest, CancellationToken cancellationToken);
        /// <summary>
        /// There is no response object here, so a caller learns the outcome only through the task
        /// completing, faulting or being cancelled.
        /// </summary>
        Task LocatorMessageShowAsync(string[] CustomText, TimeSpan Duration, CancellationToken cancellationToken);                
        Task<GetNetworkInfoResponse> GetNetworkInfoAsync(CancellationToken cancellationToken);        
        Task<PingResponse> PingAsync(CancellationToken cancellationToken);
        Task<UpdateTimeResponse> UpdateTimeAsync(string dateTime, CancellationToken cancellationToken);
        Task<DeleteFolderContentsResponse> DeleteFolderContentsAsync(string path, CancellationToken cancellationToken);

        /// <summary>
        /// The result type is nullable, so callers must handle a null response rather than assume
        /// the parameters came back.
        /// </summary>
        Task<GetCurrentParamsResponseDTO?> GetCurrentParamsAsync(CancellationToken cancellationToken);

        Task<RunProgramResponseDTO> RunProgramAsync(string commandline, CancellationToken cancellationToken);

        /// <summary>
        /// The content stream and progress helper are supplied by the caller; this overload takes
        /// no executable name.
        /// </summary>
        Task<IUpdateSoftwareDeviceResponse> UpdateSoftwareDeviceAsync(Stream content, BackgroundProgressHelper progressHelper, CancellationToken cancellationToken);

        /// <summary>
        /// This overload adds preValidatedExeName and otherwise has the same inputs and result type
        /// as the overload above.
        /// </summary>
        Task<IUpdateSoftwareDeviceResponse> UpdateSoftwareDeviceAsync(Stream content, BackgroundProgressHelper progressHelper, string preValidatedExeName, CancellationToken cancellationToken);      

        Task<UnzipFileResponseDTO> UnzipFileAsync(string remoteName, string destination, bool restoreDirectories, CancellationToken cancellationToken);


        Task<TZResponseWrapper> GetTimeZoneAsync(CancellationToken cancellationToken);

        Task SetTimeZoneAsync(string timeZoneId, CancellationToken cancellationToken);
        
    }


}
