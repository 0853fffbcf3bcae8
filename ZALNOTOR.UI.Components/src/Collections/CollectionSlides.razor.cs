/*
 * Loads the scheduled and floor messages of a slides control, lets the user add either kind
 * through dialogs, and scrolls to a newly added message. When parameters arrive, the key is used
 * as the control if it is a ControlDTOV2; its content is fast-forwarded and both message lists are
 * merged into MessageList. After an add, the new key is stored and data reloads. Each later render
 * resolves that key and asks a JavaScript module, imported on first render, to scroll to it.
 */
using System.Reflection;

using ZALNOTOR.UI.Components.Components.Collections.Dialogs;

using ZenroRo.Core.Tools.Collections;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;

using Microsoft.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components;
using Microsoft.JSInterop;

namespace ZALNOTOR.UI.Components.Components.Collections;

public partial class CollectionSlides : ComponentBase
{
    #region fields

    /// <summary>
    /// Built from the executing assembly's name so the path points at this component's static web
    /// asset script.
    /// </summary>
    private static readonly string JAVASCRIPT_FILE = $"./_content/{Assembly.GetExecutingAssembly().GetName().Name}/Components/Collections/CollectionSlides.razor.js";

    private ControlDTOV2? ControlDTO = null!;

    private ValueList<MessageDTOV2> MessageList { get; set; } = new ValueList<MessageDTOV2>();
#pragma warning disable IDE0044, S2933, CS8618 // Add readonly modifier

    [Inject]
    private IDesignCollectionEditorServiceV2 DesignCollectionEditorServiceV2 { get; set; } = default!;

    [Inject]
    private IMessageDialogFactory messageDialogFactory { get; set; } = default!;

    [Inject]
    private IEliteNavigationService eliteNavigationService { get; set; } = default!;

    [Inject]
    private IJSRuntime JS { get; set; } = default!;
#pragma warning restore IDE0044, S2933, CS8618 // Add readonly modifier

    private IJSObjectReference? module;

    #endregion fields

    #region params

    [Parameter]
    public required IDesignControlCompositeKey DesignControlCompositeKey { get; set; }

    [Parameter]
    public required DesignDTOV2 Design { get; set; }

    [Parameter]
    public required bool ShowScheduledMessages { get; set; }

    /// <summary>
    /// Holds a message still waiting to be scrolled into view; while it is non-null, every render
    /// retries the scroll.
    /// </summary>
    private IDesignControlMessageCompositeKey messageScrollTarget = null!;

    #endregion params

    private async Task AddNewScheduledMessage()
    {
        var result = await messageDialogFactory.OpenAddScheduledDialogAsync(
            ControlDTO!, ControlDTO.Location);

        // Only a confirmed dialog that returned data triggers the reload and scroll; a cancel
        // leaves all state unchanged.
        if (result.Data is not null && !result.Cancelled)
        {
            messageScrollTarget = result.Data.Key;
            GetDataAsync();
        }
    }

    private async Task AddNewFloorMessage()
    {
        var result = await messageDialogFactory.OpenAddFloorDialogAsync(
            ControlDTO!, ControlDTO.Location);

        if (result.Data is not null && !result.Cancelled)
        {
            messageScrollTarget = result.Data.Key;
            GetDataAsync();
        }
    }

    private async Task ScrollToNewMessage(IDesignControlMessageCompositeKey newMessageKey)
    {
        // The script looks up the message by this encoded key string.
        string encodedKey = DesignCollectionEditorServiceV2.EncodeDesignControlMessageKey(newMessageKey);

        if(module is not null)
        {
            try
            {
                bool found = await module.InvokeAsync<bool>("scrollToMessage", encodedKey);
                // On false the target stays set, so the next render tries again.
                if (found)
                {
                    messageScrollTarget = null!;
                }
            }
            catch (JSDisconnectedException) { }
        }
    }

    private async Task OnListChanged() => await GetDataAsync();

    protected override async Task OnParametersSetAsync()
    {
        // Keys that are not a ControlDTOV2 leave the current control and list untouched.
        if (DesignControlCompositeKey is ControlDTOV2 controlComposite)
        {
            ControlDTO = controlComposite;
            await GetDataAsync();
        }

        await base.OnParametersSetAsync();
    }

    private async Task GetDataAsync()
    {
        // Only Slides controls load messages; for other types the list keeps its previous
        // contents.
        if (ControlDTO!.ControlType == ControlTypesV2.Slides)
        {
            ControlDTO = await DesignCollectionEditorServiceV2.FastForwardDesignKeyContentAsync(ControlDTO);
            var scheduledMessages = await DesignCollectionEditorServiceV2.GetScheduledMessagesAsync(ControlDTO);
            var floorMessages = await DesignCollectionEditorServiceV2.GetFloorMessagesAsync(ControlDTO);
            // Scheduled messages come first, followed by floor messages.
            MessageList = scheduledMessages.Concat<MessageDTOV2>(floorMessages).ToList();
            StateHasChanged();
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // Until this import completes, module is null and ScrollToNewMessage does nothing.
            module = await JS.InvokeAsync<IJSObjectReference>(
                "import", JAVASCRIPT_FILE);
        }

        if(messageScrollTarget is not null)
        {
            // The stored key is turned into a DTO and fast-forwarded with the same service call
            // used for the control before it is encoded.
            DesignControlMessageCompositeKeyDTOV2 transDTO = DesignControlMessageCompositeKeyDTOV2.CreateFrom(messageScrollTarget);
            var resolvedDTO = await DesignCollectionEditorServiceV2.FastForwardDesignKeyContentAsync(transDTO);

            await ScrollToNewMessage(resolvedDTO);
        }
    }
}
