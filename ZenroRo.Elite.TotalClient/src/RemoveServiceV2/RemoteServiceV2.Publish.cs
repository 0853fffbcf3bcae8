/*
 * Publishes a stored design collection to a device. It marks the collection read-only, loads the
 * design, connects to the device, erases the device's draft slot, writes the design into it and
 * activates that slot. It then records the collection on the device record and takes a new
 * screenshot. Most steps report a progress task through one BackgroundProgressHelper, timed by a
 * single Stopwatch. Every call shares one token tied to both the caller's token and the timeout.
 * Any failure is logged, pushed to the device log and rethrown wrapped.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using ZenroRo.ElitePI.DesignerV2.Abstractions.Storage;
using Microsoft.Extensions.Logging;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2;
using ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2;
using System.Linq;
using MoreLinq;
using ZenroRo.ElitePI.DesignerV2;
using ZenroRo.Core.Tools.BackgroundProgress;
using System.Diagnostics;
using ZenroRo.Network.SSHHelper;
using Renci.SshNet;
using System.Runtime.InteropServices;



namespace ZenroRo.Elite.TotalClient.RemoveServiceV2
{
    public partial class RemoteServiceV2 : IRemoteServiceV2
    {
        public async Task PublishDesignCollectionToDevicesAsync2(string deviceUUID, string designCollectionUUID, Func<BackgroundProgressDTOs,Task> backgroundprogress, TimeSpan timeout, CancellationToken cancellationToken_outer)
        {
            // The linked source means the caller's cancellation or the elapsed timeout stops the
            // whole publish, including the screenshot wait at the end.
            using var cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken_outer);
            cancellationTokenSource.CancelAfter(timeout);
            var cancellationToken = cancellationTokenSource.Token;


            // This runs before the try block, so an exception thrown here skips the logging,
            // device-log push and wrapping done by the catch.
            await BlockUnsupportedAsync(deviceUUID,cancellationToken, "PublishDesignCollectionToDevicesAsync2");

            var sw = new Stopwatch();
            sw.Start();
            var bph = new BackgroundProgressHelper(backgroundprogress);


            try
            {
                // This runs first and the catch does not undo it, so a publish that fails later
                // still leaves the collection marked read-only.
                _ = await designCollectionServiceV2.UpdateDesignCollectionAsync(designCollectionUUID, x =>
                {
                    x.DesignCollectionReadonly = true;
                }, cancellationToken);

                // The using block encloses the whole device session, so the read provider stays
                // open until the design has been activated.
                using (var fileReadProvider = await designCollectionAdvancedServiceV2.GetFileReadProviderAsync(designCollectionUUID, cancellationToken))
                {
                    var design = await DesignHelpers.LoadAsync(loggerFactory,fileReadProvider,cancellationToken);

                    var bp = new BackgroundTaskProgressDTO() { Message = "Connecting..." };
                    bph.UpsertTask(bp);

                    var connectionInfo = await GetConnectionInfoV2(deviceUUID,cancellationToken);
                    using var context = await elitePITotalClientFactory!.CreateAsync(loggerFactory,serviceProvider,connectionInfo,cancellationToken);
                    {

                        bp =bp with  {Duration=sw.Elapsed,IsCompleted=true,Progress=100, Message="Connected"};
                        bph.UpsertTask(bp);
                        // Restarting after each completed step makes every task's Duration cover
                        // only its own step.
                        sw.Restart();

                        // 1. Get Draft Slot
                        var getDraftSlotBP = new BackgroundTaskProgressDTO() { Message = "Getting Draft Slot..." };
                        bph.UpsertTask(getDraftSlotBP);

                        var draftslot = await context.CommandSet2.GetDraftSlotAsync(cancellationToken);
                        getDraftSlotBP = getDraftSlotBP with { Duration = sw.Elapsed, IsCompleted = true,Progress=100,Message=$"Uploading design to '{draftslot.SlotName}'" };
                        bph.UpsertTask(getDraftSlotBP);

                        
                        logger.LogDebug($"Uploading design to {draftslot.SlotName}");
                        sw.Restart();
                        var eraseBP=new BackgroundTaskProgressDTO() { Message=$"Erasing '{draftslot.SlotName}'" };
                        bph.UpsertTask(eraseBP);
                        
                        // The slot is erased before the write so no files from an earlier draft
                        // remain beside the new design.
                        await context.CommandSet2.EraseSlotContentsAsync(draftslot,cancellationToken);
                        eraseBP = eraseBP with { Duration = sw.Elapsed ,IsCompleted = true, Progress = 100, Message=$"Erased '{draftslot.SlotName}'" };
                        bph.UpsertTask(eraseBP);

                        sw.Restart();
                        using (var fileWriteProvider = await context.CommandSet2.GetFileWriteProviderAsync(draftslot,cancellationToken))
                        {
                            await DesignHelpers.SaveCopyAsync2(design,fileWriteProvider,bph.ProgressIncrement,cancellationToken,false);
                        }
                        
                        // Elapsed here covers only the write, because the stopwatch was restarted
                        // just before the write provider was opened.
                        sw.Stop();
                        var backgroundProgressTask= new BackgroundTaskProgressDTO() { Duration = sw.Elapsed, Progress = 100, IsCompleted = true,
                            Message = $"Design Sent. {sw.Elapsed.TotalSeconds:0.0} seconds (Waiting for QA Checks)"
                        };
                        bph.UpsertTask(backgroundProgressTask);

                        var designBPs = await context.CommandSet2.GetAllSlotsAndDesignNamesAsync(cancellationToken);
                        // Single throws if the fresh slot list holds no entry equal to the draft
                        // slot or holds more than one. Equality is whatever Slot's equality gives.
                        var draftdesignnames=designBPs.Where(x => x.Slot == draftslot).Single();

                        sw.Restart();
                        var qaChecksBP = new BackgroundTaskProgressDTO() { Message = $"QA Checks on {draftdesignnames.Slot.SlotName}" };
                        bph.UpsertTask(qaChecksBP);

                        logger.LogDebug($"Activating Design {draftdesignnames.Slot.SlotName}");
                        // Activation is what the progress reports as QA checks. They are marked
                        // passed only when this call returns, so a rejection reaches the catch as
                        // an exception.
                        await context.CommandSet2.SetActivativeDesignSlotAsync(draftdesignnames,cancellationToken);

                        qaChecksBP = qaChecksBP with { Duration= sw.Elapsed, IsCompleted = true,Progress = 100,Message="QA Checks Passed. Updating Screen Shot" };
                        bph.UpsertTask(qaChecksBP);

                    }
                }

                // The device record is updated only after activation succeeds. The device context
                // has already been disposed by this point.
                _ = await deviceServiceV2.UpdateDeviceAsync(deviceUUID, x =>
                {
                    x.DesignCollectionUUID = designCollectionUUID;
                }, cancellationToken);


                sw.Restart();
                var getScreenShotBP = new BackgroundTaskProgressDTO() { Message = $"Getting Screen Shot..." };
                bph.UpsertTask(getScreenShotBP);

                // The screenshot has its own default timeout but also takes the shared token, so
                // whichever ends first stops it.
                var acqureScreenShot2 = await AquireNewScreenShotAsync
                        (
                            deviceUUID,
                            RemoteServiceDefaults.AquireNewScreenShotTimeout,
                            cancellationToken
                        );

                getScreenShotBP = getScreenShotBP with { IsCompleted = true, Progress = 100, Duration = sw.Elapsed, Message = $"Screen Shot Finished" };
                bph.UpsertTask(getScreenShotBP);


                await deviceServiceV2.PushDeviceLogAsync(null, "Design Published Successfully", LogLevel.Debug, deviceUUID, $"Successfully published design {designCollectionUUID} to {deviceUUID}", logger, cancellationToken);
            }
            catch (Exception ex)
            {

                logger.LogError(ex, $"Failed to publish design {designCollectionUUID} to {deviceUUID}");
                // The cancellation token may already be cancelled here, so this push does not
                // take it and cannot be cancelled by it.
                await deviceServiceV2.PushDeviceLogAsync(ex, "Failed to publish design", LogLevel.Error, deviceUUID, $"Failed to publish design {designCollectionUUID}", null, CancellationToken.None);

                // Callers always get a plain Exception with the original as InnerException. This
                // includes OperationCanceledException from the timeout or the caller's
                // cancellation.
                throw new Exception($"Failed to publish design {designCollectionUUID} to {deviceUUID}",ex);
            }
            return;
        }
    }
}
