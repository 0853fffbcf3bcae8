/*
 * Renders one network range as a card that puts a vertical stack of Edit, Delete and Scan buttons
 * beside a header showing the range's name. The Item parameter supplies both the displayed name
 * and the UUID that Delete and Scan act on, so it has to be set before the first render. Delete
 * calls the injected range service, Scan navigates away, and Edit only re-renders the card.
 */
using ZenroRo.Elite.TotalClient.Abstractions.Networks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.UI.Components.Components.Networks;

/// <summary>
/// The nested attribute declared below runs this component interactively on the server with
/// prerendering turned off, so no static pass of the card is produced first.
/// </summary>
[NetworkRangeItem.InteractiveServerWithoutPrerender]
public class NetworkRangeItem : ComponentBase, IAsyncDisposable
{
    [Inject] private IDialogService dialogService { get; set; } = default!;
    [Inject] private INetworkRangeServiceV2 networkService { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;

    [Parameter] public NetworkRangeDTOV2 Item { get; set; } = default!;



    protected override void OnInitialized()
    {
        base.OnInitialized();
    }

    public ValueTask DisposeAsync()
    {
        return ValueTask.CompletedTask;
    }


    /// <summary>
    /// Only asks for a re-render; the EventCallback built for the Edit button already re-renders
    /// the card after this returns.
    /// </summary>
    private void DoEditNetwork()
    {
        StateHasChanged();
    }
    private void DoScan()
    {
        // For a UUID of abc this navigates to /Application/Network/Scan?Action=ScanSingle&ID=abc.
        Navigation.NavigateTo($"/Application/Network/Scan?Action=ScanSingle&ID={Item.NetworkRangeUUID}");
    }

    /// <summary>
    /// Sequence numbers restart at 0 inside each RenderFragment lambda because each fragment is its
    /// own block; within a block they must stay fixed between renders for Blazor's diff to match
    /// frames.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FluentCard>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<FluentGrid>(0);
            card.AddAttribute(1, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<FluentGridItem>(0);
                grid.AddAttribute(1, "ChildContent", (RenderFragment)RenderActions);
                grid.CloseComponent();

                grid.OpenComponent<FluentGridItem>(2);
                grid.AddAttribute(3, "ChildContent", (RenderFragment)RenderTitle);
                grid.CloseComponent();
            }));
            card.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderActions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FluentStack>(0);
        builder.AddComponentParameter(1, "Orientation", Orientation.Vertical);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(stack =>
        {
            stack.OpenComponent<FluentButton>(0);
            stack.AddComponentParameter(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, DoEditNetwork));
            stack.AddAttribute(2, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Edit")));
            stack.CloseComponent();

            stack.OpenComponent<FluentButton>(3);
            // Passes a one-element array holding only this item's UUID and no cancellation token;
            // the callback awaits the returned task before the card re-renders.
            stack.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this,
                () => networkService.RemoveNetworkRangesAsync(new[] { Item.NetworkRangeUUID }, CancellationToken.None)));
            stack.AddAttribute(5, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Delete")));
            stack.CloseComponent();

            stack.OpenComponent<FluentButton>(6);
            stack.AddComponentParameter(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, DoScan));
            stack.AddAttribute(8, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Scan")));
            stack.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderTitle(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FluentCard>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<FluentLabel>(0);
            card.AddComponentParameter(1, "Typo", Typography.Header);
            card.AddAttribute(2, "ChildContent", (RenderFragment)(content => content.AddContent(0, Item.NetworkRangeName)));
            card.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private sealed class InteractiveServerWithoutPrerenderAttribute : RenderModeAttribute
    {
        /// <summary>
        /// Passing false disables prerendering; the getter builds a new mode object on each read.
        /// </summary>
        public override IComponentRenderMode Mode => new InteractiveServerRenderMode(false);
    }
}
