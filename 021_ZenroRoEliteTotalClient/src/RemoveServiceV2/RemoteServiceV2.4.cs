using System.Diagnostics;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Threading;
using ZenroRo.Core.Tools.Abstractions.IO;
using ZenroRo.Core.Tools.BackgroundProgress;
using ZenroRo.Elite.Concrete;
using ZenroRo.Elite.TotalClient.Abstractions;
using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2;
using ZenroRo.ElitePI.DesignerV2;
using ZenroRo.ElitePI.DesignerV2.StorageProviders.Compressed;
using ZenroRo.Network;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Polly;
using MoreLinq;

using DeviceDTO_Task = System.Threading.Tasks.Task<ZenroRo.Elite.TotalClient.Abstractions.DeviceV2.DeviceDTOV2>;
using System;
using Microsoft.AspNetCore.WebUtilities;

namespace ZenroRo.Elite.TotalClient.RemoveServiceV2
{
    public partial class RemoteServiceV2 :
        ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2.IRemoteServiceV2
    {
        /// <summary>
        /// blocks
        /// </summary>
        /// <param name="uuid">device uuid</param>
        /// <param name="locatorCode">00-000 number</param>
        public async Task<bool> LocatorMessageShowAsync(
                string uuid,
                int locatorCode,
                TimeSpan duration,
                CancellationToken cancellationToken
            )
        {
            try
            {
                ConnectionInfo cnInfo = await this.GetConnectionInfoV2(uuid, cancellationToken);
                using (IContext context = await this.GetElitePITotalClientAsync(uuid, cancellationToken))
                {
                    DeviceDTOV2 device = await deviceServiceV2.GetDeviceAsync(uuid, cancellationToken);

                    List<string> logMessage = new List<string>();

                    // A zero duration clears the stored locator code, while any other duration
                    // stores the new code; the message is still sent to the device in both cases.
                    if (duration == TimeSpan.Zero)
                    {
                        DeviceDTOV2 updatedOldARpcDevice = await deviceServiceV2.UpdateDeviceAsync
                        (
                            uuid: uuid,
                            update: x => { x.LocatorCode = null; },
                            cancellationToken: cancellationToken
                        );

                    }
                    else
                    {
                        DeviceDTOV2 updatedOldARpcDevice = await deviceServiceV2.UpdateDeviceAsync
                        (
                            uuid: uuid,
                            update: x => { x.LocatorCode = locatorCode; },
                            cancellationToken: cancellationToken
                        );

                    }
                    // The "##-###" format inserts a dash before the last three digits, so 12345
                    // shows as "12-345"; leading zeros are dropped, so 345 shows as "-345" and 0
                    // as "-".
                    string locatorCodeDisplayString = locatorCode.ToString("##-###");

                    // The display text is "CE " followed by the formatted code, for example "CE
                    // 12-345", and it stays up for the given duration.
                    await context.CommandSet1.LocatorMessageShowAsync(["CE " + locatorCodeDisplayString], duration: duration, cancellationToken: cancellationToken);

                    return true;
                }


            }
            catch (System.Exception ex)
            {
                throw;
            }
        }


        public async Task<AquireScreenShotResponseDTO> AquireNewScreenShotAsync(string deviceUUID,TimeSpan timeout,CancellationToken cancellationToken)
        {
            using (CancellationTokenSource timeoutCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken) )
            {
                timeoutCancellationTokenSource.CancelAfter(timeout);
                CancellationToken deviceOperationCanmcellationToken= timeoutCancellationTokenSource.Token;
                await BlockUnsupportedAsync(deviceUUID, deviceOperationCanmcellationToken,nameof(AquireNewScreenShotAsync));

                try
                {
                    // This local is assigned before PushDeviceScreenShot is invoked, so the local
                    // function sees the linked token and not the default value.
                    CancellationToken CmdCancelationToken;

                    async Task<PushDeviceScreenShotResponseDTOV2> PushDeviceScreenShot(string uuid)
                    {
                        using (IContext context = await GetElitePITotalClientAsync(uuid, CmdCancelationToken))
                        {
                            var response = await context.CommandSet1.GetScreenShotAsync(new() { FullScreen = true}, CmdCancelationToken);
                             
                            // A failed or empty remote response is logged against the device
                            // before throwing, so the failure shows in the device log and not only
                            // in the local logger.
                            if (!(response.Success) || response.Payload == null)
                            {
                                var message= $"Screenshots Failed, Remote Error (Exception:{response.Error?.Exception}, Message:{response.Error?.Message}, Code:{response.Error?.Code}";
                                await deviceServiceV2.PushDeviceLogAsync(exception:null, message:message, level: LogLevel.Warning, deviceUUID:deviceUUID, consoleSummary:"Failed to get Screenshots", logger,CmdCancelationToken);

                                throw new TotalClientException(message);
                            }
                            ArgumentNullException.ThrowIfNull(response.Payload);
                            ArgumentNullException.ThrowIfNull(response.Payload.SourceBase64);
                            
                            // Invalid base64 from the device throws FormatException here, before
                            // anything is stored.
                            var bytes = Convert.FromBase64String(response.Payload.SourceBase64);

                            var newScreenshot = await deviceAdvancedServiceV2.PushDeviceScreenShot(uuid,response.Payload.ContentType,bytes, CmdCancelationToken);

                            return newScreenshot;
                        }
                    }

                    // Commands get at most five minutes no matter how long the caller's timeout
                    // is; the linked token stops at whichever of the two limits comes first.
                    using (CancellationTokenSource commandCancelationTokenSource = new CancellationTokenSource(TimeSpan.FromMinutes(5)))
                    {
                        using (var linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(deviceOperationCanmcellationToken, commandCancelationTokenSource.Token))
                        {
                            CmdCancelationToken = linkedTokenSource.Token;
                            var newScreenshot = await NetworkOperationWrapperNoLoggingThrowsAsync(deviceUUID,PushDeviceScreenShot,CmdCancelationToken);

                            var dTO = new AquireScreenShotResponseDTO()
                            {
                                Resolution = newScreenshot.Resolution,
                                ContentType = newScreenshot.ContentType,
                                DesignCollectionUUID = newScreenshot.DesignCollectionUUID,
                                DeviceUUID = newScreenshot.DeviceUUID,
                                DeviceScreenShotUUID = newScreenshot.DeviceScreenShotUUID,
                                ETag = newScreenshot.ETag,
                                Hash = newScreenshot.Hash,
                                Length = newScreenshot.Length
                            };

                            // The success log uses the outer token, so it is not cut short by the
                            // five-minute command limit.
                            await deviceServiceV2.PushDeviceLogAsync(exception:null,message:"📷 New Screenshot Acquired",LogLevel.Debug,deviceUUID: deviceUUID, consoleSummary: "📷 New Screenshot Acquired",logger,deviceOperationCanmcellationToken);
                            deviceEventPublisherServiceV2.OnDisplayDeviceChanged(deviceUUID, CrudOperations.Update);
                            // A screenshot may carry no design collection; the collection-created
                            // event is raised only when one is attached.
                            if (dTO.DesignCollectionUUID != null)
                            {
                                designCollectionEventPublisherServiceV2.OnDesignCollectionChanged(dTO.DesignCollectionUUID,CrudOperations.Create);
                            }
                            
                            return dTO;
                        }
                    }

                    
                }
                catch (Exception ex)
                {
                    logger.LogError(ex,$"Error acquiring screenshot for device {deviceUUID}");

                    throw;
                }
            }
            
        }
        public async Task<DownloadCollectionResponseWithStreamV2> DownloadCollectionToMemoryAsync(string deviceUUID,Func<BackgroundProgressDTOs,Task> backgroundprogressaction,TimeSpan timeout,CancellationToken cancellationToken)
        {
            using (CancellationTokenSource timeoutCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken) )
            {    
                // The timeout is linked to the caller's token, so whichever fires first cancels
                // every device step that uses deviceOperationCanmcellationToken.
                timeoutCancellationTokenSource.CancelAfter(timeout);
                CancellationToken deviceOperationCanmcellationToken= timeoutCancellationTokenSource.Token;

                
                object rgsKey=new object();

                int rgsToken=0;
                    
                
                await BlockUnsupportedAsync(deviceUUID, deviceOperationCanmcellationToken,nameof(DownloadCollectionToMemoryAsync));
                    
                // Child progress tasks report into backgroundProgressHelper; only the "Getting
                // next collection" task forwards to the caller's backgroundprogressaction.
                Task BackgroundProgressCallbackActionAsync(BackgroundProgressDTOs x)
                {
                    backgroundProgressHelper.UpsertTask(x.BackgroundProgresses);
                    return Task.CompletedTask;
                }
                    
                BackgroundTaskProgressDTO backgroundTaskProgressDTO_DownloadingCollection = backgroundProgressHelper.StartTask
                (
                    parent: null,
                    label: $"Downloading Collection from device",
                    progressPercentage: 0,
                    backgroundprogressaction: BackgroundProgressCallbackActionAsync,
                    cancellationToken: deviceOperationCanmcellationToken
                );

                var connectionInfo_device_AquiringLock = await GetConnectionInfoV2(deviceUUID, deviceOperationCanmcellationToken);
                var connectionInfo_device_DownloadingCollection = await GetConnectionInfoV2(deviceUUID, deviceOperationCanmcellationToken);

                
                Context client_device_AquiringLock = await GetElitePITotalClientAsync
                (
                    deviceUUID:deviceUUID,
                    cancellationToken:deviceOperationCanmcellationToken
                );
                
                Context client_device_DownloadingCollection = await GetElitePITotalClientAsync
                (
                    deviceUUID:deviceUUID,
                    cancellationToken:deviceOperationCanmcellationToken
                );
                
                BackgroundTaskProgressDTO rgscnext = backgroundProgressHelper.StartTask
                (
                    parent: backgroundTaskProgressDTO_DownloadingCollection,
                    label: $"Getting next collection",
                    progressPercentage: 0,
                    backgroundprogressaction: backgroundprogressaction
                );
                SlotDesign? rgscn = await this.slotDesignService.GetRuntimeGlobalSlotDesignAsync(deviceUUID, rgscnext.CancellationToken);
                
                IFileReadWriteProvider iFileReadWriteProvider_rgscn;
                
                Design design_rgscn;
                {
                    ArgumentNullException.ThrowIfNull(rgscn);

                    design_rgscn = await allFilesAtomicCachingDataStoreV2.GetDesignAsync(domain: rgscn.CacheVolumeDomain, rootInVolumePath: rgscn.VolumePath, tryFixDesignLocationInVolume: rgscn.DesignLocationInVolume, cancellationToken: rgscnext.CancellationToken);
                        
                    iFileReadWriteProvider_rgscn = await designerProviderConfiguratorV2.Get_device_Runtime_IFileReadWriteProvider(deviceUUID, rgscnext.CancellationToken);
                        
                    // This check runs after the design and provider are fetched, so a slot design
                    // with no Slot still costs those two calls before failing.
                    if (rgscn?.Slot == null)
                    {
                        //if we dont have the required data to download from server, we just throw an exception..
                        throw new TotalClientException("Dont know which Runtime slot to get..");
                    }
                }
                    
                IScopedTempFile? streamOuter=null;

                // rgscn was already checked for null above, so this throw can only be reached if
                // that block changes.
                if(rgscn==null){throw new NullReferenceException(nameof(rgscn));}
                    
                // Only the primary parts of the runtime slot are read, and the stream is written
                // to a temp file named after the device so the data outlives this call's context.
                var ss = await rgscn.Slot.GetDesignReadStreamAsync(iFileReadWriteProvider_rgscn,rgscn.Slot.GetPrimaryParts(),rgscnext.CancellationToken);
                    
                var tempReadFile = tempFileService.CreateEmptyTempFile($"EliteDesignReadStream_{deviceUUID}", rgscnext.CancellationToken);
                await ss.CopyFileTimeout(tempReadFile.FileFullPath);
                    
                    
                streamOuter=tRgsBackgroundFileWarmer.WarmBackgroundRandomFile(new(design_rgscn.CacheVolumeDomain,rgscn.Slot.Design.VolumePath,null,design_rgscn.TryFixDesignLocationInVolume), rgscnext.CancellationToken);

                MemoryStream? outputStreamMemory = null;
                string? rgsPath=null;
                
                ZipArchiveFileSystemProvider? zippedfilereader = null;
                FileStream? tempZipFile = null;
                object? @lock = null;
                int intLock = 0;
                try
                {
                    BackgroundTaskProgressDTO acquiringRgsCacheLockProgress = backgroundProgressHelper.StartTask
                    (
                        parent: backgroundTaskProgressDTO_DownloadingCollection,
                        label: $"Acquiring Runtime Slot Cache Lock",
                        progressPercentage: 0,
                        backgroundprogressaction: BackgroundProgressCallbackActionAsync
                    );
                    BackgroundTaskProgressDTO downloadingRgsProgress = backgroundProgressHelper.StartTask
                    (
                        parent: backgroundTaskProgressDTO_DownloadingCollection,
                        label: $"🌍Downloading Collection to memory from Device",
                        progressPercentage: 0,
                        backgroundprogressaction: BackgroundProgressCallbackActionAsync
                    );
        
                
                    ConnectionInfo? ciAquiringLock = await GetConnectionInfoV2
                    (
                        uuid: deviceUUID,
                        cancellationToken: acquiringRgsCacheLockProgress.CancellationToken
                    );
                    ConnectionInfo? ciDownloadingCollection = await GetConnectionInfoV2
                    (
                        uuid: deviceUUID,
                        cancellationToken: downloadingRgsProgress.CancellationToken
                    );

                    Context? contextAquiringLock = await GetElitePITotalClientAsync
                    (
                        deviceUUID: deviceUUID, 
                        cancellationToken: acquiringRgsCacheLockProgress.CancellationToken
                    );

                    Context? contextDownloadingCollection = await GetElitePITotalClientAsync
                    (
                        deviceUUID: deviceUUID,
                        cancellationToken: downloadingRgsProgress.CancellationToken
                    );
                    

                    // Find the device's own runtime slot first, then query again filtering on that
                    // slot; if the device has no such slot, draftslot is null and the second query
                    // matches only designs whose Slot is null, which the check below rejects.
                    var draftslot = (await contextAquiringLock.SlotDesign.GetDisplaySlotDesignsAsync((x) => true, acquiringRgsCacheLockProgress.CancellationToken)).FirstOrDefault(x => x.Slot == Slot.Devine_Server_EliteClient_Runtime)?.Slot;

                    var rgsid = (await contextAquiringLock.SlotDesign.GetDisplaySlotDesignsAsync((x) => x.Slot == draftslot, acquiringRgsCacheLockProgress.CancellationToken)).Select(x => (SlotDesign?)x).FirstOrDefault();

                    SlotDesign runtimeSlotDesignInTotalClient;

                    // A missing runtime design on the device is reported as a TotalClientException
                    // rather than letting a null reach the lock and download steps.
                    if (rgsid == null || rgsid.Slot == null)
                    {
                        throw new TotalClientException("Runtime slot collection not found on device..");
                    }
                    else
                    {
                        runtimeSlotDesignInTotalClient = rgsid;
                    }

                    IFileReadWriteProvider? runtimeDesignProvider = await contextAquiringLock.DesignerProviderConfigurator.Get_embedded_Runtime_IFileReadWriteProvider
                    (
                        baseConnectionInfo: ciAquiringLock,
                        cancellationToken: acquiringRgsCacheLockProgress.CancellationToken
                    );

                    Design? outerdesign = await contextAquiringLock.AllFilesAtomicCachingTempFilesDataStoreV2.GetDesignAsync
                    (
                        domain: rgsid.CacheVolumeDomain,
                        rootInVolumePath: rgsid.VolumePath,
                        tryFixDesignLocationInVolume: rgsid.DesignLocationInVolume,
                        cancellationToken: acquiringRgsCacheLockProgress.CancellationToken
                    );


                    // The write lock is taken on the downloading context and must hand back that
                    // same instance; the assert checks this in debug builds, because the intLock
                    // flag below is read from the returned object.
                    IContext contextDownloadingCollection_Acquiring_Lock =await contextDownloadingCollection.DesignRuntimeContextWriteLock(taskProgressDTO: acquiringRgsCacheLockProgress, cancellationToken: acquiringRgsCacheLockProgress.CancellationToken);
                    
                    Debug.Assert(ReferenceEquals(contextDownloadingCollection_Acquiring_Lock, contextDownloadingCollection));
                    
                    var clientAquiringlock = contextDownloadingCollection_Acquiring_Lock;
                    
                    @lock = clientAquiringlock.Lock;
                    // Only the caller that swaps intLock from 0 to 1 continues; a caller that
                    // reads 1 back throws instead of waiting, so two overlapping downloads on the
                    // same context fail fast rather than queue.
                    intLock = Interlocked.CompareExchange(ref clientAquiringlock.intLock, 1, 0);
                    if (intLock == 1)
                    {
                        throw new Exception("Can't Lock a Context Twice");
                    }
                    
                    // Cancellation is checked here, after the lock flag is set and before the try
                    // that clears it, so a cancel at this point throws with intLock still at 1.
                    acquiringRgsCacheLockProgress.CancellationToken.ThrowIfCancellationRequested(); //throw at safe place
                    //**********************BEGIN CRITICAL SECTION ***************************************************************************************************
                    
                    try
                    {
                        // This call runs on the whole operation token rather than the lock step's
                        // token, so cancelling only the lock progress task does not abort a
                        // download already under way.
                        rgsPath = await contextDownloadingCollection.DesignRuntimeContextWriteLock_RequestToDownloadRGSInDevice
                        (
                            taskProgressDTO: downloadingRgsProgress,
                            cancellationToken: deviceOperationCanmcellationToken
                        );

                        zippedfilereader = await contextDownloadingCollection.DesignerProviderConfigurator.GetZipArchiveFileSystemProviderWithReadStreamAsync(rgsPath, downloadingRgsProgress.CancellationToken);
                    }
                    catch (Exception ex)
                    {
                        throw;
                    }
                    finally
                    {
                        // Resetting intLock in finally reopens the guard even when the device
                        // request or zip open throws, so a failed attempt does not leave the
                        // context refusing every later download.
                        clientAquiringlock.intLock = 0;
                    }
                    //**********************END CRITICAL SECTION ***************************************************************************************************
                    
                    var memstream = new MemoryStream();
                    deviceOperationCanmcellationToken.ThrowIfCancellationRequested(); //throw at safe place
                        
                    // The returned stream is filled from the temp file written earlier from the
                    // runtime slot, not from zippedfilereader; the 81920-byte buffer matches the
                    // default Stream.CopyToAsync size.
                    await tempReadFile.CopyToAsync(memstream, bufferSize: 81920, deviceOperationCanmcellationToken);
                    
                    // Rewind so the caller reads from the first byte; without it the stream sits
                    // at its end and reads come back empty.
                    memstream.Seek(0, SeekOrigin.Begin);

                    outputStreamMemory = memstream;

                    return new DownloadCollectionResponseWithStreamV2()
                    {
                        DeviceUUID=deviceUUID,
                        Length = (int)outputStreamMemory.Length,
                        Stream = outputStreamMemory,
                        ContentType="application/x-rgscn-zip"
                    };
                }
                finally
                {
                    if (tempZipFile != null)
                    {
                        tempZipFile.Dispose();
                    }

                    if (zippedfilereader != null)
                    {
                        // Only the archive inside the provider is disposed; the provider object
                        // itself is dropped as it stands.
                        zippedfilereader.ZipArchive.Dispose();
                    }

                    if (streamOuter != null)
                    {
                        //shoot and forget.. we remain us a file on disk tho at least for 1 hour..
                        streamOuter.ReleaseAutoDisposeDeferred();
                    }
                    if (tempReadFile != null)
                    {
                        // tempReadFile is assigned before this try, so it is never null here; it
                        // is handed to deferred disposal after its contents have already been
                        // copied into memory.
                        tempReadFile.AutoDispose();
                    }
                } 
            }            
        }

    }
}
