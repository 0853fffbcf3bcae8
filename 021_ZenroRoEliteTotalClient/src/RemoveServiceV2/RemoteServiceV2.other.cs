// Another version's members of RemoteServiceV2, kept out of the build: they call device commands and
// response members that this version does not have. The built copies are in RemoteServiceV2.5.cs and .7.cs.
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
