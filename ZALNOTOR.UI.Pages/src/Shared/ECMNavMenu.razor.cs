/*
 * Renders the collapsible side navigation: a checkbox and its label form the expand and collapse
 * toggle, and a FluentNavMenu lists one ECMNavMenuItem for each entry from the injected
 * ECMNavProvider. The component also configures its data-fetching base with a 30-second refresh
 * throttle, an empty default model and a refresh event built from the device service. Its fetch
 * returns a model whose two counts are zero.
 */
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using ZenroRo.FluentUI.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.FluentUI.AspNetCore.Components;
using System.Threading;
using Icons = Microsoft.FluentUI.AspNetCore.Components.Icons;

namespace ZALNOTOR.UI.Pages.Shared;

public record ECMNavMenuModel
{
    public DeviceVersionFeatureCountDTOV2 DeviceVersionFeature { get; init; }
}

public class ECMNavMenu : DataFetcherComponent<ECMNavMenuModel>
{
    [Inject]
    private ECMNavProvider NavProvider { get; set; } = default!;

    [Inject]
    private IDeviceServiceV2 deviceServiceV2 { get; set; } = default!;

    /// <summary>
    /// The options are adjusted first and then passed to the base implementation, whose result is
    /// returned.
    /// </summary>
    protected override async Task<DataFetcherOptions> SetDataFetcherOptionsAsync(DataFetcherOptions options)
    {
        options.AutomaticRefreshThrottleTimeSpan = TimeSpan.FromSeconds(30);

        // An empty model, with no DeviceVersionFeature set, is supplied as the default value.
        options.DefaultValue = new ECMNavMenuModel();

        // The only automatic refresh source is built from the device service through
        // CreateRefreshEvent.
        options.AutomaticRefreshEvents = [CreateRefreshEvent(deviceServiceV2)];

        return await base.SetDataFetcherOptionsAsync(options);
    }

    protected override Task<ECMNavMenuModel> GetDataBackgroundAsync(CancellationToken cancellationToken)
    {
        // The fetch neither calls the device service nor observes the token; each call yields a
        // new model with both counts set to 0.
        return Task.FromResult(new ECMNavMenuModel()
        {
            DeviceVersionFeature = new DeviceVersionFeatureCountDTOV2(0, 0)
        });
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "navmenu");
        // The checkbox is written as raw markup with no Blazor binding, so its checked state lives
        // only in the browser.
        builder.AddMarkupContent(2, "<input type=\"checkbox\" title=\"Menu expand/collapse toggle\" id=\"navmenu-toggle\" class=\"navmenu-icon\">");

        builder.OpenElement(3, "label");
        // The label's for attribute points at the checkbox id, so clicking the icon toggles the
        // checkbox.
        builder.AddAttribute(4, "for", "navmenu-toggle");
        builder.AddAttribute(5, "class", "navmenu-icon");
        builder.OpenComponent<FluentIcon<Icons.Regular.Size20.Navigation>>(6);
        builder.AddComponentParameter(7, "Value", new Icons.Regular.Size20.Navigation());
        builder.AddComponentParameter(8, "Color", Color.Neutral);
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(9, "nav");
        builder.AddAttribute(10, "class", "sitenav");
        builder.AddAttribute(11, "aria-labelledby", "main-menu");
        builder.OpenComponent<FluentNavMenu>(12);
        builder.AddComponentParameter(13, "Id", "main-menu");
        builder.AddComponentParameter(14, "Title", "Main menu");
        builder.AddAttribute(15, "ChildContent", (RenderFragment)(menu =>
        {
            // The items are enumerated again on each render; sequence numbers 0 and 1 repeat on
            // every pass, which Blazor accepts inside a loop.
            foreach (var item in NavProvider.NavMenuItems)
            {
                menu.OpenComponent<ECMNavMenuItem>(0);
                menu.AddComponentParameter(1, "Value", item);
                menu.CloseComponent();
            }
        }));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
    }
}
