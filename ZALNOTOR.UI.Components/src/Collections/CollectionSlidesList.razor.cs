/*
 * Renders a design control's messages under two tabs: the scheduled messages appear as a
 * drag-to-reorder list of slide previews, and the floor landing tab navigates to a separate page.
 * Each time parameters are set, the parent's Items are split by type into working lists, which are
 * rebuilt only when the parent's items have changed. When a drag ends, one item is moved in a copy
 * of the scheduled list, the new order is sent to the editor service, and the order the service
 * returns is shown. Slide items report deletions through this component to the parent via
 * OnListChanged.
 */
using ZALNOTOR.UI.Components.Components.Collections.Dialogs;
using ZenroRo.Core.Tools;
using ZenroRo.Core.Tools.Collections;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.FluentUI.AspNetCore.Components;
using static Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size16;
using static Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size20;
using Microsoft.FluentUI.AspNetCore.Components.Utilities;
using Microsoft.JSInterop;
using System;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace ZALNOTOR.UI.Components.Components.Collections
{
    public class CollectionSlidesList : ComponentBase
    {
        [Parameter]
        public required DesignDTOV2 Design {get; set;}

        [Parameter]
        public required ControlDTOV2 Control { get; set;}

        [Parameter]
        public required ValueList<MessageDTOV2> Items {get; set;}

        [Parameter]
        public EventCallback<bool> OnListChanged {get; set;}

        [Inject]
        public IEliteNavigationService eliteNavigationService {get; set;}

        [Inject]
        public IDesignCollectionEditorServiceV2 editorServiceV2 {get; set;}    

        [Inject]
        public NavigationManager NavigationManager {get;set;}

        /// <summary>
        /// Working copy of the scheduled messages bound to the sortable list. After a drag it holds
        /// the order returned by the editor service, which can differ from the parent's Items.
        /// </summary>
        private ValueList<ScheduledMessageDTOV2> _scheduledItems = new ValueList<ScheduledMessageDTOV2>();
        private ValueList<FloorMessageDTOV2> _floorItems = new ValueList<FloorMessageDTOV2>();
        /// <summary>
        /// Snapshot of the scheduled messages as last received from the parent. It is compared with
        /// later Items and is not changed by reordering.
        /// </summary>
        private ValueList<ScheduledMessageDTOV2> _lastScheduledItems = new ValueList<ScheduledMessageDTOV2>();
        private ValueList<FloorMessageDTOV2> _lastFloorItems = new ValueList<FloorMessageDTOV2>();

        private Task ChangePageToFloorLandingMessages(MouseEventArgs mouseEventArgs)
        {
            // The route key is derived from Control alone, so the target page lists the floor
            // landing messages for this control.
            string routeKey = editorServiceV2.EncodeDesignControlKey(Control);
            NavigationManager.NavigateTo(eliteNavigationService.GetControlFloorLandingMessageList(routeKey));

            return Task.CompletedTask;
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
        }

        protected override Task OnAfterRenderAsync(bool firstRender)
        {
            return base.OnAfterRenderAsync(firstRender);
        }

        protected override Task OnParametersSetAsync()
        {
            // Rebuilds the local lists only when the scheduled or floor items in Items differ in
            // order or content from those last received from the parent, so a parent re-render with the same
            // items keeps the current order. SequenceEqual uses each item's default equality.
            if(!(Items.OfType<ScheduledMessageDTOV2>().SequenceEqual(_lastScheduledItems)) || !(Items.OfType<FloorMessageDTOV2>().SequenceEqual(_lastFloorItems)))
            {    
                _scheduledItems.Clear();
                _floorItems.Clear();

                _scheduledItems = Items.OfType<ScheduledMessageDTOV2>().ToList();
                _floorItems = Items.OfType<FloorMessageDTOV2>().ToList();
                _lastScheduledItems = Items.OfType<ScheduledMessageDTOV2>().ToList();
                _lastFloorItems = Items.OfType<FloorMessageDTOV2>().ToList();
            }    

            return base.OnParametersSetAsync();
        }

        private async Task SortListAsync(FluentSortableListEventArgs args)
        {
            // A drop that leaves the item in place, or a missing event, returns before the service
            // is called.
            if (args == null || args.OldIndex == args.NewIndex)
            {
                return;
            }

            int oldIndex = args.OldIndex;
            int newIndex = args.NewIndex;

            // Works on a copy, so the bound list is replaced only after the service returns its
            // result.
            var list = _scheduledItems.ToList();
            var item = list[oldIndex];
            list.RemoveAt(oldIndex);

            // The index is checked against the list after removal, which is one item shorter. For
            // example, moving A from 0 to 2 in [A,B,C] leaves [B,C] with Count 2, so A is
            // appended, giving [B,C,A].
            if (newIndex < list.Count)
            {
                list.Insert(newIndex, item);
            }
            else
            {
                list.Add(item);
            }
            
            // The service's returned order replaces the local one, and CancellationToken.None
            // means the call cannot be cancelled from here. StateHasChanged is needed because this
            // list is not a parameter, so the component must redraw itself with the new order.
            _scheduledItems = (await editorServiceV2.ReorderMessagesAsync(list.ToArray(), CancellationToken.None)).ToList();
            StateHasChanged();
        }

        private string EncodeKey(ScheduledMessageDTOV2 context)
        {
            return editorServiceV2.EncodeDesignControlMessageKey(context);
        }

        private async Task UpdateListAsync()
        {
            // The bool sent by the slide item is not passed on; the parent always receives true.
            await OnListChanged.InvokeAsync(true);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed literals so that Blazor's diff can match elements between
            // renders.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "width: 100%");

            builder.OpenComponent<FluentTabs>(2);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(tabsBuilder =>
            {
                tabsBuilder.OpenComponent<FluentTab>(4);
                tabsBuilder.AddComponentParameter(5, "Label", "Scheduled Messages");
                tabsBuilder.CloseComponent();

                tabsBuilder.OpenComponent<FluentTab>(7);
                tabsBuilder.AddComponentParameter(8, "Label", "Floor Landing Messages");
                // Clicking this tab calls ChangePageToFloorLandingMessages, which leaves the page
                // instead of showing tab content.
                tabsBuilder.AddComponentParameter(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ChangePageToFloorLandingMessages));
                tabsBuilder.CloseComponent();
            }));
            builder.CloseComponent();

            // The sortable list is rendered only when there is at least one scheduled message.
            // Otherwise a plain label takes its place.
            if (_scheduledItems.Any())
            {
                builder.OpenComponent<FluentSortableList<ScheduledMessageDTOV2>>(10);
                builder.AddComponentParameter(11, "Items", _scheduledItems);
                // With Handle enabled, an item can be dragged only by its sortable-grab element,
                // which is the arrow icon added in the template.
                builder.AddComponentParameter(12, "Handle", true);
                builder.AddComponentParameter(13, "OnUpdate", EventCallback.Factory.Create<FluentSortableListEventArgs>(this, SortListAsync));
                builder.AddComponentParameter(14, "Style", "--fluent-sortable-list-item-height: 200px;");
                // Each item renders a grab handle followed by a content area holding a fixed-size
                // slide preview.
                builder.AddComponentParameter(15, "ItemTemplate", (RenderFragment<ScheduledMessageDTOV2>)(context => itemBuilder =>
                {
                    itemBuilder.OpenElement(16, "div");
                    itemBuilder.AddAttribute(17, "class", "sortable-grab");
                    itemBuilder.OpenComponent<FluentIcon<Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size20.ArrowSort>>(18);
                    itemBuilder.AddComponentParameter(19, "Value", new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size20.ArrowSort());
                    itemBuilder.CloseComponent();
                    itemBuilder.CloseElement();

                    itemBuilder.OpenElement(21, "div");
                    itemBuilder.AddAttribute(22, "class", "sortable-item-content");
                    itemBuilder.AddAttribute(23, "style", "flex-grow: 1; height:100%;");
                    // The element id is the item's encoded message key, which gives each preview a
                    // distinct id.
                    itemBuilder.AddAttribute(24, "id", editorServiceV2.EncodeDesignControlMessageKey(context));

                    itemBuilder.OpenComponent<CollectionSlideItem>(25);
                    itemBuilder.AddComponentParameter(26, "Design", Design);
                    itemBuilder.AddComponentParameter(27, "Control", Control);
                    itemBuilder.AddComponentParameter(28, "Item", context);
                    itemBuilder.AddComponentParameter(29, "ScreenHeight", (int?)120);
                    itemBuilder.AddComponentParameter(30, "ScreenWidth", (int?)300);
                    // A deletion inside a slide item is passed up through UpdateListAsync so that
                    // the parent can refresh Items.
                    itemBuilder.AddComponentParameter(31, "OnItemDeleted", EventCallback.Factory.Create<bool>(this, UpdateListAsync));
                    itemBuilder.CloseComponent();

                    itemBuilder.CloseElement();
                }));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<FluentLabel>(32);
                builder.AddAttribute(33, "ChildContent", (RenderFragment)(labelBuilder =>
                {
                    labelBuilder.AddContent(34, "No Scheduled Messages");
                }));
                builder.CloseComponent();
            }

            // Closes the outer full-width div that was opened first.
            builder.CloseElement();
        }
    }
}
