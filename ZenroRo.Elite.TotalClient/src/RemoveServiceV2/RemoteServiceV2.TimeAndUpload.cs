/*
 * Runs two remote operations against one device, a time-drift check and a design upload, each
 * under a token that cancels when the caller cancels or when the timeout elapses. Both methods
 * pass the device through BlockUnsupportedAsync first. On success they push a device log; on
 * failure they push an error log and rethrow. The time check wraps a client call with retry and
 * captures its measured duration. The upload reads a design from a zip stream, writes it into the
 * device's draft slot, then makes that slot active.
 */
using ZenroRo.Elite.Concrete;
using ZenroRo.Elite.TotalClient.Abstractions;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2;
using ZenroRo.ElitePI.DesignerV2;
using ZenroRo.ElitePI.DesignerV2.StorageProviders.Compressed;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using MoreLinq;
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
namespace ZenroRo.Elite.TotalClient.RemoveServiceV2;
public partial class RemoteServiceV2 : IRemoteServiceV2
{
    public async Task<RemoteOperationResultUpdateTimeIfNeededDTOV2> UpdateLocalTimeIfNeededAsync(string deviceUUID, TimeSpan timeout, CancellationToken cancellationToken)
    {
        using var cancellationTokenWithTimeout = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

        // The linked source fires on whichever comes first, the caller's cancellation or the
        // timeout, and cancellationToken2 is passed to every later step.
        cancellationTokenWithTimeout.CancelAfter(timeout);
        var cancellationToken2 = cancellationTokenWithTimeout.Token;

        // Called outside the try, so if it throws, no failure log is pushed.
        await BlockUnsupportedAsync(deviceUUID, cancellationToken2);

        try
        {
            // Captured by the lambda below and set by the WithTimeSpeed callback, so it holds the
            // measured time once the call returns.
            var totalduration = TimeSpan.Zero;

            var response = await NetworkOperationWrapperNoLoggingThrowsAsync(deviceUUID, async deviceip =>
            {
                UpdateTimeIfNeededResponse response = await elitePITotalClientFactory.CreateAsync(loggerFactory, serviceProvider, deviceip)        
                .WithRetry(timeout/10)
                .WithTimeSpeed(effective => totalduration = effective, logger)
                .UpdateTimeIfNeededAsync(cancellationToken2);

                // The record copy replaces only Duration with the captured value.
                return response with { Duration = totalduration };

            }, cancellationToken2);

            await deviceServiceV2.PushDeviceLogAsync(null, $"Device time is within threashold. {response.TimeDrift.TotalSeconds:N0} seconds", LogLevel.Debug, deviceUUID, "Device time is correct", logger, cancellationToken2);

            // NeededUpdate is tested with "is true", so both false and null skip this log.
            if (response.NeededUpdate is true)
                await deviceServiceV2.PushDeviceLogAsync(null, $"Device Time Updated because device time was not within threashold. {response.TimeDrift.TotalSeconds:N0} seconds", LogLevel.Information, deviceUUID, "Device time was corrected", logger, cancellationToken2);

            return new RemoteOperationResultUpdateTimeIfNeededDTOV2(response.Duration, response.TimeDrift, response.NeededUpdate);

        }
        catch (Exception hsk)
        {
            // Uses the caller's token rather than the timeout token, which may already be
            // cancelled, so the log can still be sent after a timeout.
            await deviceServiceV2.PushDeviceLogAsync(hsk, "Failed to update device time", LogLevel.Error, deviceUUID, "Failed to update device time", logger, cancellationToken);
            throw;
        }

    }
    public async Task UploadCollectionAsync(string deviceUUID, Stream collectionstream, TimeSpan timeout, CancellationToken cancellationToken)
    {
        using var cancellationTokenWithTimeout = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

        cancellationTokenWithTimeout.CancelAfter(timeout);
        var cancellationToken2 = cancellationTokenWithTimeout.Token;

        await BlockUnsupportedAsync(deviceUUID, cancellationToken2, "UploadCollection");

        try
        {
            // The provider stays open until the try block ends, because the design is loaded from
            // it and then written out.
            using var zipArchiveFileSystemProvider = ZipArchiveFileSystemProvider.Create(collectionstream, serviceProvider);

            {
                var collectionDesign = await DesignHelpers.LoadAsync(loggerFactory, zipArchiveFileSystemProvider, cancellationToken2);

                var connection = await GetConnectionInfoV2(deviceUUID, cancellationToken2);

                using var elitePIContext = await elitePITotalClientFactory.CreateAsync(loggerFactory, serviceProvider, connection, cancellationToken2);

                var draftslot = await elitePIContext.CommandSet2.GetDraftSlotAsync(cancellationToken2);

                logger.LogDebug($"Uploading design to {draftslot.SlotName}");

                // The slot is cleared before writing, so it holds only the new design.
                await elitePIContext.CommandSet2.EraseSlotContentsAsync(draftslot, cancellationToken2);

                using (var designwritezipArchiveFileSystemProvider2 = await elitePIContext.CommandSet2.GetFileWriteProviderAsync(draftslot, cancellationToken2))
                    await DesignHelpers.SaveCopyAsync(collectionDesign, designwritezipArchiveFileSystemProvider2, cancellationToken2);


                var allSlots = await elitePIContext.CommandSet2.GetAllSlotsAndDesignNamesAsync(cancellationToken2);
                // Single throws if no slot, or more than one slot, has the draft slot's name.
                var designslot = allSlots.Where(l => l.Slot.SlotName == draftslot.SlotName).Single();

                logger.LogDebug($"Activating Design {designslot.Slot.SlotName}");

                // Activation comes only after the copy has been written and its writer disposed.
                await elitePIContext.CommandSet2.SetActivativeDesignSlotAsync(designslot, cancellationToken2);

                await deviceServiceV2.PushDeviceLogAsync(null, $"Design Succesfully Published", LogLevel.Information, deviceUUID, "Design Succesfully Published", logger, cancellationToken2);

            }

        }
        catch (Exception ex)
        {
            // Uses the caller's token for the same reason as the time-update failure log.
            await deviceServiceV2.PushDeviceLogAsync(ex, $"Design Failed to Publish", LogLevel.Error, deviceUUID, $"Design Publish failed with {ex.Message}", logger, cancellationToken);
            throw;
        }
    }

}
