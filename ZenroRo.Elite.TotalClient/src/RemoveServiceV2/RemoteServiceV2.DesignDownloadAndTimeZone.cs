/*
 * Implements two remote device operations, each bounded by a token source linked to the caller's
 * token and cancelled after the given timeout. The design download connects to the device, finds
 * the active design, loads it, writes a copy into a zip in a temp file and returns the zip bytes
 * in memory with a generated file name. The time zone query rejects unsupported devices first,
 * then reads the zone through the network wrapper and returns its payload as the Id. Both report
 * steps through a progress helper, and on failure push an error log to the device service and
 * rethrow.
 */
using System.Diagnostics;

using ZenroRo.Core.Tools.BackgroundProgress;
using ZenroRo.Core.Tools.IO;
using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2;
using ZenroRo.ElitePI.DesignerV2;
using ZenroRo.ElitePI.DesignerV2.Abstractions.Storage;
using ZenroRo.ElitePI.DesignerV2.StorageProviders.Common;
using ZenroRo.ElitePI.DesignerV2.StorageProviders.Compressed;
using System.IO.Compression;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Polly;

namespace ZenroRo.Elite.TotalClient.RemoveServiceV2;


public partial class RemoteServiceV2 : ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2.IRemoteServiceV2
{
    /// <summary>
    /// Downloads the default design collection.
    /// </summary>
    /// <param name="deviceUUID">The device UUID.</param>
    /// <param name="backgroundprogressaction">The backgroundprogress.</param>
    /// <param name="timeout">The timeout.</param>
    /// <param name="cancellationToken_outer">The cancellation token.</param>
    /// <returns>A Task.</returns>
    public async Task<DownloadCollectionResponseWithStreamV2> DownloadDefaultDesignCollectionAsync(string deviceUUID, Func<BackgroundProgressDTOs, Task> backgroundprogressaction,TimeSpan timeout ,CancellationToken cancellationToken_outer)

    {

        using var linked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken_outer);
        // The linked token fires when either the caller cancels or the timeout elapses, and every
        // later await in the try uses it.
        linked.CancelAfter(timeout);
        var cancellationToken = linked.Token;
        try
        {
            var helper =  new BackgroundProgressHelper(backgroundprogressaction);
           

            var message1 = new BackgroundTaskProgressDTO {  Message = "Connecting..." };
            helper.UpsertTask(message1);
            var cinfo = await GetConnectionInfoV2(deviceUUID, cancellationToken);

            // The device context stays open until the method returns, because the file provider
            // obtained from it is read after it.
            using var ctx = await elitePITotalClientFactory.CreateAsync(loggerFactory, serviceProvider, cinfo,cancellationToken);

            message1 = message1 with { IsCompleted = true, Progress = 100, Message = "Connected" };
            helper.UpsertTask(message1);

            var message2 = new BackgroundTaskProgressDTO {  Message = $"Getting Active Design..." };
            helper.UpsertTask(message2);
            var designinfo =await ctx.CommandSet2.GetActiveSlotAndDesignNameAsync(cancellationToken);

            message2 = message2 with { IsCompleted = true, Progress = 100, Message = $"Active Design '{designinfo.DesignName}'" };
            helper.UpsertTask(message2);

            // The slot and design name from the previous step select which files the provider
            // exposes.
            using var provider = await ctx.CommandSet2.GetFileReadWriteProviderAsync(designinfo, cancellationToken);
            var design = await DesignHelpers.LoadAsync(loggerFactory, provider, cancellationToken: cancellationToken);

            var  tmpfilesvc= this.serviceProvider.GetRequiredService<Core.Tools.Abstractions.IO.ITempFileService>();
            using var tempfile = tmpfilesvc.CreateScopedTempFile();
            {
                // Declaring this inside its own block disposes it at the closing brace, so the zip
                // is finished and its file closed before the file is reopened for reading below.
                using var destinationprovider = new ZipArchiveFileSystemProvider(tempfile.FullName, this.loggerFactory, ZipArchiveStreamMode.Create);
                await DesignHelpers.SaveCopyAsync2(design, destinationprovider, helper.ProgressIncrement, cancellationToken);
            }

            // The memory stream is not disposed here; it is handed to the response, whose consumer
            // owns it.
            MemoryStream memoryStream = new();
            {

                // DeleteOnClose removes the temp file once this stream is disposed at the end of
                // the block, after its bytes have been copied into memory.
                await using var fileStream = new FileStream(
                    tempfile.FullName,
                    FileMode.Open,
                    FileAccess.Read,
                    FileShare.Read,
                    4096,
                    FileOptions.DeleteOnClose); // Critical here!

                await fileStream.CopyToAsync(memoryStream, cancellationToken);

            }


            // Rewinding is needed because the copy left the position at the end, and a reader
            // would otherwise get no bytes.
            memoryStream.Position = 0;
            // For a design file "Lib.dsn" and device "abc", the name starts "Lib-abc-"; colons
            // from the round-trip timestamp become underscores because Windows file names cannot
            // contain them.
            string filename = $"{Path.GetFileNameWithoutExtension(design.FileName)}-{deviceUUID}-{DateTime.Now:o}.zip".Replace(":", "_");
            return new DownloadCollectionResponseWithStreamV2(memoryStream, filename);

        }
        catch (Exception ex)
        {
            // The log push does not take the linked token, so after a timeout it still runs before
            // the original exception is rethrown.
            await this.deviceServiceV2.PushDeviceLogAsync(ex, "Download Design Library Failed", LogLevel.Error, deviceUUID, $"Design Library download failed with {ex.Message}",logger, cancellationToken: CancellationToken.None);
            // A bare throw keeps the original exception and stack trace.
            throw;
        }

    }

    /// <summary>
    /// Retrieves the Time Zone Id string.  Eg. Timi/Turin would be the Time Zone Id string. (Firmware 1.0 or newer required)
    /// </summary>
    /// <param name="deviceUUID">The device UUID.</param>
    /// <param name="backgroundprogress">The background process update handler</param>
    /// <returns>The Time Zone Id string.  Returns the empty string if the time zone is not set.</returns>
    public async Task<GetTimeZoneResponseDTO> GetTimeZoneAsync(string deviceUUID, Func<BackgroundProgressDTOs, Task>? backgroundprogress, TimeSpan timeout ,CancellationToken cancellationToken_outer)
    {
        using var linked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken_outer);
        linked.CancelAfter(timeout);
        var cancellationToken = linked.Token;
        // This check runs before the try, so a rejection here skips the error logging in the catch
        // below.
        await this.BlockUnsupportedAsync(deviceUUID, cancellationToken, nameof(GetTimeZoneAsync));
        var helper = new BackgroundProgressHelper( backgroundprogress);

        try
        {

            var message =  new BackgroundTaskProgressDTO {  Message = "Connecting..." };
            helper.UpsertTask(message);
            // The lambda opens a context on each call and disposes it after the command returns.
            var tzresponse = await NetworkOperationWrapperNoLoggingThrowsAsync(deviceUUID, async (ti) =>
            {

                using IContext context = await GetElitePITotalClientAsync(ti, cancellationToken);
                return await context.CommandSet1.GetTimeZoneAsync(cancellationToken);

            }
            , cancellationToken);

            // This log uses the linked token, so a timeout here fails the call even though the
            // zone was already read.
            await this.deviceServiceV2.PushDeviceLogAsync(null, "Retrieved Timezone", LogLevel.Debug, deviceUUID, string.Empty, logger, cancellationToken);

            message = message with { IsCompleted = true, Progress = 100, Message = "Connected" };
            helper.UpsertTask(message);

            // The command's payload becomes the Id unchanged.
            return new GetTimeZoneResponseDTO { Id = tzresponse.Payload };

        }
        catch (Exception ex)
        {
            logger.LogError(ex, $"Failed to get time zone for device {deepLinking.GenerateDeviceLink(deviceUUID)}");
            // Passing CancellationToken.None lets the failure log be sent even when the linked
            // token has already been cancelled.
            await this.deviceServiceV2.PushDeviceLogAsync(ex, "Failed to get timezone", LogLevel.Error, deviceUUID, string.Empty, null, cancellationToken: CancellationToken.None);
            throw;
        }
    }

}
