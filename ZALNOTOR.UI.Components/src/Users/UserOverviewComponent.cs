/*
 * Renders a small user dashboard. The data-fetching base class loads the identity user list, and
 * the render tree turns the current snapshot into two statistic widgets: total users and currently
 * locked users. Until a snapshot exists, a progress bar takes their place. Refreshes are tied to
 * events from the global state and the identity events service, and a link to the full user list
 * is rendered in every case.
 */
using ZALNOTOR.UI.Components.Components.Misc;
using ZenroRo.Core.Tools.Collections;
using ZenroRo.Elite.TotalClient.Abstractions.Identity;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using ZenroRo.FluentUI.Common;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.FluentUI.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components.Icons.Regular;

namespace ZALNOTOR.UI.Components.Components.Users;

public class UserOverviewComponent
: DataFetcherComponent<ValueList<IdentityUserDTO>>
{
    [Inject]
    private IIdentityEventsService IdentityEventsService
    {
        get;
        set;
    } = null!;

    [Inject]
    private IIdentityInformationService IdentityInformationService
    {
        get;
        set;
    } = null!;

    [Inject]
    private IEliteNavigationService eliteNavigationService
    {
        get;
        set;
    } = null!;

    [Inject]
    private CEGlobalState CEGlobalState
    {
        get;
        set;
    } = null!;

    /// <summary>
    /// Returns every identity user, and both counts shown below are derived from this one list.
    /// </summary>
    protected override async Task<ValueList<IdentityUserDTO>> GetDataBackgroundAsync(CancellationToken cancellationToken)
        => await IdentityInformationService.GetIdentityUsersAsync(CancellationToken.None);

    protected override Task<DataFetcherOptions> SetDataFetcherOptionsAsync(DataFetcherOptions options)
    {
        // Assigned before the base call so the options it receives already carry both refresh
        // sources.
        options.AutomaticRefreshEvents =
        [
            CreateRefreshEvent(CEGlobalState),
            CreateRefreshEvent(IdentityEventsService)
        ];

        return base.SetDataFetcherOptionsAsync(options);
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Read once per render so both widgets count the same list, and a null result selects the
        // progress bar branch.
        var _data = GetDataSnapshot();


        if (_data is not null)
        {
            __builder.AddMarkupContent(0, "<br>\r\n    ");
            __builder.OpenComponent<FluentGrid>(1);
            __builder.AddAttribute(2, "ChildContent", (RenderFragment)(gridBuilder =>
            {
                gridBuilder.OpenComponent<FluentGridItem>(0);
                // The item spans 4 of the grid's 12 columns from the md breakpoint up and the full
                // width on extra-small screens, so the two widgets sit side by side on wider
                // layouts.
                gridBuilder.AddComponentParameter(1, "md", (int?)4);
                gridBuilder.AddComponentParameter(2, "xs", (int?)12);
                gridBuilder.AddAttribute(3, "ChildContent", (RenderFragment)(itemBuilder =>
                    BuildOverviewWidget(
                        itemBuilder,
                        _data.Count.ToString("N0"),
                        "Total Users",
                        new Size24.Person())));
                gridBuilder.CloseComponent();

                gridBuilder.AddMarkupContent(4, "\r\n        ");

                gridBuilder.OpenComponent<FluentGridItem>(5);
                gridBuilder.AddComponentParameter(6, "md", (int?)4);
                gridBuilder.AddComponentParameter(7, "xs", (int?)12);
                gridBuilder.AddAttribute(8, "ChildContent", (RenderFragment)(itemBuilder =>
                    BuildOverviewWidget(
                        itemBuilder,
                        _data.Where(n => n.LockoutEnabled && n.LockoutEnd > DateTimeOffset.UtcNow).Count().ToString("N0"),
                        "Users locked",
                        new Size24.PersonLock())));
                gridBuilder.CloseComponent();
            }));
            __builder.CloseComponent();
        }
        else
        {
            // Sequence number 3 differs from the numbers in the other branch, which keeps each
            // call site's number distinct for the renderer's diffing.
            __builder.OpenComponent<FluentProgress>(3);
            __builder.CloseComponent();
        }

        __builder.AddMarkupContent(4, "<br>\r\n");

        __builder.OpenComponent<FluentAnchor>(5);
        __builder.AddComponentParameter(6, "Appearance", (Appearance?)Appearance.Accent);
        __builder.AddComponentParameter(7, "Href", eliteNavigationService.GetAreaList("Users"));
        __builder.AddComponentParameter(8, "IconStart", new Size16.ArrowCircleRight().WithColor(Color.Fill));
        __builder.AddAttribute(9, "ChildContent", (RenderFragment)(anchorBuilder =>
            anchorBuilder.AddContent(0, "View all Users")));
        __builder.CloseComponent();

    }

    /// <summary>
    /// Emits one accent-coloured widget 175px wide whose destination is the same Users list as the
    /// anchor, so only the statistic, label and icon vary between calls.
    /// </summary>
    private void BuildOverviewWidget(RenderTreeBuilder builder, string statistic, string description, Icon icon)
    {
        builder.OpenComponent<OverviewWidget>(0);
        builder.AddComponentParameter(1, "OverviewWidgetColor", Color.Accent);
        builder.AddComponentParameter(2, "OverviewWidgetStatistic", statistic);
        builder.AddComponentParameter(3, "OverviewWidgetDescription", description);
        builder.AddComponentParameter(4, "OverviewWidgetIcon", icon);
        builder.AddComponentParameter(5, "OverviewWidgetDestination", eliteNavigationService.GetAreaList("Users"));
        builder.AddComponentParameter(6, "OverviewWidgetWidth", "175px");
        builder.CloseComponent();
    }

}
