using ZALNOTOR.UI.Components.Components.Common;
using ZenroRo.Core.Tools.BackgroundProgress;
using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2;
using ZenroRo.FluentUI.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Logging;
using Microsoft.FluentUI.AspNetCore.Components;
using Icons = Microsoft.FluentUI.AspNetCore.Components.Icons;

namespace ZALNOTOR.UI.Components.Components.Devices;

/// <summary>
/// Detail page for a device.
/// </summary>
public partial class DisplayDeviceDetail : DataFetcherComponent<DeviceDTOV2>
{
    /// <summary>
    /// Asks for confirmation and sets the screen orientation of the device.
    /// </summary>
    private async Task ConfirmRotateChanged(MenuChangeEventArgs args)
    {
        try
        {
            var dialogParameters = new DialogParameters()
            {
                Title = "Confirmation",
                PrimaryAction = "Yes",
                SecondaryAction = "Cancel",
                TrapFocus = true,
                Modal = true,
                PreventScroll = true
            };

            // The dialog is modal with focus trapped, so the page cannot start a second action
            // while it is open.
            var result = await DialogService.ShowDialogAsync<ConfirmDialog>(new ConfirmModel($"Are you sure you want to set the screens orientation to {args.Id}?"), dialogParameters);
            var dialogResult = await result.Result;

            // This is true when the user chooses Cancel or dismisses the dialog, and the device is
            // left untouched.
            if (dialogResult.Cancelled)
            {
                return;
            }

            // Enum.Parse throws when args.Id is not a member name of Orientations. The outer catch
            // then logs it, and the device is never contacted.
            RemoteRotateTask = RemoteService.SetDeviceRotation(DeviceUUID, Enum.Parse<Orientations>(args.Id), (x) =>
            {
                BackgroundProgressDTOs = x;

                // The progress callback is not guaranteed to run on the renderer's synchronization
                // context, so the re-render is marshalled through InvokeAsync rather than calling
                // StateHasChanged directly.
                _ = InvokeAsync(StateHasChanged);

                return Task.CompletedTask;
            }, RemoteServiceDefaults.SetDeviceRotationTimeout, LifetimeCancellationToken);

            // LastRemoteTask always holds the most recently started remote operation; every action
            // here overwrites it.
            LastRemoteTask = RemoteRotateTask;

            try
            {
                await RemoteRotateTask;
            }
            finally
            {
                // Runs on success, failure and cancellation alike, so the progress display is
                // redrawn with the final state before any exception reaches the outer catch.
                _ = InvokeAsync(StateHasChanged);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error rotating screen");
        }
    }

    /// <summary>
    /// Imports the device's design and registers the device.
    /// </summary>
    /// <returns></returns>
    private async Task ImportDevice()
    {
        var dialogParameters = new DialogParameters()
        {
            Title = "Confirmation",
            PrimaryAction = "OK",
            SecondaryAction = "Cancel",
            TrapFocus = true,
            Modal = true,
            PreventScroll = true
        };

        var result = await DialogService.ShowDialogAsync<ConfirmDialog>(new ConfirmModel($"Are you sure you want to import this device's design and register it to the ECM?"), dialogParameters);
        var dialogResult = await result.Result;

        if (dialogResult.Cancelled)
        {
            return;
        }

        RemoteImportTask = RemoteService.ImportCollectionIfNeededAsync(DeviceUUID, (x) =>
        {
            BackgroundProgressDTOs = x;

            _ = InvokeAsync(StateHasChanged);

            return Task.CompletedTask;
        }, RemoteServiceDefaults.ImportCollectionIfNeededTimeout, LifetimeCancellationToken);

        LastRemoteTask = RemoteImportTask;

        try
        {
            await RemoteImportTask;
        }
        finally
        {
            _ = InvokeAsync(StateHasChanged);
        }
    }

#if OTHER_VERSION // another version, kept out of the build (see README)
    private async Task ManualRefreshDataAsync()
    {
        var current = GetDataSnapshot();

        // This throws if no data has been fetched yet, before any dialog opens.
        ArgumentNullException.ThrowIfNull(current, nameof(_data));

        var editResult = await DeviceDialogFactory.OpenEditDialogAsync(current.DeviceUUID, LifetimeCancellationToken);

        // Both a cancelled dialog and a result without data end the refresh without any change.
        if (editResult is not { Data: not null } || editResult.Cancelled)
        {
            return;
        }

        _ = editResult.Data;

        _ = InvokeAsync(base.ManualRefreshDataAsync);
    }
#endif

    /// <summary>
    /// Triggers the refresh of the time zone.
    /// </summary>
    /// <returns></returns>
    private async Task RefreshTimeZone()
    {
        // Nothing awaits this; the continuation below clears LastRemoteTask and redraws when the
        // update finishes in any state.
        LastRemoteTask = this.RemoteService.UpdateLocalTimeIfNeededAsync(DeviceUUID, RemoteServiceDefaults.UpdateLocalTimeIfNeededTimeout, LifetimeCancellationToken);

        _ = LastRemoteTask.ContinueWith((t, state) =>
        {
            // This clears LastRemoteTask even if another action has replaced it in the meantime.
            LastRemoteTask = null;

            _ = InvokeAsync(StateHasChanged);
        }, TaskContinuationOptions.None, LifetimeCancellationToken);
    }

#if OTHER_VERSION // another version, kept out of the build (see README)
    /// <summary>
    /// Downloads the selected device as an CED file
    /// </summary>
    /// <returns></returns>
    async Task DownloadDevice()
    {
        var dialogParameters = new DialogParameters()
        {
            Title = "Confirmation",
            PrimaryAction = "OK",
            SecondaryAction = "Cancel",
            TrapFocus = true,
            Modal = true,
            PreventScroll = true
        };

        var dialog = await DialogService.ShowDialogAsync<ConfirmDialog>(new ConfirmModel("Are you sure you want to download this device's collection to your PC?"), dialogParameters);
        var dialogResult = await dialog.Result;

        if (dialogResult.Cancelled)
        {
            return;
        }

        RemoteDownloadTask = RemoteService.DownloadCollectionAsync(DeviceUUID, async (progress) =>
        {
            BackgroundProgressDTOs = progress;

            _ = InvokeAsync(StateHasChanged);

            await Task.CompletedTask;
        }, RemoteServiceDefaults.DownloadCollectionTimeout, LifetimeCancellationToken);

        // Continuations registered with LifetimeCancellationToken are skipped once the component's
        // lifetime is cancelled, so neither the progress reset nor the file build runs after that.
        _ = RemoteDownloadTask.ContinueWith((t, state) =>
        {
            BackgroundProgressDTOs = null;
        }, TaskContinuationOptions.None, LifetimeCancellationToken);

        // The lambda is async, so ContinueWith yields a Task<Task> whose outer task completes at
        // the first await. The download and file building are tracked by neither LastRemoteTask
        // nor this discard.
        _ = RemoteDownloadTask.ContinueWith(async (t, state) =>
        {
            // Awaiting t rethrows if the download faulted or was cancelled, so no file is built in
            // that case.
            var result = await t;

            if (result.Stream != null)
            {
                // The stream is rewound because the download may leave its position at the end.
                result.Stream.Seek(0, System.IO.SeekOrigin.Begin);

                // A random directory per download keeps concurrent downloads of the same device
                // from sharing the combined file path.
                var randomDir  = Path.GetRandomFileName();
                var filePath = Path.Combine(Path.GetTempPath(), randomDir);

                var dir = Directory.CreateDirectory(filePath);

                var deviceDir = Path.Combine(dir.FullName, DeviceUUID);

                if (!Directory.Exists(deviceDir))
                {
                    Directory.CreateDirectory(deviceDir);
                }

                // The archive members come from WebTool.ElitePIDesignDir by name, not from
                // result.Stream; the FileInfo objects do not require the files to exist.
                var files = result.FileNames.Select(x =>
                {
                    var fi = new FileInfo(Path.Combine(WebTool.ElitePIDesignDir, x));

                    return fi;
                }).ToArray();

                var combinedFileName = Path.Combine(dir.FullName, $"{DeviceUUID}.ced");

                // The directory is freshly random, so this only matters if a file of that name
                // already exists there.
                if (File.Exists(combinedFileName))
                {
                    File.Delete(combinedFileName);
                }

                FileService fs = new FileService(_nav);

                // The design directory's own collection file is skipped, and the downloaded
                // result.Collection is written as collection.json in its place.
                await fs.CreateCollectionFileAsync(combinedFileName, files, filesToSkip: [WebTool.CollectionFile], filesWithContent: [("collection.json", result.Collection)]);

                await FileTool.StreamFileDownload(JS, _nav, combinedFileName);

                // The whole temporary directory, including the .ced file, is removed only after
                // the download has been streamed to the browser.
                Directory.Delete(dir.FullName, true);
            }
        }, TaskContinuationOptions.None, LifetimeCancellationToken);

        LastRemoteTask = RemoteDownloadTask;
    }
#endif

    /// <summary>
    /// Updates the timezone of the device
    /// </summary>
    /// <param name="args"></param>
    /// <returns></returns>
    async Task UpdateTimeZone(string args)
    {
        // The indexer throws KeyNotFoundException for an unknown key, before any remote call is
        // made.
        var tz = _timeZones[args];

        RemoteTimeZoneTask = RemoteService.SetTimeZoneAsync(DeviceUUID, tz.Id, RemoteServiceDefaults.SetTimeZoneTimeout, LifetimeCancellationToken);
        LastRemoteTask = RemoteTimeZoneTask;
        try
        {
            await RemoteTimeZoneTask;
        }
        finally
        {
            _ = InvokeAsync(StateHasChanged);
        }
    }
}

#region templates    
partial class DisplayDeviceDetail
{
    /// <summary>
    /// Renders the heading and the notes of the device.
    /// </summary>
    private RenderFragment DeviceNotesTemplate(DeviceDTOV2? data) => builder =>
    {
        // Sequence numbers must be constant per call site for render-tree diffing. They continue
        // upward through the nested fragments so no two frames in this template share one.
        builder.OpenComponent<FluentLabel>(0);
        builder.AddComponentParameter(1, "Style", "margin-right: 5px");
        builder.AddComponentParameter(2, "Typo", Typography.H4);
        builder.AddAttribute(3, "ChildContent", DeviceNotesLabelContent);
        builder.CloseComponent();

        builder.OpenComponent<FluentCard>(4);
        builder.AddComponentParameter(5, "Style", "background-color: var(--neutral-layer-1)");
        builder.AddComponentParameter(6, "MinimalStyle", true);
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(cardBuilder =>
        {
            cardBuilder.OpenComponent<FluentLabel>(8);
            // white-space: pre keeps the notes' line breaks and spacing, and overflow: auto
            // scrolls long lines instead of wrapping them.
            cardBuilder.AddComponentParameter(9, "Style", " white-space: pre; overflow: auto;");
            cardBuilder.AddAttribute(10, "ChildContent", (RenderFragment)(textBuilder =>
            {
                // Null data or null notes render an empty card rather than failing.
                textBuilder.AddContent(11, data?.DeviceNotes ?? string.Empty);
            }));
            cardBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    };

    /// <summary>
    /// Renders the tabs with the device logs and the debug information.
    /// </summary>
    private RenderFragment DeviceTabsTemplate(DeviceDTOV2? data) => builder =>
    {
        // Sequence numbers restart at 0 here because each RenderFragment builds its own frame
        // sequence.
        builder.OpenComponent<FluentTab>(0);
        builder.AddComponentParameter(1, "Label", "Device Logs");
        builder.AddComponentParameter(2, "LabelStyle", "border-left: 2px solid var(--accent-fill-rest); border-top: 2px solid var(--accent-fill-rest)");
        builder.AddComponentParameter(3, "Icon", new Icons.Regular.Size20.History());
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(logBuilder =>
        {
            logBuilder.OpenComponent<DisplayDeviceLogList>(5);
            logBuilder.AddComponentParameter(6, "DeviceUUID", DeviceUUID);
            logBuilder.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<FluentTab>(7);
        builder.AddComponentParameter(8, "Label", "Debug Info");
        builder.AddComponentParameter(9, "LabelStyle", "border-left: 2px solid var(--accent-fill-rest); border-top: 2px solid var(--accent-fill-rest)");
        builder.AddComponentParameter(10, "Icon", new Icons.Regular.Size20.Bug());
        builder.AddAttribute(11, "ChildContent", (RenderFragment)(debugBuilder =>
        {
            debugBuilder.OpenComponent<FluentAccordion>(12);
            debugBuilder.AddAttribute(13, "ChildContent", (RenderFragment)(accordionBuilder =>
            {
                accordionBuilder.OpenComponent<FluentAccordionItem>(14);
                accordionBuilder.AddComponentParameter(15, "Heading", "Detailed Information for Support Personal");
                accordionBuilder.AddAttribute(16, "ChildContent", (RenderFragment)(itemBuilder =>
                {
                    // data may be null when passed to RenderDTO; how that case renders depends on
                    // RenderDTO.
                    itemBuilder.AddContent(17, DTOBlazorExtensions.RenderDTO(data));
                }));
                accordionBuilder.CloseComponent();
            }));
            debugBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    };
}

#endregion
