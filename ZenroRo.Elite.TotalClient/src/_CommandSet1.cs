/*
 * Runs maintenance commands on a remote device through one SSH client context. The commands
 * restart the display program or the whole device, push and apply a software patch, read and set
 * the time zone and clock, take screenshots, ping, read network information and show a locator
 * message. Most commands build a PowerShell script with GetCommandScript and run it with
 * ExecPowershellCommandAsync. They reject a nonzero exit status and deserialize the JSON in
 * Results into a response whose Duration is measured from the start of the call. The other
 * commands go through the IElitePiCommands object from the same client, and some of these are
 * wrapped in a Polly retry pipeline. The restart and patch flows expect the connection to drop and
 * then reconnect the same shared sshclient, so nothing else should use that client while they run.
 */
using ZenroRo.Core.Tools.BackgroundProgress;
using ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2;
using ZenroRo.Elite.TotalClient.CommandScripts;
using ZenroRo.ElitePI;
using ZenroRo.ElitePI.DesignerV2;
using Microsoft.Extensions.Logging;
using Polly;
using System.Diagnostics;
using System.Text;
using ZenroRo.Network.SSHHelper;
using ZenroRo.Network.SSHHelper.ZenroRo.Network.SSHHelper.Elite;
using ZenroRo.Network.SSHHelper.ZenroRo.Network.SSHHelper.Elite2;

namespace ZenroRo.Elite.TotalClient
{
    /// <summary>
    /// The fields sshclient and log are filled by Create through an object initializer. Every
    /// command method dereferences both without setting them, so an instance needs them assigned
    /// before any call.
    /// </summary>
    internal class _CommandSet1 : ICommandSet1Dispose
    {
        private const string UUID_LOCATORV1 = "UUID_PINGV1";

        /// <summary>
        /// This logger comes from the factory passed to Create. It records debug and trace lines
        /// for the restart and upload flows.
        /// </summary>
        private ILogger<_CommandSet1>? log = null;
        /// <summary>
        /// This client is shared by every command: path lookups, file transfers, PowerShell
        /// execution, connection checks and reconnects all go through it. The restart flows change
        /// its connection state.
        /// </summary>
        private ZenroRo.Network.SSHHelper.ISSHClientContext? sshclient = null;

        /// <summary>
        /// This limits the whole RestartDisplaySoftwareAsync call, including the wait for the
        /// disconnect and the reconnect. It is linked with the caller's token.
        /// </summary>
        private readonly TimeSpan TimeoutRestartDisplay = TimeSpan.FromMinutes(1);
        /// <summary>
        /// Besides the device reboot, this six-minute limit is also linked into the screenshot,
        /// ping, time update, folder delete, network info and locator commands.
        /// </summary>
        private readonly TimeSpan TimeoutRebootMax = TimeSpan.FromMinutes(6);
        /// <summary>
        /// This one-minute limit is linked into the time zone commands, GetCurrentParamsAsync,
        /// RunProgramAsync and UnzipFileAsync.
        /// </summary>
        private readonly TimeSpan TimeoutMaxSimpleCommand = TimeSpan.FromMinutes(1);

        /// <summary>
        /// Starts the display executable on the device as a detached process. It then polls until
        /// the SSH link drops and polls again until ReConnectAsync restores it. Last, it parses the
        /// launch command's own output as the JSON response.
        /// </summary>
        public async Task<RestartDisplaySoftwareReponse> RestartDisplaySoftwareAsync(string arguments, CancellationToken cancellationToken)
        {
            RestartDisplaySoftwareReponse response=new RestartDisplaySoftwareReponse();
            DateTime startdt = DateTime.UtcNow;
            // Both sources are disposed when the block ends. The one-minute timeout and the
            // caller's token both cancel cmdCancellationToken.
            using(CancellationTokenSource timeoutCts = new CancellationTokenSource(this.TimeoutRestartDisplay))
            using (CancellationTokenSource linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutCts.Token))
            {
                CancellationToken cmdCancellationToken = linkedCts.Token;
                // The task starts as an already completed task with a null result, so rtask is
                // always assigned when the parsing step after the try reads it.
                Task<ExecCommandResponse?> rtask = Task.FromResult((ExecCommandResponse?)null);
                try
                {
                    // These lookups use the caller's token, not the linked token, so the
                    // one-minute limit does not cover them.
                    var eliteRemotePathProvider = await sshclient.GetEliteRemotePathProviderAsync(cancellationToken);
                    var processpath = await eliteRemotePathProvider.GetExeFileNameAsync();
                    var workingdirectory = await eliteRemotePathProvider.GetWorkingDirectoryAsync();
                    log.LogDebug($"RestartDisplaySoftwareAsync {processpath} {workingdirectory} {arguments}");
                    // The executable path, working directory and caller's arguments all come from
                    // the remote path provider and the caller, and go into the launch script
                    // unchanged.
                    string script = await GetCommandScript.StartProcessNoParentAsync(processpath, workingdirectory, arguments, ProcessWindowStyle.Normal, TimeSpan.FromSeconds(1));
                    rtask = sshclient.ExecPowershellCommandAsync(script, cmdCancellationToken);
                    await rtask;
                    // A null result raises ArgumentNullException here. The outer catch turns it
                    // into a TotalClientException.
                    ArgumentNullException.ThrowIfNull(rtask.Result, nameof(rtask.Result));
                    // Exit status 0 and 128 both count as a launched process. Any other status,
                    // for example 1, throws with the remote output attached, and that exception is
                    // wrapped below.
                    if (rtask.IsCompleted)
                        if ((rtask.Result!.ExitStatus != 0) && (rtask.Result!.ExitStatus != 128))
                            throw new TotalClientCommandFailedException(nameof(RestartDisplaySoftwareAsync), rtask.Result!.ExitStatus, "Remote Execution Failed:\n" + rtask.Result?.Results);
                    // Expect : No output, a disconnection, then a reconnection
                    // Wait until disconnected
                    int disconnectattempt = 0;
                    // Polls every 1.5 s while still connected. A cancellation during Task.Delay
                    // throws TaskCanceledException, which the outer catch wraps.
                    while (!cmdCancellationToken.IsCancellationRequested && (await sshclient.IsConnectedAsync()))
                    {
                        log.LogDebug($"{nameof(RestartDisplaySoftwareAsync)} waiting for restart {++disconnectattempt}");
                        await Task.Delay(1500, cmdCancellationToken);
                    }

                    // This counter only numbers the failed reconnect attempts in the debug log.
                    int reconnectattempts = 0;
                    // Only a SocketException is retried, after a 1.5 s pause. Any other reconnect
                    // failure leaves both loops and is wrapped by the outer catch.
                    while (!cmdCancellationToken.IsCancellationRequested && (!await sshclient.IsConnectedAsync()))
                    {
                        try
                        {
                            log.LogDebug($"{nameof(RestartDisplaySoftwareAsync)} Reconnecting");
                            await sshclient.ReConnectAsync(cmdCancellationToken);
                            log.LogDebug($"{nameof(RestartDisplaySoftwareAsync)} Reconnected");
                        }
                        catch (System.Net.Sockets.SocketException ex)
                        {
                            log.LogDebug($"{nameof(RestartDisplaySoftwareAsync)} Reconnecting Attempt {++reconnectattempts} {ex.Message}");
                            await Task.Delay(1500, cmdCancellationToken);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Every failure in the launch and reconnect sequence, cancellations included,
                    // reaches the caller as a TotalClientException with the cause as its inner
                    // exception.
                    throw new TotalClientException(nameof(RestartDisplaySoftwareAsync), ex);
                }
                // If a loop ended because the token was cancelled rather than by a state change,
                // this throws OperationCanceledException instead of parsing output.
                cmdCancellationToken.ThrowIfCancellationRequested();

                try
                {
                    // The JSON comes from the launch command's Results, not from anything read
                    // after the reconnect. A JsonException becomes a
                    // TotalClientCommandJSONException that carries the raw text.
                    response = System.Text.Json.JsonSerializer.Deserialize<RestartDisplaySoftwareReponse>(rtask.Result!.Results!) !;
                    // Duration runs from startdt, so it covers the launch, the disconnect wait and
                    // the reconnect.
                    response.Duration = DateTimeOffset.UtcNow - startdt;
                }
                catch (System.Text.Json.JsonException ex)
                {
                    throw new TotalClientCommandJSONException(nameof(RestartDisplaySoftwareAsync), rtask.Result?.Results, ex.Message, ex);
                }
                return response;
            }
        }

        /// <summary>
        /// This writes the stream to the remote path with no read-back check.
        /// LocatorMessageShowAsync uses it for its temporary script.
        /// </summary>
        private async Task UploadFileAsync(string filepath, Stream content, CancellationToken cancellationToken)
        {
            ZenroRo.Network.SSHHelper.IFileManagerC fm = await sshclient.GetFileManagerAsync(cancellationToken);
            await fm.CreateFileAsync(content, filepath, cancellationToken);
        }

        /// <summary>
        /// Uploads a file and then downloads it to verify it was uploaded correctly
        /// </summary>
        /// <param name="filepath">The remote file path to upload to</param>
        /// <param name="content">The file content to upload</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Task that completes when verification is done</returns>
        /// <exception cref="TotalClientException">Thrown when file verification fails</exception>
        private async Task UploadFileWithDownloadVerificationAsync(string filepath, Stream content, CancellationToken cancellationToken)
        {
            // Buffers the whole content and uploads it. After a 2 s pause it reads the remote file
            // back and compares it byte for byte with the buffer. Any difference throws
            // TotalClientException.
            ZenroRo.Network.SSHHelper.IFileManagerC fm = await sshclient.GetFileManagerAsync(cancellationToken);
            
            // Store original content for verification
            byte[] originalContent;
            // A seekable stream is rewound before it is buffered, so bytes that an earlier reader
            // such as the patch validator consumed are still included. It is rewound again so the
            // upload also starts at byte 0.
            if (content.CanSeek)
            {
                content.Position = 0;
                using (MemoryStream ms = new MemoryStream())
                {
                    await content.CopyToAsync(ms, cancellationToken);
                    originalContent = ms.ToArray();
                }
                content.Position = 0; // Reset for upload
            }
            else
            {
                // Convert to memory stream for reusability
                using (MemoryStream ms = new MemoryStream())
                {
                    await content.CopyToAsync(ms, cancellationToken);
                    originalContent = ms.ToArray();
                    // A non-seekable stream can be read only once, so the local variable is
                    // replaced by a MemoryStream over the buffered bytes. The caller's stream is
                    // left read to the end.
                    content = new MemoryStream(originalContent); // Create new stream for upload
                }
            }

            // Upload the file
            await fm.CreateFileAsync(content, filepath, cancellationToken);

            //Delay for a bit, then download the file to verify upload
            await Task.Delay(2000, cancellationToken);
            // The file is read back through the same file manager after the fixed 2 s delay.
            using (Stream ds = await fm.ReadFileAsync(filepath, cancellationToken))
            {
                using (MemoryStream downloadedStream = new MemoryStream())
                {
                    await ds.CopyToAsync(downloadedStream, cancellationToken);
                    // The whole remote file is held in memory next to the original, so peak memory
                    // is about twice the upload size.
                    byte[] downloadedContent = downloadedStream.ToArray();

                    // Compare file sizes
                    if (originalContent.Length != downloadedContent.Length)
                    {
                        // The length check runs first, so the byte loop below never indexes past
                        // the downloaded array. For example, 1000 bytes sent and 998 read back
                        // fails here with both sizes in the message.
                        throw new TotalClientException(
                            $"File verification failed for '{filepath}': Size mismatch (uploaded: {originalContent.Length} bytes, downloaded: {downloadedContent.Length} bytes)");
                    }

                    // Compare file contents byte by byte
                    for (int i = 0; i < originalContent.Length; i++)
                    {
                        // The first differing index is reported. If the files match up to index 16
                        // and differ at 17, the message says position 17.
                        if (originalContent[i] != downloadedContent[i])
                        {
                            throw new TotalClientException(
                                $"File verification failed for '{filepath}': Content mismatch at byte position {i}");
                        }
                    }
                }
            }

            // This log line is written only when both the size check and the byte check pass.
            log.LogDebug($"File upload verified successfully: {filepath} ({originalContent.Length} bytes)");
        }



        /// <summary>
        /// Sends a forced immediate restart command to the device. It waits for the SSH link to
        /// drop, then keeps calling ReConnectAsync until the link is back. The six-minute limit
        /// covers the whole sequence.
        /// </summary>
        public async Task<IRestartDeviceReponse> RestartDeviceAsync(CancellationToken cancellationToken)
        {
            using CancellationTokenSource timeoutCts = new CancellationTokenSource(TimeoutRebootMax);
            using CancellationTokenSource linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutCts.Token);
            CancellationToken cmdCancellationToken = linkedCts.Token;
            // The returned Duration is measured from here, so it includes the shutdown request,
            // the reboot and the reconnect.
            DateTime startdt = DateTime.UtcNow;
            try
            {
                IElitePiCommands commands = await sshclient.GetElitePiCommandsAsync();
                // The restart command is sent with the caller's token, not the linked token. The
                // comment argument is a fixed text passed to the shutdown command.
                RunProgramResponseDTO rp = await commands.RunProgramAsync("shutdown /r /f /t 0 /c \"EliteRequested\"", cancellationToken);
                if (!rp.Success)
                {
                    // A refused request throws here with the device's error message. The catch
                    // below wraps it a second time.
                    throw new TotalClientException(rp.ErrorMessage);
                }
                // The Restart should cause the connection to stop and be in a shutdown state. so wait for it to not be connected
                while (!cmdCancellationToken.IsCancellationRequested && (await sshclient.IsConnectedAsync()))
                    await Task.Delay(100, cmdCancellationToken);
                // now reconnect. This has to wait until the restart was completed and a new SSH connection could be done.
                // But if sshclient.IsConnectedAsync() works, it means the restart has been triggered
                while (!cmdCancellationToken.IsCancellationRequested && (!await sshclient.IsConnectedAsync()))
                {
                    // A failed attempt only logs at trace level and retries with no pause of its
                    // own, so the attempt rate depends on how long ReConnectAsync takes to fail.
                    try
                    {
                        await sshclient.ReConnectAsync(cmdCancellationToken);

                    }
                    catch (System.Net.Sockets.SocketException)
                    {
                        log.LogTrace("RestartDeviceAsync Reconnect attempt failed, device may still be rebooting.");
                    }
                }
            }
            catch(Exception ex)
            {
                // Cancellation, timeout and command failures all surface as TotalClientException
                // with the cause as inner exception.
                throw new TotalClientException(nameof(RestartDeviceAsync), ex);
            }
            // If the loops ended through cancellation rather than a restored connection, this
            // throws instead of reporting success.
            cmdCancellationToken.ThrowIfCancellationRequested();

            TimeSpan duraction = DateTime.UtcNow - startdt;
            // Success is always true on this path, because every failure has thrown before this
            // point.
            return new _IRestartDeviceReponse() { Success = true, Duration = duraction };
        }

        /// <summary>
        /// This overload passes a null name, so the core method validates the package itself.
        /// </summary>
        public Task<IUpdateSoftwareDeviceResponse> UpdateSoftwareDeviceAsync(Stream content, BackgroundProgressHelper backgroundProgressHelper, CancellationToken cancellationToken)
        {
            return UpdateSoftwareDeviceCoreAsync(content, backgroundProgressHelper, null, cancellationToken);
        }

        /// <inheritdoc />
        public Task<IUpdateSoftwareDeviceResponse> UpdateSoftwareDeviceAsync(
            Stream content,
            BackgroundProgressHelper backgroundProgressHelper,
            string preValidatedExeName,
            CancellationToken cancellationToken)
        {
            // A non-empty name skips EEPValidator completely. The caller must already have
            // validated this same content.
            return UpdateSoftwareDeviceCoreAsync(content, backgroundProgressHelper, preValidatedExeName, cancellationToken);
        }

        /// <summary>
        /// Runs seven reported stages: validate, prepare paths, upload with verification, unzip,
        /// run the updater, reconnect, and read the result file. A failure inside a guarded stage
        /// returns a response with Success false and the total Duration instead of throwing.
        /// </summary>
        private async Task<IUpdateSoftwareDeviceResponse> UpdateSoftwareDeviceCoreAsync(
            Stream content,
            BackgroundProgressHelper backgroundProgressHelper,
            string? preValidatedExeName,
            CancellationToken cancellationToken)
        {
            // A null stream fails before any progress steps are reserved or any remote work is
            // done.
            ArgumentNullException.ThrowIfNull(content, nameof(content));
            // The overall limit comes from RemoteServiceDefaults. Some inner calls below use only
            // the caller's token, so this limit does not cover them.
            using var timeoutCts = new CancellationTokenSource(RemoteServiceDefaults.UpdateDeviceSoftwareFromStreamTimeout);
            using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutCts.Token);
            var cmdCancellationToken = linkedCts.Token;
            // startdt measures the total time reported in every response. The stopwatch measures
            // only the current stage.
            DateTime startdt = DateTime.UtcNow;
            // Reserve progress space for all background tasks: 7 fixed steps (validate, prepare, send, zip, run, reconnect, validate result)
            await backgroundProgressHelper.ReserveStepsAsync(7).ConfigureAwait(false);
            var stopwatch = new System.Diagnostics.Stopwatch();
            // The stopwatch is restarted after each stage completes, so each progress task's
            // Duration covers only that stage.
            stopwatch.Start();

            try
            {
                // Each stage upserts its task when it starts, and upserts a with-copy marked
                // completed at 100 percent when it ends. A stage that returns early is never
                // marked completed.
                var statusTaskStep10 = new BackgroundTaskProgressDTO { Message = "Validating Patch" };
                backgroundProgressHelper.UpsertTask(statusTaskStep10);

                string exeName;
                // An empty string counts as missing, the same as null, and validation runs.
                if (!string.IsNullOrEmpty(preValidatedExeName))
                {
                    // Skip redundant EEP validation - already done by caller (e.g., targets round which validated the whole round first)
                    exeName = preValidatedExeName;
                }
                else
                {
                    // The validator returns the executable name used to build the command path.
                    // Its exceptions are not caught here and reach the outer catch as a
                    // TotalClientException, except NotSupportedException.
                    exeName = await EEPValidator.ValidateAsync(content, cancellationToken);
                }

                statusTaskStep10 = statusTaskStep10 with { Duration = stopwatch.Elapsed, IsCompleted = true, Progress = 100 };
                backgroundProgressHelper.UpsertTask(statusTaskStep10);
                // Restarted here so the preparation stage's Duration does not include validation
                // time.
                stopwatch.Restart();

                var statusTaskStep15 = new BackgroundTaskProgressDTO { Message = "Preparing Elite File System" };
                backgroundProgressHelper.UpsertTask(statusTaskStep15);
                ZenroRo.Network.SSHHelper.EliteRemotePath zippathinfo;
                string resultpath;
                string commandpath;

                // get the remote path paths to work out where to work
                try
                {
                    // Looks up a temporary zip path for the upload, a temporary path for the
                    // executable and the result JSON path. The executable path is turned into the
                    // command line that the updater stage runs.
                    ZenroRo.Network.SSHHelper.IEliteRemotePathProvider eliteRemotePathProvider = await sshclient.GetEliteRemotePathProviderAsync(cancellationToken);
                    zippathinfo = eliteRemotePathProvider.GetTempPath("zip");
                    var exePathInfo = eliteRemotePathProvider.GetTempFilePath(exeName);
                    resultpath = await eliteRemotePathProvider.GetResultJSONPathAsync();
                    commandpath = await eliteRemotePathProvider.GetCommandPathAsync(exePathInfo);
                    // Any earlier result file is deleted first, so the file read in the last stage
                    // can only come from this run.
                    await DeleteEliteFileAsync(resultpath, cmdCancellationToken);
                }
                catch (Exception e)

                {
                    // A failure here returns Success false with both the exception and a prefixed
                    // message in the ErrorDTO. The later stages follow the same pattern with their
                    // own prefixes.
                    TimeSpan duration = DateTime.UtcNow - startdt;
                    return new _IUpdateSoftwareDeviceResponse()
                    {
                        Duration = duration,
                        When = DateTime.UtcNow,
                        Error = new ErrorDTO(e, "Could not prepare Elite File System: " + e.Message),
                        Success = false
                    };
                }

                statusTaskStep15 = statusTaskStep15 with { Duration = stopwatch.Elapsed, IsCompleted = true, Progress = 100 };
                backgroundProgressHelper.UpsertTask(statusTaskStep15);
                stopwatch.Restart();

                var statusTaskStep20 = new BackgroundTaskProgressDTO { Message = "Sending patch to Elite" };
                backgroundProgressHelper.UpsertTask(statusTaskStep20);
                try
                {
                    // The content is uploaded to the zip path's FTPPath. A size or byte mismatch
                    // in the read-back check throws TotalClientException, which this stage turns
                    // into a failure response.
                    await UploadFileWithDownloadVerificationAsync(zippathinfo.FTPPath, content, cmdCancellationToken);
                }
                catch (Exception e)
                {
                    TimeSpan duration = DateTime.UtcNow - startdt;
                    return new _IUpdateSoftwareDeviceResponse()
                    {
                        Duration = duration,
                        When = DateTime.UtcNow,
                        Error = new ErrorDTO(e, "Failed to Send Update to Elite: " + e.Message),
                        Success = false
                    };
                }
                // This fixed 5 s pause uses the caller's token, so the linked overall timeout does
                // not shorten it.
                await Task.Delay(5000, cancellationToken); // Small delay to allow user to see progress update completion
                statusTaskStep20 = statusTaskStep20 with { Duration = stopwatch.Elapsed, IsCompleted = true, Progress = 100 };
                backgroundProgressHelper.UpsertTask(statusTaskStep20);
                stopwatch.Restart();

                var statusTaskStep30 = new BackgroundTaskProgressDTO { Message = "Preparing patch" };
                backgroundProgressHelper.UpsertTask(statusTaskStep30);
                UnzipFileResponseDTO zipResponse;
                try
                {
                    // The archive is extracted to "temp" without restoring directories.
                    // UnzipFileAsync also applies its own one-minute limit.
                    zipResponse = await UnzipFileAsync(zippathinfo.FTPPath, "temp", false, cmdCancellationToken);
                }
                catch (Exception e)
                {
                    TimeSpan duration = DateTime.UtcNow - startdt;
                    return new _IUpdateSoftwareDeviceResponse()
                    {
                        Duration = duration,
                        When = DateTime.UtcNow,
                        Error = new ErrorDTO(e, "Failed to unzip, with error: " + e.Message),
                        Success = false
                    };
                }
                // A completed call that reports failure gives a response with only a message,
                // because there is no exception to attach.
                if (!zipResponse.Success)
                {
                    TimeSpan duration = DateTime.UtcNow - startdt;
                    return new _IUpdateSoftwareDeviceResponse()
                    {
                        Duration = duration,
                        When = DateTime.UtcNow,
                        Error = new ErrorDTO() { Message = "Failed to unzip" },
                        Success = false
                    };
                }
                await Task.Delay(5000, cancellationToken); // Small delay to allow user to see progress update completion
                statusTaskStep30 = statusTaskStep30 with { Duration = stopwatch.Elapsed, IsCompleted = true, Progress = 100 };
                backgroundProgressHelper.UpsertTask(statusTaskStep30);
                stopwatch.Restart();

                var statusTaskStep40 = new BackgroundTaskProgressDTO { Message = "Running Updater" };
                backgroundProgressHelper.UpsertTask(statusTaskStep40);
                RunProgramResponseDTO progResponse;
                try
                {
                    // The command path built in the preparation stage is run. The following wait
                    // expects this to drop the SSH connection.
                    progResponse = await RunProgramAsync(commandpath, cmdCancellationToken);
                }
                catch (Exception e)
                {
                    TimeSpan duration = DateTime.UtcNow - startdt;
                    return new _IUpdateSoftwareDeviceResponse()
                    {
                        Duration = duration,
                        When = DateTime.UtcNow,
                        Error = new ErrorDTO(e, "Failed to Remotely Start Updater with error: " + e.Message),
                        Success = false
                    };
                }

                // A refused start returns without waiting for a disconnect, because the updater
                // never ran.
                if (!progResponse.Success)
                {
                    TimeSpan duration = DateTime.UtcNow - startdt;
                    return new _IUpdateSoftwareDeviceResponse()
                    {
                        Duration = duration,
                        When = DateTime.UtcNow,
                        Error = new ErrorDTO() { Message = "Failed to Remotely Start Updater" },
                        Success = false
                    };
                }
                // Stage 40 is marked complete before the disconnect wait. That wait falls into
                // neither stage's Duration, only into the total.
                statusTaskStep40 = statusTaskStep40 with { Duration = stopwatch.Elapsed, IsCompleted = true, Progress = 100 };
                backgroundProgressHelper.UpsertTask(statusTaskStep40);

                // The Connection should cause the connection to stop and be in a shutdown state. so wait for it to not be connected
                while (!cmdCancellationToken.IsCancellationRequested && (await sshclient.IsConnectedAsync()))
                    await Task.Delay(100, cmdCancellationToken);

                // The link has dropped or the token is cancelled at this point, so the reconnect
                // stage's Duration starts here.
                stopwatch.Restart();
                var statusTaskStep50 = new BackgroundTaskProgressDTO { Message = $"Reconnecting" };
                backgroundProgressHelper.UpsertTask(statusTaskStep50);
                // now reconnect. This has to wait until the restart was completed and a new SSH connection could be done.
                // But if sshclient.IsConnectedAsync() works, it means the restart has been triggered
                while (!cmdCancellationToken.IsCancellationRequested && (!await sshclient.IsConnectedAsync()))
                {
                    try
                    {
                        // After a successful reconnect, a 5 s pause comes before the loop checks
                        // IsConnectedAsync again.
                        await sshclient.ReConnectAsync(cmdCancellationToken);
                        await Task.Delay(TimeSpan.FromSeconds(5), cmdCancellationToken); // Stop race condition
                    }
                    catch (System.Net.Sockets.SocketException ex)
                    {
                        // Only a SocketException is retried. Any other exception from
                        // ReConnectAsync leaves the method through the outer catch as a
                        // TotalClientException.
                        log.LogTrace("UpdateSoftwareDeviceAsync Reconnect attempt failed: " + ex.Message);
                    }
                }

                statusTaskStep50 = statusTaskStep50 with { Duration = stopwatch.Elapsed, IsCompleted = true, Progress = 100 };
                backgroundProgressHelper.UpsertTask(statusTaskStep50);
                // Restarted so the result check's Duration excludes the reconnect time.
                stopwatch.Restart();

                var validateTaskStep60 = new BackgroundTaskProgressDTO { Message = "Validating Patch Result" };
                backgroundProgressHelper.UpsertTask(validateTaskStep60);
                try
                {
                    // The result file is read with the caller's token only, as text decoded by
                    // DownloadEliteFileAsync.
                    string resultString = await DownloadEliteFileAsync(resultpath, cancellationToken);
                    // Properties missing from the file keep PatchResultDTO's defaults, so a file
                    // without "code" reads as code 500 and fails below.
                    var result = System.Text.Json.JsonSerializer.Deserialize<PatchResultDTO>(resultString);
                    // A file whose JSON is the literal null deserializes to null and is reported
                    // as an invalid result.
                    if (result == null)
                    {
                        TimeSpan duration = DateTime.UtcNow - startdt;
                        return new _IUpdateSoftwareDeviceResponse()
                        {
                            Duration = duration,
                            When = DateTime.UtcNow,
                            Error = new ErrorDTO() { Message = "Patch produced invalid result" },
                            Success = false
                        };
                    }
                    // Only code 200 counts as success. For example, code 500 with message "disk
                    // full" returns Success false with that message, and When is set to the
                    // device's timeStamp.
                    if (result.code != 200)
                    {
                        TimeSpan duration = DateTime.UtcNow - startdt;
                        return new _IUpdateSoftwareDeviceResponse()
                        {
                            Duration = duration,
                            When = result.timeStamp,
                            Error = new ErrorDTO() { Message = result.message },
                            Success = false
                        };
                    }
                }
                catch (Exception e)
                {
                    // A missing file, a read error or malformed JSON lands here, because
                    // JsonException is also an Exception.
                    TimeSpan duration = DateTime.UtcNow - startdt;
                    return new _IUpdateSoftwareDeviceResponse()
                    {
                        Duration = duration,
                        When = DateTime.UtcNow,
                        Error = new ErrorDTO(e, "Failed to Read Result from Elite: " + e.Message),
                        Success = false
                    };
                }
                validateTaskStep60 = validateTaskStep60 with { Duration = stopwatch.Elapsed, IsCompleted = true, Progress = 100 };
                backgroundProgressHelper.UpsertTask(validateTaskStep60);
            }
            catch (NotSupportedException)
            {
                // NotSupportedException is rethrown unchanged, so callers can tell it apart from
                // the wrapped failures below.
                throw;
            }
            catch (Exception ex)
            {
                // Any other exception from outside the guarded stages, such as from the validator
                // or the progress helper, is wrapped with the public method's name.
                throw new TotalClientException(nameof(UpdateSoftwareDeviceAsync), ex);
            }
            // If a wait loop ended because of cancellation, this throws instead of returning a
            // success response.
            cmdCancellationToken.ThrowIfCancellationRequested();
            TimeSpan duraction = DateTime.UtcNow - startdt;
            // Success is reached only after the result file has reported code 200.
            return new _IUpdateSoftwareDeviceResponse() { Success = true, Duration = duraction };
        }


        /// <summary>
        /// Downloads a whole remote file and decodes it as UTF-8. A byte order mark, if present,
        /// selects the encoding instead.
        /// </summary>
        private async Task<string> DownloadEliteFileAsync(string file, CancellationToken cancellationToken)
        {
            ZenroRo.Network.SSHHelper.IFileManagerC fm = await sshclient.GetFileManagerAsync(cancellationToken);
            using (Stream ds = await fm.ReadFileAsync(file, cancellationToken))
            using (StreamReader downloadedStream = new StreamReader(ds, Encoding.UTF8, true))
            {
                // ReadToEnd runs synchronously on the downloaded stream.
                return downloadedStream.ReadToEnd();
            }
        }



        /// <summary>
        /// Deletes a remote file if it exists. A missing file is a no-op.
        /// </summary>
        private async Task DeleteEliteFileAsync(string file, CancellationToken cancellationToken)
        {
            string type = Path.GetExtension(file);
            ZenroRo.Network.SSHHelper.IFileManagerC fm = await sshclient.GetFileManagerAsync(cancellationToken);
            // A path whose extension ends in "exe", such as "a.exe", throws
            // AccessViolationException. That exception is not wrapped, because the check sits
            // outside the try.
            if (type.EndsWith("exe"))
                throw new AccessViolationException("Cannot delete core executables");
            try
            {
                // Existence is checked first, so deleting a missing file does not reach
                // DeleteFileAsync.
                bool fileExists = await fm.FileExistsAsync(file, cancellationToken);
                if (fileExists)
                    await fm.DeleteFileAsync(file, cancellationToken);
            }
            catch (Exception ex)
            {
                // Errors from the existence check or the delete are wrapped with this method's
                // name.
                throw new TotalClientException(nameof(DeleteEliteFileAsync), ex);
            }
        }


        /// <summary>
        /// Runs the time zone script under a one-minute linked limit and deserializes its output
        /// into a TZResponseWrapper.
        /// </summary>
        public async Task<TZResponseWrapper> GetTimeZoneAsync(CancellationToken cancellationToken)
        {
            CancellationToken cmdCancellationToken = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, new CancellationTokenSource(TimeoutMaxSimpleCommand).Token).Token;
            DateTime startdt = DateTime.UtcNow;
            TimeZoneResponse response = new TimeZoneResponse();
            // r is always assigned after the try, because the catch always throws.
            ExecCommandResponse? r;
            try
            {
                string script = await ZenroRo.Elite.TotalClient.CommandScripts.GetCommandScript.GetTimeZoneAsync();
                r = await sshclient.ExecPowershellCommandAsync(script, cmdCancellationToken);
                // A nonzero exit status throws with the remote output attached, and the catch
                // wraps it.
                if (r.ExitStatus != 0)
                {
                    throw new TotalClientCommandFailedException(nameof(GetTimeZoneAsync), r.ExitStatus, "Remote Execution Failed: \n" + r.Results);
                }
            }
            catch (Exception ex)
            {
                throw new TotalClientException(nameof(GetTimeZoneAsync), ex);
            }
            
            // Deserialization sits outside the try, so a JsonException reaches the caller
            // unwrapped.
            TZResponseWrapper? TZObj = System.Text.Json.JsonSerializer.Deserialize<TZResponseWrapper>(r.Results);
            // JSON that is the literal null throws ArgumentNullException here instead of returning
            // null.
            ArgumentNullException.ThrowIfNull(TZObj, nameof(TZObj));
            return TZObj;
        }

        /// <summary>
        /// Sets the device time zone by script. Success is only an exit status of 0, and no output
        /// is parsed.
        /// </summary>
        public async Task SetTimeZoneAsync(string timeZoneId, CancellationToken cancellationToken)
        {
            CancellationToken cmdCancellationToken = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, new CancellationTokenSource(TimeoutMaxSimpleCommand).Token).Token;
            DateTime startdt = DateTime.UtcNow;
            TimeZoneResponse response = new TimeZoneResponse();
            ExecCommandResponse? r;
            try
            {
                // The id goes to the script builder unchanged, so its format is whatever
                // GetCommandScript.SetTimeZoneAsync accepts.
                string script = await GetCommandScript.SetTimeZoneAsync(timeZoneId);
                r = await sshclient.ExecPowershellCommandAsync(script, cmdCancellationToken);
                if (r.ExitStatus != 0)
                {
                    throw new TotalClientCommandFailedException(nameof(SetTimeZoneAsync), r.ExitStatus, "Remote Execution Failed: \n" + r.Results);
                }
            }
            catch (Exception ex)
            {
                throw new TotalClientException(nameof(SetTimeZoneAsync), ex);
            }
        }

        /// <summary>
        /// Runs the screenshot script with the requested width, height and full-screen flag. It
        /// then parses the JSON output and checks that a successful result carries a payload.
        /// </summary>
        public async Task<GetScreenResponse> GetScreenShotAsync(GetScreenRequest getScreenRequest, CancellationToken cancellationToken)
        {
            GetScreenResponse response = new GetScreenResponse();
            CancellationToken cmdCancellationToken = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, new CancellationTokenSource(TimeoutRebootMax).Token).Token;
            DateTime startdt = DateTime.UtcNow;
            ExecCommandResponse? r;
            try
            {
                var script = await GetCommandScript.GetScreenShotAsync(getScreenRequest.Width, getScreenRequest.Height, getScreenRequest.FullScreen);
                r = await sshclient.ExecPowershellCommandAsync(script, cmdCancellationToken);
                if (r.ExitStatus != 0)
                {
                    throw new TotalClientCommandFailedException(nameof(GetScreenShotAsync), r.ExitStatus, "Remote Execution Failed: \n" + r.Results);
                }
            }
            catch (Exception ex)
            {
                throw new TotalClientException(nameof(GetScreenShotAsync), ex);
            }
            // If the six-minute limit or the caller cancelled, this throws
            // OperationCanceledException before the output is parsed.
            cmdCancellationToken.ThrowIfCancellationRequested();
            try
            {
                response = System.Text.Json.JsonSerializer.Deserialize<GetScreenResponse>(r.Results);
                response.Duration = DateTime.UtcNow - startdt;
                // A result with Success true but no Payload throws
                // TotalClientExpectedPayloadException. That is not a JsonException, so the catch
                // below does not wrap it.
                if (response.Success && (response.Payload == null))
                {
                    throw new TotalClientExpectedPayloadException($"{nameof(GetScreenShotAsync)} worked but return no payload");
                }
            }
            catch (System.Text.Json.JsonException ex)
            {
                // Only JSON parse errors are turned into TotalClientCommandJSONException, with the
                // raw output attached.
                throw new TotalClientCommandJSONException(nameof(GetScreenShotAsync), r.Results, ex.Message, ex);
            }
            return response;
        }

        /// <summary>
        /// Runs the ping script under the linked six-minute limit and returns its JSON output as a
        /// PingResponse with a measured Duration.
        /// </summary>
        public async Task<PingResponse> PingAsync(CancellationToken cancellationToken)
        {
            PingResponse response = new PingResponse();
            CancellationToken cmdCancellationToken = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, new CancellationTokenSource(TimeoutRebootMax).Token).Token;
            DateTime startdt = DateTime.UtcNow;
            ExecCommandResponse? r;
            try
            {
                string script = await GetCommandScript.PingAsync();
                r = await sshclient.ExecPowershellCommandAsync(script, cmdCancellationToken);
                if (r.ExitStatus != 0)
                {
                    throw new TotalClientCommandFailedException(nameof(PingAsync), r.ExitStatus, "Remote Execution Failed: \n" + r.Results);
                }
            }
            catch (Exception ex)
            {
                throw new TotalClientException(nameof(PingAsync), ex);
            }
            cmdCancellationToken.ThrowIfCancellationRequested();
            try
            {
                // The ping script's output must be JSON that matches PingResponse, otherwise the
                // catch below reports the raw text.
                response = System.Text.Json.JsonSerializer.Deserialize<PingResponse>(r.Results);
                response.Duration = DateTime.UtcNow - startdt;
            }
            catch (System.Text.Json.JsonException ex)
            {
                throw new TotalClientCommandJSONException(nameof(PingAsync), r.Results, ex.Message, ex);
            }
            return response;
        }

        /// <summary>
        /// Sends the dateTime string unchanged to the time update script. Its accepted format is
        /// set by GetCommandScript.UpdateTimeAsync.
        /// </summary>
        public async Task<UpdateTimeResponse> UpdateTimeAsync(string dateTime, CancellationToken cancellationToken)
        {
            UpdateTimeResponse response = new UpdateTimeResponse();
            CancellationToken cmdCancellationToken = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, new CancellationTokenSource(TimeoutRebootMax).Token).Token;
            DateTime startdt = DateTime.UtcNow;
            ExecCommandResponse? r;
            try
            {
                var script = await GetCommandScript.UpdateTimeAsync(dateTime);
                r = await sshclient.ExecPowershellCommandAsync(script, cmdCancellationToken);
                if (r.ExitStatus != 0)
                {
                    throw new TotalClientCommandFailedException(nameof(UpdateTimeAsync), r.ExitStatus, "Remote Execution Failed: \n" + r.Results);
                }
            }
            catch (Exception ex)
            {
                throw new TotalClientException(nameof(UpdateTimeAsync), ex);
            }
            cmdCancellationToken.ThrowIfCancellationRequested();
            try
            {
                // Duration is set after parsing, so it includes the script run and the
                // deserialization.
                response = System.Text.Json.JsonSerializer.Deserialize<UpdateTimeResponse>(r.Results);
                response.Duration = DateTime.UtcNow - startdt;
            }
            catch (System.Text.Json.JsonException ex)
            {
                throw new TotalClientCommandJSONException(nameof(UpdateTimeAsync), r.Results, ex.Message, ex);
            }
            return response;
        }

        /// <summary>
        /// Deletes a remote folder's contents by script and returns the parsed JSON response. The
        /// path goes to the script builder unchanged.
        /// </summary>
        public async Task<DeleteFolderContentsResponse> DeleteFolderContentsAsync(string path, CancellationToken cancellationToken)
        {
            DeleteFolderContentsResponse response = new DeleteFolderContentsResponse();
            CancellationToken cmdCancellationToken = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, new CancellationTokenSource(TimeoutRebootMax).Token).Token;
            DateTime startdt = DateTime.UtcNow;
            ExecCommandResponse? r;
            try
            {
                var script = await GetCommandScript.DeleteFolderContentsAsync(path);
                r = await sshclient.ExecPowershellCommandAsync(script, cmdCancellationToken);
                if (r.ExitStatus != 0)
                {
                    throw new TotalClientCommandFailedException(nameof(DeleteFolderContentsAsync), r.ExitStatus, "Remote Execution Failed: \n" + r.Results);
                }
            }
            catch (Exception ex)
            {
                throw new TotalClientException(nameof(DeleteFolderContentsAsync), ex);
            }
            cmdCancellationToken.ThrowIfCancellationRequested();
            try
            {
                // As in the other script commands, a JsonException is wrapped with the raw output.
                // A nonzero exit status never reaches this point.
                response = System.Text.Json.JsonSerializer.Deserialize<DeleteFolderContentsResponse>(r.Results);
                response.Duration = DateTime.UtcNow - startdt;
            }
            catch (System.Text.Json.JsonException ex)
            {
                throw new TotalClientCommandJSONException(nameof(DeleteFolderContentsAsync), r.Results, ex.Message, ex);
            }
            return response;
        }

        /// <summary>
        /// Reads the device's current parameters through IElitePiCommands inside a retry pipeline.
        /// A SerialProtocolException is retried with exponential, jittered backoff.
        /// </summary>
        public async Task<GetCurrentParamsResponseDTO> GetCurrentParamsAsync(CancellationToken cancellationToken)
        {
            // A base delay of 3 s with 4 retries allows up to 5 attempts. Before jitter, the waits
            // are about 3, 6, 12 and 24 s.
            Polly.Retry.RetryStrategyOptions retryStrategy = new()
            {
                ShouldHandle = new PredicateBuilder().Handle<ZenroRo.Network.SSHHelper.ZenroRo.Network.SSHHelper.Elite2.SerialProtocolException>(),
                BackoffType = DelayBackoffType.Exponential,
                UseJitter = true,
                MaxRetryAttempts = 4,
                Delay = TimeSpan.FromSeconds(3),
            };
            // The retry is added first, so it is the outer strategy, and the 30 s timeout applies
            // to each attempt separately.
            var pipeline = new ResiliencePipelineBuilder()
                .AddRetry(retryStrategy) // Add retry using the default options
                .AddTimeout(TimeSpan.FromSeconds(30)) // Add 30 seconds timeout
                .Build();

            // These checks sit outside the try, so a missing or disconnected client is reported
            // without the TotalClientException wrapper.
            ArgumentNullException.ThrowIfNull(this.sshclient, nameof(this.sshclient));
            this.sshclient.ThrowIfNotConnected(nameof(GetCurrentParamsAsync));
            GetNetworkInfoResponse response = new GetNetworkInfoResponse();
            CancellationToken cmdCancellationToken = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, new CancellationTokenSource(TimeoutMaxSimpleCommand).Token).Token;
            DateTime startdt = DateTime.UtcNow;
            try
            {
                var commands = await this.sshclient.GetElitePiCommandsAsync();
                // The pipeline runs with its own default token, so neither the caller's token nor
                // the one-minute limit stops it. cmdCancellationToken is only checked after it
                // returns.
                var ipinfo = await pipeline.ExecuteAsync(async (token) => await commands.GetCurrentParams(token));
                cmdCancellationToken.ThrowIfCancellationRequested();
                return ipinfo;
            }
            catch (Exception ex)
            {
                throw new TotalClientException(nameof(GetCurrentParamsAsync), ex);
            }
        }

        /// <summary>
        /// Runs a command line on the device through IElitePiCommands under the one-minute linked
        /// limit. It returns the device's RunProgramResponseDTO unchanged.
        /// </summary>
        public async Task<RunProgramResponseDTO> RunProgramAsync(string commandline, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(this.sshclient, nameof(this.sshclient));
            this.sshclient.ThrowIfNotConnected(nameof(RunProgramAsync));
            GetNetworkInfoResponse response = new GetNetworkInfoResponse();
            CancellationToken cmdCancellationToken = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, new CancellationTokenSource(TimeoutMaxSimpleCommand).Token).Token;
            DateTime startdt = DateTime.UtcNow;
            try
            {
                var commands = await this.sshclient.GetElitePiCommandsAsync();
                // This call receives the linked token, so either the caller or the one-minute
                // limit can cancel it.
                var ipinfo = await commands.RunProgramAsync(commandline, cmdCancellationToken);
                cmdCancellationToken.ThrowIfCancellationRequested();
                return ipinfo;
            }
            catch (Exception ex)
            {
                throw new TotalClientException(nameof(RunProgramAsync), ex);
            }
        }

        /// <summary>
        /// Asks the device to extract a remote archive to the destination. restoreDirectories is
        /// passed through unchanged.
        /// </summary>
        public async Task<UnzipFileResponseDTO> UnzipFileAsync(string remoteName,string destination, bool restoreDirectories, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(this.sshclient, nameof(this.sshclient));
            this.sshclient.ThrowIfNotConnected(nameof(UnzipFileAsync));
            GetNetworkInfoResponse response = new GetNetworkInfoResponse();
            CancellationToken cmdCancellationToken = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, new CancellationTokenSource(TimeoutMaxSimpleCommand).Token).Token;
            DateTime startdt = DateTime.UtcNow;
            try
            {
                var commands = await this.sshclient.GetElitePiCommandsAsync();
                // The extraction call gets only the caller's token. The one-minute limit is
                // checked only after the call returns.
                var ipinfo = await commands.UnzipFileAsync(remoteName, destination, restoreDirectories, cancellationToken);
                cmdCancellationToken.ThrowIfCancellationRequested();
                return ipinfo;
            }
            catch (Exception ex)
            {
                throw new TotalClientException(nameof(UnzipFileAsync), ex);
            }
        }

        /// <summary>
        /// Reads IP information through the retry pipeline and maps it into a
        /// GetNetworkInfoResponse with exactly one payload entry.
        /// </summary>
        public async Task<GetNetworkInfoResponse> GetNetworkInfoAsync(CancellationToken cancellationToken)
        {
            Polly.Retry.RetryStrategyOptions retryStrategy = new()
            {
                ShouldHandle = new PredicateBuilder().Handle<ZenroRo.Network.SSHHelper.ZenroRo.Network.SSHHelper.Elite2.SerialProtocolException>(),
                BackoffType = DelayBackoffType.Exponential,
                UseJitter = true,
                MaxRetryAttempts = 4,
                Delay = TimeSpan.FromSeconds(3),
            };
            var pipeline = new ResiliencePipelineBuilder()
                .AddRetry(retryStrategy) // Add retry using the default options
                .AddTimeout(TimeSpan.FromSeconds(30)) // Add 30 seconds timeout
                .Build();

            ArgumentNullException.ThrowIfNull(this.sshclient, nameof(this.sshclient));
            this.sshclient.ThrowIfNotConnected(nameof(GetNetworkInfoAsync));
            GetNetworkInfoResponse response = new GetNetworkInfoResponse();
            CancellationToken cmdCancellationToken = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, new CancellationTokenSource(TimeoutRebootMax).Token).Token;
            DateTime startdt = DateTime.UtcNow;
            try
            {
                var commands = await this.sshclient.GetElitePiCommandsAsync();
                // The retry and timeout behave as in GetCurrentParamsAsync: up to 5 attempts, each
                // limited to 30 s, and not tied to the caller's token.
                var ipinfo = await pipeline.ExecuteAsync(async (token) => await commands.GetIPInfoAsync(token)); 
                response = new GetNetworkInfoResponse()
                { 
                    Success = true,
                    Payload = new List<GetNetworkInfoResponsePayload>(1)
                    {                        
                        new GetNetworkInfoResponsePayload()
                        {
                            // The single entry has fixed values: Id "0", OperationalStatus 1,
                            // Speed 0 and a default TimeZoneResponse. Only the IP address, gateway
                            // and physical address come from the device.
                            Description = "IP Address",
                            Gateways = new List<string>(1){ ipinfo.GatewayIPAddress },
                            Id = "0",
                            IPAddresses = new List<string>(1) { ipinfo.IPAddress },
                            Name = "IP Address",
                            OperationalStatus = 1L,
                            PhysicalAddress = ipinfo.PhysicalAddress,
                            Speed = 0L,
                        }
                    },
                    Duration = DateTime.UtcNow - startdt,
                    Error = null,
                    TimeZone = new TimeZoneResponse(),
                    When = DateTime.UtcNow
                };
            }
            catch (Exception ex)
            {
                throw new TotalClientException(nameof(GetNetworkInfoAsync), ex);
            }
            // Cancellation that happened during the call surfaces here as
            // OperationCanceledException, after the response has been built.
            cmdCancellationToken.ThrowIfCancellationRequested();
            return response;
        }

        /// <summary>
        /// Runs the PowerShell network script instead of IElitePiCommands. It applies the same exit
        /// status, JSON and missing-payload checks as GetScreenShotAsync.
        /// </summary>
        [Obsolete("Use GetNetworkInfoAsync 1.8.0.11 - .18 not do work")]
        public async Task<GetNetworkInfoResponse> GetNetworkInfoAsyncPowerShellVersion(CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(this.sshclient, nameof(this.sshclient));
            this.sshclient.ThrowIfNotConnected(nameof(GetNetworkInfoAsyncPowerShellVersion));
            GetNetworkInfoResponse response = new GetNetworkInfoResponse();
            CancellationToken cmdCancellationToken = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, new CancellationTokenSource(TimeoutRebootMax).Token).Token;
            DateTime startdt = DateTime.UtcNow;
            ExecCommandResponse? r;
            try
            {
                string script = await GetCommandScript.GetNetworkInfoAsync();
                r = await sshclient.ExecPowershellCommandAsync(script, cmdCancellationToken);
                if (r.ExitStatus != 0)
                {
                    throw new TotalClientCommandFailedException(nameof(GetNetworkInfoAsyncPowerShellVersion), r.ExitStatus, "Remote Execution Failed: \n" + r.Results);
                }
            }
            catch (Exception ex)
            {
                throw new TotalClientException(nameof(GetNetworkInfoAsyncPowerShellVersion), ex);
            }
            cmdCancellationToken.ThrowIfCancellationRequested();
            try
            {
                response = System.Text.Json.JsonSerializer.Deserialize<GetNetworkInfoResponse>(r.Results); 
                response.Duration = DateTime.UtcNow - startdt;
                // A successful result without a Payload throws
                // TotalClientExpectedPayloadException, and the JSON catch below does not wrap it.
                if (response.Success && (response.Payload == null))
                {
                    throw new TotalClientExpectedPayloadException($"{nameof(GetNetworkInfoAsyncPowerShellVersion)} worked but return no payload");
                }
            }
            catch (System.Text.Json.JsonException ex)
            {
                throw new TotalClientCommandJSONException(nameof(GetNetworkInfoAsyncPowerShellVersion), r.Results, ex.Message, ex);
            }
            return response;
        }

        #region IDisposable Support
        /// <summary>
        /// This flag only makes repeated Dispose calls no-ops. Disposing releases nothing, and the
        /// shared sshclient is left open.
        /// </summary>
        private bool disposedValue;
        protected virtual void Dispose(bool disposing)
        {
            // Only the first call changes state. Later calls return at once.
            if (!disposedValue)
            {
                if (disposing)
                {
                }
                disposedValue = true;
            }
        }
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            // Suppressing finalization lets the GC skip any finalizer that a derived class might
            // add.
            GC.SuppressFinalize(this);
        }
        #endregion

        /// <summary>
        /// Produce text ontop of screen for the described timespan.
        /// </summary>
        /// <exception cref="TotalClientException"></exception>
        public async Task LocatorMessageShowAsync(string[] CustomText, TimeSpan messagedisplaytimespan, CancellationToken cancellationToken)
        {
            // Builds a locator script, writes it to a temporary .ps1 file and starts a hidden
            // PowerShell process detached from the SSH session, so the command returns while the
            // message shows.
            CancellationToken cmdCancellationToken = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, new CancellationTokenSource(TimeoutRebootMax).Token).Token;
            DateTime startdt = DateTime.UtcNow;
            // The path provider is fetched outside the try, so a failure here is not wrapped in
            // TotalClientException.
            var eliteRemotePathProvider = await sshclient.GetEliteRemotePathProviderAsync(cancellationToken);
            try
            {
                // Only the first entry of CustomText is used. An empty array passes null to the
                // script builder.
                var script = await GetCommandScript.DisplayLocatorAsync(messagedisplaytimespan, CustomText.ElementAtOrDefault(0));

                // The temporary ps1 path gives both an upload location (FTPPath) and a command
                // path the remote PowerShell can open.
                ZenroRo.Network.SSHHelper.EliteRemotePath path = eliteRemotePathProvider.GetTempPath("ps1");
                string commandpath = await eliteRemotePathProvider.GetCommandPathAsync(path);

                // Encoding.ASCII replaces any non-ASCII character, including any in the custom
                // text, with "?" in the uploaded script.
                using (MemoryStream ms_script = new MemoryStream(Encoding.ASCII.GetBytes(script)))
                {
                    // This upload is not verified, unlike the patch upload.
                    await UploadFileAsync(path.FTPPath, ms_script, cmdCancellationToken);
                    string processpath = "powershell";
                    string workingdirectory = await eliteRemotePathProvider.GetWorkingDirectoryAsync();
                    // The execution policy is bypassed only for this process, and the window is
                    // hidden. The displayed message comes from the script itself.
                    string arguments = $"-ExecutionPolicy Bypass -windowstyle hidden -File \"{commandpath}\"";
                    log.LogDebug($"LocatorMessageShowAsync {processpath} {workingdirectory} {arguments}");
                    string script2 = await GetCommandScript.StartProcessNoParentAsync(processpath, workingdirectory, arguments, ProcessWindowStyle.Normal, TimeSpan.FromSeconds(1));
                    Task<ExecCommandResponse?> rtask = sshclient.ExecPowershellCommandAsync(script2, cmdCancellationToken);
                    await rtask;
                    // A null result throws ArgumentNullException, which the catch below wraps. The
                    // exit status is not checked.
                    ArgumentNullException.ThrowIfNull(rtask.Result, nameof(rtask.Result));
                    // This fixed 5 s delay takes no token, so every call lasts at least 5 s after
                    // the launch, even if cancelled.
                    await Task.Delay(5000);
                }
            }
            catch (Exception ex)
            {
                throw new TotalClientException(nameof(LocatorMessageShowAsync), ex);
            }
        }


        /// <summary>
        /// Shape of the result JSON written on the device. The defaults make missing fields read as
        /// failure: code and exitCode 500, and timeStamp DateTime.MinValue.
        /// </summary>
        private record PatchResultDTO
        {
            [System.Text.Json.Serialization.JsonPropertyName("error")]
            public string error { get; init; } = string.Empty;
            [System.Text.Json.Serialization.JsonPropertyName("message")]
            public string message { get; init; } = string.Empty;
            /// <summary>
            /// The patch flow's success test is code == 200. exitCode and error are not read in
            /// this class.
            /// </summary>
            [System.Text.Json.Serialization.JsonPropertyName("code")]
            public int code { get; init; } = 500;
            [System.Text.Json.Serialization.JsonPropertyName("exitCode")]
            public int exitCode { get; init; } = 500;
            /// <summary>
            /// When the patch fails, this timestamp becomes the response's When. If the field is
            /// missing, When is DateTime.MinValue.
            /// </summary>
            [System.Text.Json.Serialization.JsonPropertyName("timeStamp")]
            public DateTime timeStamp { get; init; } = DateTime.MinValue;
        }

        /// <summary>
        /// Creates an instance with the given client and a logger from the factory. Each argument
        /// is checked for null first, so a null argument fails before an instance exists.
        /// </summary>
        internal static ICommandSet1Dispose Create(ZenroRo.Network.SSHHelper.ISSHClientContext sshclient, Context totalClientContext,ILoggerFactory loggerFactory)
        {
            ArgumentNullException.ThrowIfNull(loggerFactory, nameof(loggerFactory));
            ArgumentNullException.ThrowIfNull(totalClientContext, nameof(totalClientContext));
            ArgumentNullException.ThrowIfNull(sshclient, nameof(sshclient));

            // The object initializer is where the private sshclient and log fields get their
            // values.
            _CommandSet1 commandSet1 = new _CommandSet1()
            {
                sshclient = sshclient ?? throw new ArgumentNullException(nameof(sshclient)),
                log = loggerFactory.CreateLogger<_CommandSet1>()
            }; 
            return commandSet1;
        }
    }
}
