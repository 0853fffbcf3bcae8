// Another version's members of RemoteServiceV2, kept out of the build: they call device commands and
// response members that this version does not have. The built copies are in RemoteServiceV2.DesignDownloadAndTimeZone.cs and
// RemoteServiceV2.TimeAndUpload.cs.
        /// <summary>
        /// The order is: auto-adjust time, refresh the stored device details, then ping again to
        /// read the zone as it stands after the adjustment.
        /// </summary>
        public async Task<GetTimeZoneResponseDTO> GetTimeZoneAsync(string deviceUUID, Func<BackgroundProgressDTOs, Task> backgroundprogress, TimeSpan timeout, CancellationToken cancellationToken_outer)
        {
            CancellationToken cancellationToken;
            var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken_outer);
            try
            {
                linkedCts.CancelAfter(timeout);
                cancellationToken = linkedCts.Token;

                await BlockUnsupportedAsync(deviceUUID, cancellationToken, nameof(GetTimeZoneAsync));

                var temp = await NetworkOperationWrapperNoLoggingThrowsAsync(deviceUUID, async (uuid) =>
                {
                    using IContext context = await GetElitePITotalClientAsync(uuid, cancellationToken);
                    await context.CommandSet1.AutoAdjustTimeAsync(backgroundprogress, cancellationToken);

                    // The refresh is given the full timeout, but it shares the linked token, so it
                    // cannot outlast the overall limit.
                    await RefreshDeviceDetailsAsync(deviceUUID, timeout, cancellationToken);

                    PingResponse pingResult = await context.CommandSet1.PingAsync(cancellationToken);
                    // A zone error is carried in the response rather than thrown.
                    var Error = pingResult.TimeZone.HasErrors ? new ErrorDTO(pingResult.TimeZone.Error) : null;
                    return new GetTimeZoneResponseDTO(pingResult.TimeZone, false, pingResult.TimeZone.Success, Error);
                }, cancellationToken);
                // If the wrapper yields no value, TimeZone is null and the error comes from the
                // wrapper.
                return new GetTimeZoneResponseDTO(temp.Value?.TimeZone, false, temp.Success, temp.Error);
            }
            finally
            {
                linkedCts.Dispose();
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

                
                using Context client_device_AquiringLock = await GetElitePITotalClientAsync
                (
                    deviceUUID:deviceUUID,
                    cancellationToken:deviceOperationCanmcellationToken
                );
                
                using Context client_device_DownloadingCollection = await GetElitePITotalClientAsync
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

                    using Context? contextAquiringLock = await GetElitePITotalClientAsync
                    (
                        deviceUUID: deviceUUID, 
                        cancellationToken: acquiringRgsCacheLockProgress.CancellationToken
                    );

                    using Context? contextDownloadingCollection = await GetElitePITotalClientAsync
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
                    
                    //**********************BEGIN CRITICAL SECTION ***************************************************************************************************
                    
                    try
                    {
                        // Cancellation is checked inside the try, so a cancel just after the lock
                        // flag is set still reaches the finally that clears it.
                        acquiringRgsCacheLockProgress.CancellationToken.ThrowIfCancellationRequested(); //throw at safe place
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
    /// <summary>
    /// Gets the design screenshot asynchronous.
    /// </summary>
    /// <param name="deviceUUID">The device UUID.</param>
    /// <param name="designCollectionUUID">The design collection uuid.</param>
    /// <param name="backgroundprogress">The backgroundprogress.</param>
    /// <param name="timeout">The timeout.</param>
    /// <param name="cancellationToken_outer">The cancellation token.</param>
    /// <returns>A Task.</returns>
    public async Task GetDesignScreenshotAsync(string deviceUUID, string designCollectionUUID,
        Func<BackgroundProgressDTOs, Task>? backgroundprogress, TimeSpan timeout,
        CancellationToken cancellationToken_outer)
    {
        using var linked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken_outer);
        linked.CancelAfter(timeout);
        var cancellationToken = linked.Token;
        await this.BlockUnsupportedAsync(deviceUUID, cancellationToken, nameof(GetDesignScreenshotAsync));
        var helper = new BackgroundProgressHelper(backgroundprogress);
        var timer=Stopwatch.StartNew();

        try
        {

            var message1 = new BackgroundTaskProgressDTO {  Message = "Downloading..." };
            helper.UpsertTask(message1);

            DesignCollectionDTOV2 collection = await GetDesignCollectionV2Async(deviceUUID, designCollectionUUID, cancellationToken);
           // Every slot starts at once on the thread pool, so a collection with N slots issues N
           // concurrent package downloads with no limit. An empty slot list completes immediately
           // and only the final "Downloaded" update is sent.
           var tasks= collection.Slots
                .Select(x =>Task.Run(async () =>
                {
                    await this.GetDesignPackageAsync(deviceUUID, x.DesignUUID, cancellationToken);
                    return x.DesignUUID;
                }))
                .Select(async x =>
                {
                  var  t = await x;
                    // This continuation runs once per finished download, possibly concurrently,
                    // and each run replaces the shared message1 record; the last writer wins, so
                    // the reported text is the most recently finished design rather than an
                    // ordered list.
                    message1 = message1 with { Message = $"Downloaded {t}; time elapsed {timer.Elapsed:c}" };
                    helper.UpsertTask(message1);
                    return t;
                })
                .ToList();
            // If any download fails, WhenAll rethrows the first failure into the catch below; the
            // other downloads are not cancelled unless the timeout or outer token fires.
            _ = await Task.WhenAll(tasks);
            await Task.Delay(1);
            message1 = message1 with { IsCompleted = true, Progress = 100, Message = "Downloaded" };
            helper.UpsertTask(message1);


            return;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to download the design screen shots for device {X}", deepLinking.GenerateDeviceLink(deviceUUID));
            await this.deviceServiceV2.PushDeviceLogAsync(ex, "Failed to download the design screen shots for ", LogLevel.Error, deviceUUID, string.Empty, null, cancellationToken: cancellationToken);
            throw;
        }
    }


    /// <summary>
    /// Gets the design screenshot asynchronous.
    /// </summary>
    /// <param name="deviceUUID">The device UUID.</param>
    /// <param name="designCollectionUUID">The design collection uuid.</param>
    /// <param name="backgroundprogress">The backgroundprogress.</param>
    /// <param name="timeout">The timeout.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>A Task.</returns>
    public async Task GetDesignScreenshotAsync2(string deviceUUID, 
        string designCollectionUUID,
        Func<BackgroundProgressDTOs, Task>? backgroundprogress, 
        TimeSpan timeout,
        CancellationToken cancellationToken)
    {
        // Unlike the variant above, this one does not apply the timeout parameter; only the
        // caller's token bounds the work.
        await this.BlockUnsupportedAsync(deviceUUID, cancellationToken, nameof(GetDesignScreenshotAsync));
        var helper = new BackgroundProgressHelper(backgroundprogress);
        var timer = Stopwatch.StartNew();

        try
        {

            var message1 = new BackgroundTaskProgressDTO { Message = "Downloading..." };
            helper.UpsertTask(message1);

            DesignCollectionDTOV2 collection = await GetDesignCollectionV2Async(deviceUUID, designCollectionUUID, cancellationToken);
            // The async lambdas run synchronously up to their first await on the calling thread,
            // instead of being pushed to the thread pool with Task.Run; all downloads still
            // overlap.
            var tasks = collection.Slots
                 .Select(async x =>
                 {
                    await this.GetDesignPackageAsync(deviceUUID, x.DesignUUID, cancellationToken);
                     
                   
                    return x.DesignUUID;
                 })
                 .Select(async x =>
                 {
                     var t = await x;
                     message1 = message1 with { Message = $"Downloaded {t}; time elapsed {timer.Elapsed:c}" };
                     helper.UpsertTask(message1);
                     return t;
                 })
                 .ToList();
            _ = await Task.WhenAll(tasks);
            await Task.Delay(1);
            message1 = message1 with { IsCompleted = true, Progress = 100, Message = "Downloaded" };
            helper.UpsertTask(message1);


            return;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to download the design screen shots for device {X}", deepLinking.GenerateDeviceLink(deviceUUID));
            await this.deviceServiceV2.PushDeviceLogAsync(ex, "Failed to download the design screen shots for ", LogLevel.Error, deviceUUID, string.Empty, null, cancellationToken: cancellationToken);
            throw;
        }
    }
        public async Task UploadCollection(string deviceUUID, Stream collectionstream, TimeSpan timeout, CancellationToken cancellationToken_outer)
        {
            CancellationToken cancellationToken;
            var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken_outer);
            try
            {
                linkedCts.CancelAfter(timeout);
                cancellationToken = linkedCts.Token;

                await BlockUnsupportedAsync(deviceUUID, cancellationToken, nameof(UploadCollection));

                // The Uploading status is pushed before connecting. This method never resets it.
                await deviceAdvancedServiceV2.PushDeviceStatusAsync(deviceUUID, DeviceStatusV2.Uploading, cancellationToken);
                var deviceInfo = await GetConnectionInfoV2(deviceUUID, cancellationToken);
                using (var sshclient = await SSHClientContextFactory.CreateAsync(deviceInfo.Address, deviceInfo.Port, cancellationToken))
                {
                    var cmds = await sshclient.GetElitePiCommandsAsync();
                    // The stream is read from its current position. This method neither rewinds
                    // nor disposes it.
                    await cmds.UploadCollectionAsync(collectionstream, cancellationToken);
                }
            }
            finally
            {
                linkedCts.Dispose();
            }
        }

        public async Task<DownloadCollectionResponseWithStreamV2> DownloadCollectionAsync(string deviceUUID, Func<BackgroundProgressDTOs, Task> backgroundprogressaction, TimeSpan timeout, CancellationToken cancellationToken_outer)
        {
            CancellationToken cancellationToken;
            var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken_outer);
            IElitePiCommands? cmds = null;
            try
            {
                linkedCts.CancelAfter(timeout);
                cancellationToken = linkedCts.Token;

                await BlockUnsupportedAsync(deviceUUID, cancellationToken, nameof(DownloadCollectionAsync));

                var deviceInfo = await GetConnectionInfoV2(deviceUUID, cancellationToken);

                using (var sshclient = await SSHClientContextFactory.CreateAsync(deviceInfo.Address, deviceInfo.Port, cancellationToken))
                {
                    cmds = await sshclient.GetElitePiCommandsAsync();
                    // The SSH context is disposed as this return runs, and the linked source is
                    // disposed right after that.
                    return new DownloadCollectionResponseWithStreamV2(deviceUUID, await cmds.DownloadCollectionAsync(backgroundprogressaction, cancellationToken));
                }
            }
            finally
            {
                linkedCts.Dispose();
        }

            }
