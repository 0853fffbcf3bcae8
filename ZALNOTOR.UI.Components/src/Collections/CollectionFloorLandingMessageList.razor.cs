/*
 * Shows one control's messages split into scheduled messages and floor messages, and lets the user
 * reorder the scheduled ones or open that control's scheduled-message page. OnParametersSetAsync
 * fills the two cached lists from Items. SortListAsync moves one scheduled message, sends the new
 * order to the editor service and shows the order the service returns. UpdateListAsync passes a
 * change signal up to the parent through OnListChanged.
 */
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using Microsoft.AspNetCore.Components;
using ZenroRo.Core.Tools.Collections;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;

namespace ZALNOTOR.UI.Components.Components.Collections
{
    public partial class CollectionFloorLandingMessageList : ComponentBase
    {
        [Parameter] public required DesignDTOV2 Design { get; set; }
        [Parameter] public required ControlDTOV2 Control { get; set; }
        [Parameter] public required ValueList<MessageDTOV2> Items { get; set; }
        [Parameter] public EventCallback<bool> OnListChanged { get; set; }

        [Inject] public IEliteNavigationService eliteNavigationService { get; set; } = default!;
        [Inject] public NavigationManager NavigationManager { get; set; } = default!;
        [Inject] public IDesignCollectionEditorServiceV2 editorServiceV2 { get; set; } = default!;

        /// <summary>
        /// These cached lists are what the component displays; both start empty until parameters
        /// arrive.
        /// </summary>
        private ValueList<ScheduledMessageDTOV2> _scheduledItems = new ValueList<ScheduledMessageDTOV2>();
        private ValueList<FloorMessageDTOV2> _floorItems = new ValueList<FloorMessageDTOV2>();

        private Task ChangePageToSceduledMessages(Microsoft.AspNetCore.Components.Web.MouseEventArgs mouseEventArgs)
        {
            // The encoded control key makes the navigation service's URL point at this control's
            // schedule list.
            string key = editorServiceV2.EncodeDesignControlKey(Control);
            string url = eliteNavigationService.GetControlScheduleMessagesList(key);
            NavigationManager.NavigateTo(url);
            return Task.CompletedTask;
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);
        }

        protected override async Task OnParametersSetAsync()
        {
            // Both lists are rebuilt when either filtered sequence differs, element by element,
            // from its cached copy.
            if (!Items.OfType<ScheduledMessageDTOV2>().SequenceEqual(_scheduledItems) ||
                !Items.OfType<FloorMessageDTOV2>().SequenceEqual(_floorItems))
            {
                _scheduledItems.Clear();
                _floorItems.Clear();

                _scheduledItems = (ValueList<ScheduledMessageDTOV2>)Items.OfType<ScheduledMessageDTOV2>().ToList();
                // Floor messages are sorted by FloorOrdinal, while scheduled messages keep their
                // order from Items.
                _floorItems = (ValueList<FloorMessageDTOV2>)Items.OfType<FloorMessageDTOV2>().OrderBy(f => f.FloorOrdinal).ToList();
            }

            await base.OnParametersSetAsync();
        }

        private async Task SortListAsync(Microsoft.FluentUI.AspNetCore.Components.FluentSortableListEventArgs? args)
        {
            // A null event or a drop at the same position leaves nothing to reorder, so the
            // service is not called.
            if (args is null || args.OldIndex == args.NewIndex)
            {
                return;
            }

            int oldIndex = args.OldIndex, newIndex = args.NewIndex;

            // Create a new list so the UI library detects that a change occurred.
            List<ScheduledMessageDTOV2> newItems = _scheduledItems.ToList();
            ScheduledMessageDTOV2 itemToMove = newItems[oldIndex];
            newItems.RemoveAt(oldIndex);

            // Removal shortens the list by one. Moving index 0 to 3 in four items leaves Count 3,
            // so the item is appended last.
            if (newIndex < newItems.Count)
            {
                newItems.Insert(newIndex, itemToMove);
            }
            else
            {
                newItems.Add(itemToMove);
            }

            // The array the service returns, not newItems, becomes the displayed order.
            ScheduledMessageDTOV2[] result = await editorServiceV2.ReorderMessagesAsync(newItems.ToArray());
            _scheduledItems = (ValueList<ScheduledMessageDTOV2>)result.ToList();

            StateHasChanged();
        }

        private string EncodeKey(ScheduledMessageDTOV2 context)
        {
            return editorServiceV2.EncodeDesignControlMessageKey(context);
        }

        private async Task UpdateListAsync()
        {
            // The parent is always told true, with no details of what changed.
            await OnListChanged.InvokeAsync(true);
        }
    }
}
