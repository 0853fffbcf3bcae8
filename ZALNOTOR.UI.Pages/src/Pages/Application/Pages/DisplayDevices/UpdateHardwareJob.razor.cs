/*
 * Runs a firmware update across the devices named in the page's query string, using either the
 * built-in target version or an uploaded custom patch. The built-in bytes are loaded and validated
 * once at startup, and custom bytes are validated on each upload. Validation yields the executable
 * name that is passed to the update call with the bytes. GetData builds one row per selected
 * device and carries each row's job state forward by UUID. UpdateHardwareSwitch starts each
 * device's update from the shared byte arrays and waits for it. Failures are recorded on the row,
 * and a confirmation dialog can stop navigation away from the page.
 */
using ZALNOTOR.UI.Components.Components.Misc.BatchJob;
using static ZALNOTOR.UI.Pages.Components.UIApp;
using ZenroRo.Core.Tools.BackgroundProgress;
using ZenroRo.Core.Tools.Collections;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using ZenroRo.Elite.TotalClient.Abstractions.PersistenceServicesV2;
using ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2;
using ZenroRo.FluentUI.Common;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.Logging;
using Microsoft.FluentUI.AspNetCore.Components;
using System.Collections;

namespace ZALNOTOR.UI.Pages.Pages.Application.Pages.DisplayDevices;

[Authorize("Maintenance and Troubleshooting")]
public partial class UpdateHardwareJob : IDisposable
{
    /// <summary>
    /// Raw bytes of the built-in and custom images; every device update wraps them in a new
    /// MemoryStream, so no read position or disposal is shared between concurrent updates.
    /// </summary>
    private byte[] builtinBytes   = Array.Empty<byte>();
    private byte[] customBytes    = Array.Empty<byte>();
    /// <summary>
    /// Kept as a string so GetData can compare it directly with each device's reported
    /// ProductVersion.
    /// </summary>
    public string targetVersion;
    private string builtinExeName;
    private string customExeName;
    /// <summary>
    /// A non-null validation error disables running in the matching mode (see CanRunAll); null
    /// means the last validation passed.
    /// </summary>
    private string builtinValidationError;
    private string customValidationError;

    private const string BUILTINMODE = "Built-in Version";
    private const string CUSTOMMODE  = "Custom Patch";

    private CancellationTokenSource _opCts = new();

    /// <summary>
    /// Cancels and releases the token source when the component is disposed.
    /// </summary>
    public void Dispose()
    {
        _opCts.Cancel();
        _opCts.Dispose();
    }

    /// <summary>
    /// Set by the update continuations on any failure, then recomputed by GetData from the rows'
    /// Exception values on each refresh.
    /// </summary>
    private bool bAnyErrors = false;

    [Inject]
    private IDeviceVersionServiceV2 DeviceVersionService { get; set; }

    [Inject] 
    private IDeviceServiceV2 DeviceService { get; set; }

    [Inject]
    private IRemoteServiceV2 remoteService { get; set; }

    [Inject]
    protected IPersistenceService persistenceService { get; set; }

    [Inject]
    protected IEliteNavigationService EliteNavigationService { get; set; }

    [Inject]
    private IDialogService DialogService { get; set; }

    [Inject]
    private ILogger<UpdateHardwareJob> Logger { get; set; }

    [SupplyParameterFromQuery(Name = "device")]
    public string[]? DeviceUUIDs { get; set; }

    private string selectedMode  = BUILTINMODE;
    private string selectedPatch = "None";
    /// <summary>
    /// Read each time a job starts, so the mode selected at that moment decides which image that
    /// device receives.
    /// </summary>
    private bool useCustom => selectedMode == CUSTOMMODE;

    private BatchJobRunner<UpdateHardwareTask> myRunner;
    private FluentInputFile myFileUploader;

    private int? progressPercent;
    private string progressTitle;
    protected List<(string, string)> errorMessages;

    /// <summary>
    /// Loads the built-in image fully into memory before validating it, so the same bytes that pass
    /// validation are the ones later sent to devices.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        targetVersion = DeviceVersionService.GetTargetVersion().ToString();

        // Uses CancellationToken.None, so leaving the page does not interrupt this load.
        Stream eepStream = await DeviceVersionService.GetTargetVersionStreamAsync(CancellationToken.None);
        MemoryStream ms = new MemoryStream();
        await eepStream.CopyToAsync(ms);
        builtinBytes = ms.ToArray();
        ms.Dispose();

        // Validation reads from its own stream over the bytes, which leaves builtinBytes untouched
        // for later updates.
        try
        {
            using MemoryStream validateStream = new MemoryStream(builtinBytes);
            // On success, the returned name is the executable name passed with the built-in image
            // to every device update.
            builtinExeName = await DeviceVersionService.ValidateEEPStreamAsync(validateStream, CancellationToken.None);
            builtinValidationError = null;
        }
        catch (Exception ex)
        {
            // On failure, the name is cleared and the message is stored; the page still loads, but
            // CanRunAll returns false in built-in mode.
            builtinExeName = null;
            builtinValidationError = ex.Message;
            Logger.LogError(ex, "Built-in firmware patch failed validation. The built-in update has been disabled.");
        }

        base.OnInitialized();
    }

    protected override void OnAfterRender(bool firstRender)
    {
        base.OnAfterRender(firstRender);
    }

    /// <summary>
    /// Starts the update for one row with the image chosen by the current mode and returns only
    /// after that row's BatchJobTask ends. Failures thrown by the continuation surface from the
    /// await.
    /// </summary>
    private async Task UpdateHardwareSwitch(UpdateHardwareTask item, Func<BackgroundProgressDTOs, Task>? backgroundprogress, CancellationToken cancellationToken)
    {
        try
        {
            if(useCustom)
            {
                await UpdateHardwareCustomPatch(item, backgroundprogress, cancellationToken);
            }
            else
            {
                await UpdateHardwareBuiltinVersion(item, backgroundprogress, cancellationToken);
            }
            // The update runs in the task each method starts; the runner's item ends with it.
            await item.BatchJobTask!;

            // Re-renders through InvokeAsync so the state change is marshalled to the component's
            // dispatcher, since this method may resume on another thread.
            await InvokeAsync(StateHasChanged);
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Starts the built-in image update for one device and stores the resulting task, continuation
    /// included, on the row rather than awaiting it here.
    /// </summary>
    private async Task UpdateHardwareBuiltinVersion(UpdateHardwareTask item, Func<BackgroundProgressDTOs, Task>? backgroundprogress, CancellationToken cancellationToken)
    {
        // Yields once, so everything after this point runs as a continuation of the caller's
        // await.
        await Task.Delay(1);

        // Each device gets a fresh stream over the shared bytes; the continuation disposes it once
        // the remote call finishes in any state.
        MemoryStream builtinStream = new MemoryStream(builtinBytes);
        item.BatchJobTask = remoteService.UpdateDeviceSoftwareFromStreamAsync(
                                                    item.UUID, builtinStream, backgroundprogress, builtinExeName,
                                                    RemoteServiceDefaults.UpdateDeviceSoftwareFromStreamTimeout, cancellationToken)
                                .ContinueWith((x) => 
                                                {
                                                    builtinStream.Dispose();
                                                    // Faulted case: LastError gets the outer message,
                                                    // then a newline and the inner message when one
                                                    // exists, and the inner exception is rethrown so
                                                    // awaiting callers see the real cause.
                                                    if(x.IsFaulted)
                                                    {
                                                        bAnyErrors      = true;
                                                        item.LastError  = x.Exception?.Message;
                                                        
                                                        if(x.Exception?.InnerException != null)
                                                        {
                                                            item.LastError += "\n" + x.Exception.InnerException.Message;
                                                            throw x.Exception.InnerException;
                                                        }
                                                        else
                                                        {
                                                            throw new Exception(x.Exception?.Message);
                                                        }
                                                    }
                                                    else if(x.IsCanceled)
                                                    {
                                                        bAnyErrors      = true;
                                                        item.LastError  = $"Task was cancelled.";
                                                        throw new TaskCanceledException("Task was cancelled.");
                                                    }
                                                    else if(x.Result?.Exception != null)
                                                    {
                                                        bAnyErrors      = true;
                                                        item.LastError  = x.Result.Exception.Message;

                                                        if(x.Result.Exception.ExceptionObject != null)
                                                        {
                                                            item.LastError += "\n" + x.Result.Exception.ExceptionObject.Message;
                                                            throw x.Result.Exception.ExceptionObject;
                                                        }
                                                        else
                                                        {
                                                            throw new Exception(x.Result.Exception.Message);
                                                        }
                                                    }
                                                });;
    }

    /// <summary>
    /// Same flow as the built-in update, but sends customBytes with the executable name returned
    /// when the upload was validated.
    /// </summary>
    private async Task UpdateHardwareCustomPatch(UpdateHardwareTask item, Func<BackgroundProgressDTOs, Task>? backgroundprogress, CancellationToken cancellationToken)
    {
        await Task.Delay(1);

        // A fresh stream per device lets several devices read the same uploaded bytes
        // independently.
        MemoryStream customStream   = new MemoryStream(customBytes);
        item.BatchJobTask           = remoteService.UpdateDeviceSoftwareFromStreamAsync(
                                                            item.UUID, customStream, backgroundprogress, customExeName,
                                                            RemoteServiceDefaults.UpdateDeviceSoftwareFromStreamTimeout, cancellationToken)
                                        .ContinueWith((x) => 
                                        {
                                            customStream.Dispose();
                                            // Failure handling matches the built-in path: record
                                            // the messages on the row, mark bAnyErrors, then throw
                                            // so the stored task faults.
                                            if(x.IsFaulted)
                                            {
                                                bAnyErrors      = true;
                                                item.LastError  = x.Exception?.Message;

                                                if(x.Exception?.InnerException != null)
                                                {
                                                    item.LastError += "\n" + x.Exception.InnerException.Message;
                                                    throw x.Exception.InnerException;
                                                }
                                                else
                                                {
                                                    throw new Exception(x.Exception?.Message);
                                                }
                                            }
                                            else if(x.IsCanceled)
                                            {
                                                bAnyErrors      = true;
                                                item.LastError  = $"Task was cancelled.";
                                                throw new TaskCanceledException("Task was cancelled.");
                                            }
                                            else if(x.Result?.Exception != null)
                                            {
                                                bAnyErrors      = true;
                                                item.LastError  = x.Result.Exception.Message;

                                                if(x.Result.Exception.ExceptionObject != null)
                                                {
                                                    item.LastError += "\n" + x.Result.Exception.ExceptionObject.Message;
                                                    throw x.Result.Exception.ExceptionObject;
                                                }
                                                else
                                                {
                                                    throw new Exception(x.Result.Exception.Message);
                                                }
                                            }
                                        });;
    }

    /// <summary>
    /// Built-in mode only needs the built-in image to have passed validation. Custom mode also
    /// needs non-empty bytes, so with no upload, or after a rejected upload, it returns false.
    /// </summary>
    private bool CanRunAll()
    {
        if(!useCustom)
            return builtinValidationError == null;

        return customBytes.Any() && customValidationError == null;
    }

    /// <summary>
    /// A batch row carrying device identity plus the last error text shown for that device.
    /// </summary>
    public record UpdateHardwareTask : BatchJobModel
    {
        #region Device Properties
        public string LastError { get; set; }
        public String Name { get; init; } = string.Empty;
        public String Code { get; init; } = string.Empty;
        #endregion
    }

    /// <summary>
    /// Rebuilds the rows from the current device list and keeps each device's earlier job state by
    /// matching UUIDs against the previous rows.
    /// </summary>
    private async Task<ValueList<UpdateHardwareTask>> GetData(ValueList<UpdateHardwareTask> previousDataValue, CancellationToken cancellationToken)
    {
        var deviceDTOV2s    = await DeviceService.GetDevicesAsync(cancellationToken);
        // With no device query parameter, DeviceUUIDs is null, the comparison is never true, and
        // the result is empty; repeated UUIDs in the query do not duplicate devices.
        var devices         = deviceDTOV2s.Where(x => DeviceUUIDs?.Contains(x.DeviceUUID) == true).ToArray();

        // A lookup returns an empty sequence for unknown keys, so a device with no previous row
        // gets default values (null, zero) through FirstOrDefault.
        var dataLookup      = previousDataValue.ToLookup(x => x.UUID);
        // Example: in built-in mode with targetVersion "2.1" and a device reporting "2.1", the row
        // is marked UpdateComplete; in custom mode, or for any other version, it keeps its
        // previous status.
        var data            = devices.Select(d => new UpdateHardwareTask
                                                    {
                                                        BatchJobStatus  = (!useCustom && targetVersion == d.ProductVersion)
                                                                            ? BatchJobStatus.UpdateComplete 
                                                                            : dataLookup[d.DeviceUUID].Select(x => x.BatchJobStatus).FirstOrDefault(),
                                                        Exception       = dataLookup[d.DeviceUUID].Select(x => x.Exception).FirstOrDefault(),
                                                        LastError       = dataLookup[d.DeviceUUID].Select(x => x.LastError).FirstOrDefault(),
                                                        BatchJobTask    = dataLookup[d.DeviceUUID].Select(x => x.BatchJobTask).FirstOrDefault(),

                                                        BackgroundProgressDTOs  = dataLookup[d.DeviceUUID].Select(x => x.BackgroundProgressDTOs).FirstOrDefault(),
															
                                                        RetryCount      = dataLookup[d.DeviceUUID].Select(x => x.RetryCount).FirstOrDefault(),
                                                        StartedAt       = dataLookup[d.DeviceUUID].Select(x => x.StartedAt).FirstOrDefault(),
                                                        CompletedAt     = dataLookup[d.DeviceUUID].Select(x => x.CompletedAt).FirstOrDefault(),

                                                        // Device Properties
                                                        UUID    = d.DeviceUUID,
                                                        Name    = d.DeviceName,
                                                        Code    = d.DeviceCode,
                                                    }).ToArray();

        // The flag reflects only the rows' Exception values, so a refresh with no row exceptions
        // clears errors flagged earlier by the continuations.
        if(data.Where(x => x.Exception != null).Any())
        {
            bAnyErrors = true;
        }
        else
        {
            bAnyErrors = false;
        }

        return data;
    }

    /// <summary>
    /// Records upload progress and the file name, buffers the upload into memory, and validates it
    /// before accepting the bytes.
    /// </summary>
    protected async Task OnFileUploadedAsync(FluentInputFileEventArgs file)
    {
        progressPercent = file.ProgressPercent;
        progressTitle   = file.ProgressTitle;
        // The displayed name is set before validation, so it stays even if the file is then
        // rejected.
        selectedPatch   = file.Name;

        MemoryStream ms = new MemoryStream();
        // The whole upload is copied and the source stream released before validation, so
        // customBytes holds the complete file.
        await file.Stream.CopyToAsync(ms);
        await file.Stream.DisposeAsync();
        customBytes = ms.ToArray();
        ms.Dispose();

        try
        {
            using MemoryStream validateStream = new MemoryStream(customBytes);
            // On success this name accompanies customBytes in every custom update; the validation
            // stream is separate, so customBytes stays intact.
            customExeName = await DeviceVersionService.ValidateEEPStreamAsync(validateStream, CancellationToken.None);
            customValidationError = null;
        }
        catch (Exception ex)
        {
            // Clearing the bytes on failure makes CanRunAll false in custom mode until a valid
            // file is uploaded.
            customBytes = Array.Empty<byte>();
            customExeName = null;
            customValidationError = ex.Message;
            Logger.LogError(ex, "Custom firmware patch '{FileName}' failed validation and was rejected.", file.Name);
        }
    }

    /// <summary>
    /// Collects per-file upload errors once the uploader finishes and copies its final progress
    /// values to the page.
    /// </summary>
    protected void OnCompleted(IEnumerable<FluentInputFileEventArgs> files)
    {
        errorMessages = new List<(string, string)>();

        foreach (var file in files)
        {
            if (!string.IsNullOrEmpty(file.ErrorMessage))
            {
                errorMessages.Add((file.Name, file.ErrorMessage));
            }
        }

        // If any file reported an error, the custom image is dropped; the validation error is also
        // cleared, and the empty bytes alone then keep CanRunAll false.
        if (errorMessages.Count() > 0)
        {
            customBytes           = Array.Empty<byte>();
            customValidationError = null;
        }

        progressPercent = myFileUploader.ProgressPercent;
        progressTitle   = myFileUploader.ProgressTitle;
    }

    /// <summary>
    /// Asks for confirmation before an internal navigation; choosing Cancel keeps the user on the
    /// page, and OK lets the navigation proceed.
    /// </summary>
    private async Task OnBeforeInternalNavigation(LocationChangingContext locationChangingContext)
    {
        var data    = new ZenroRo.FluentUI.Common.ConfirmModel("Are you sure you want to navigate away? \nJobs running in the background cannot be recovered");
        // A modal dialog that traps focus, so the user must answer before doing anything else on
        // the page.
        DialogParameters? dialogParameters = new()
                                                    {
                                                        Title           = $"Confirmation",
                                                        PrimaryAction   = "OK",
                                                        SecondaryAction = "Cancel",
                                                        TrapFocus       = true,
                                                        Modal           = true,
                                                        PreventScroll   = true,
                                                    };

        var dialog          = await DialogService.ShowDialogAsync<ZenroRo.FluentUI.Common.ConfirmDialog>(data, dialogParameters);
        var result          = await dialog.Result;
        // Only an explicit cancel blocks navigation; any other result lets it continue.
        if(result.Cancelled == true)
        {
            locationChangingContext.PreventNavigation();
        }
    }
}
