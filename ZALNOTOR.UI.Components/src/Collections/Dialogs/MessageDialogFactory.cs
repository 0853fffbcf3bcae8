/*
 * Opens Fluent UI dialogs for creating, editing, replacing, renaming and stream-editing messages
 * and schedules. Each method builds its DialogParameters, seeds a content object handed to a
 * dialog component, waits for the dialog's Result and wraps it in a CEDialogResult. Only the
 * stream edit writes anything back, through the editor service, and only after a confirmed result.
 */
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.Json;
using ZALNOTOR.UI.Components.Components.Common;
using ZenroRo.Core.Tools.Collections;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using ZenroRo.Elite.TotalClient.Abstractions.ENETv2;
using ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.UI.Components.Components.Collections.Dialogs;

/// <summary>
/// Dependencies arrive through the primary constructor and are copied into properties.
/// EditorService is public, while the other two stay private.
/// </summary>
public class MessageDialogFactory(
    IENETServiceV2 ENETRangeServiceV2,
    IDialogService dialogService,
    IDesignCollectionEditorServiceV2 editorService)
    : IMessageDialogFactory, ICreateEditDialogFactory<MessageDialogWrapper, string>
{
    private IENETServiceV2 ENETRangeServiceV2 { get; set; } = ENETRangeServiceV2;
    private IDialogService DialogService { get; set; } = dialogService;
    public IDesignCollectionEditorServiceV2 EditorService { get; } = editorService;

    /// <summary>
    /// Uses the same dialog component as OpenAddScheduledDialogAsync, but the wrapper is left
    /// empty, so no control key or rect reaches the dialog.
    /// </summary>
    public async Task<CEDialogResult<MessageDialogWrapper>> OpenAddDialogAsync(
        CancellationToken cancellationToken)
    {
        var options = new DialogParameters
        {
            Title = "Create Message",
            PreventScroll = true,
            PrimaryAction = "Ok",
            Width = "300px",
            Modal = true
        };

        var wrapper = new MessageDialogWrapper();

        // The wrapper becomes the dialog's content. This await only opens the dialog; the user's
        // answer arrives through Result.
        var dialogReference = await DialogService.ShowDialogAsync<MessageDialogWrapper>(
            typeof(ScheduledMessageCreateDialog), wrapper, options);

        // Completes when the user closes the dialog, whether by confirming or cancelling.
        var result = await dialogReference.Result;

        return CEDialogResult<MessageDialogWrapper>.Create(result);
    }

    public async Task<CEDialogResult<MessageDialogWrapper>> OpenAddScheduledDialogAsync(
        DesignControlCompositeKeyDTOV2 controlKey,
        RectDTO rect,
        CancellationToken cancellationToken)
    {
        var options = new DialogParameters
        {
            Title = "Create Message",
            PreventScroll = true,
            PrimaryAction = "Ok",
            Width = "300px",
            Modal = true
        };

        var wrapper = new MessageDialogWrapper()
        {
            DesignControlCompositeKey = controlKey,
            ControlRect = rect
        };

        var dialogReference = await DialogService.ShowDialogAsync<MessageDialogWrapper>(
            typeof(ScheduledMessageCreateDialog), wrapper, options);

        var result = await dialogReference.Result;

        return CEDialogResult<MessageDialogWrapper>.Create(result);
    }

    /// <summary>
    /// Differs from OpenAddScheduledDialogAsync only in the component shown,
    /// FloorMessageCreateDialog, so floor and scheduled messages share the same wrapper shape.
    /// </summary>
    public async Task<CEDialogResult<MessageDialogWrapper>> OpenAddFloorDialogAsync(
        DesignControlCompositeKeyDTOV2 controlKey,
        RectDTO rect,
        CancellationToken cancellationToken)
    {
        var options = new DialogParameters
        {
            Title = "Create Message",
            PreventScroll = true,
            PrimaryAction = "Ok",
            Width = "300px",
            Modal = true
        };

        var wrapper = new MessageDialogWrapper()
        {
            DesignControlCompositeKey = controlKey,
            ControlRect = rect,
        };

        var dialogReference = await DialogService.ShowDialogAsync<MessageDialogWrapper>(
            typeof(FloorMessageCreateDialog), wrapper, options);

        var result = await dialogReference.Result;

        return CEDialogResult<MessageDialogWrapper>.Create(result);
    }

    /// <summary>
    /// The JSON is parsed with System.Text.Json. A null string throws ArgumentNullException,
    /// malformed text throws JsonException, and the literal "null" yields a null dialog content.
    /// The result is still typed as MessageDialogWrapper.
    /// </summary>
    public async Task<CEDialogResult<MessageDialogWrapper>> OpenEditDialogAsync(
        string serializedJSONSchedule,
        CancellationToken cancellationToken)
    {
        var scheduleAggregateDTO = JsonSerializer.Deserialize<ScheduleAggregateDTO>(serializedJSONSchedule);

        // No Width is given here, so the dialog uses the service's default width rather than the
        // 300px of the create dialogs.
        var options = new DialogParameters
        {
            Title = "Edit Schedule",
            PreventScroll = true,
            PrimaryAction = "Ok",
            Modal = true
        };

        var dialogReference = await DialogService.ShowDialogAsync<ScheduleAggregateDTO>(
            typeof(ScheduleEditDialog), scheduleAggregateDTO, options);

        var result = await dialogReference.Result;

        return CEDialogResult<MessageDialogWrapper>.Create(result);
    }

    /// <summary>
    /// media is dereferenced for MediaClientRect, so a null media throws before any dialog opens.
    /// </summary>
    public async Task<CEDialogResult<MessageDialogWrapper>> OpenReplaceDialog(MediaDTOV2 media,
        ScheduledMessageDTOV2 key,
        CancellationToken cancellationToken)
    {
        var options = new DialogParameters
        {
            Title = "Replace Media",
            PreventScroll = true,
            PrimaryAction = "Ok",
            Modal = true
        };

        var wrapper = new MessageDialogWrapper
        {
            Media = media,
            Key = key,
            ControlRect = media.MediaClientRect
        };

        var dialogReference = await DialogService.ShowDialogAsync<MessageDialogWrapper>(
            typeof(MessageReplaceDialog), wrapper, options);

        var result = await dialogReference.Result;

        return CEDialogResult<MessageDialogWrapper>.Create(result);
    }

    public async Task<CEDialogResult<MessageSimpleUpdateWrapper>> OpenRenameDialog(
        IDesignControlMessageCompositeKey key,
        string elitePath,
        CancellationToken cancellationToken)
    {
        var options = new DialogParameters
        {
            Title = "Rename Media",
            PreventScroll = true,
            PrimaryAction = "Ok",
            Modal = true
        };

        // elitePath seeds the rename dialog with the current path.
        var wrapper = new MessageSimpleUpdateWrapper { Key = key, ElitePath = elitePath };

        var dialogReference = await DialogService.ShowDialogAsync<MessageSimpleUpdateWrapper>(
            typeof(MessageRenameDialog), wrapper, options);

        var result = await dialogReference.Result;

        return CEDialogResult<MessageSimpleUpdateWrapper>.Create(result);
    }

    public async Task<CEDialogResult<MessageSimpleUpdateWrapper>> OpenStreamEditDialog(
        IDesignControlMessageCompositeKey key,
        MediaDTOV2 streamingMedia,
        CancellationToken cancellationToken)
    {
        var options = new DialogParameters
        {
            Title = "Edit Stream",
            PreventScroll = true,
            PrimaryAction = "Ok",
            Modal = true
        };

        // The dialog starts from the first media parameter. When the list is null or empty it
        // starts from an empty string instead.
        var wrapper = new MessageSimpleUpdateWrapper
        {
            Key = key, ElitePath = streamingMedia.MediaParameters?.FirstOrDefault() ?? string.Empty
        };

        var dialogReference = await DialogService.ShowDialogAsync<MessageSimpleUpdateWrapper>(
            typeof(EditStreamingDialog), wrapper, options);

        var result = await dialogReference.Result;

        var cedr = CEDialogResult<MessageSimpleUpdateWrapper>.Create(result);

        // Nothing is written when the dialog was cancelled or returned no data; the result is
        // still returned to the caller.
        if (cedr.Data != null && !result.Cancelled)
        {
            // When the media has no parameter list, a new one is made holding just the edited
            // address. An empty list gets the address added. An existing list keeps its
            // other entries and only its first is replaced.
            var mediaParameters = streamingMedia.MediaParameters ?? new ValueList<string> {cedr.Data.ElitePath};
            // In the null case the list built above already holds the edited path, so this branch
            // just rewrites index 0 with the same value. For example, ["a","b"] edited to "c"
            // becomes ["c","b"].
            if (mediaParameters.Any())
                mediaParameters[0] = cedr.Data.ElitePath;
            else
                mediaParameters.Add(cedr.Data.ElitePath);

            // The runtime type of the key picks the update call. A key of any other type is never
            // written, though the result still reports the dialog's outcome.
            if (key is ScheduledMessageDTOV2)
            {
                // Placeholder keeps the media's existing path; only the parameters carry the edit.
                var mediaDTO = new MediaDTO
                {
                    Placeholder = streamingMedia.MediaPath,
                    Parameters = mediaParameters
                };

                // The lambda replaces the whole Media of the message located by key with the newly
                // built DTO.
                await EditorService.UpdateScheduledMessageAsync(key, x => x.Media = mediaDTO,
                    cancellationToken);
            }
            else if (key is FloorMessageDTOV2)
            {
                var mediaDTO = new MediaDTO
                {
                    Placeholder = streamingMedia.MediaPath,
                    Parameters = mediaParameters
                };

                await EditorService.UpdateFloorMessageAsync(key, x => x.Media = mediaDTO, cancellationToken);
            }
        }

        // Returned whether or not an update ran, so callers cannot tell from it alone that the
        // editor service was called.
        return cedr;
    }
}
