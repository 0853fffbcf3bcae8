/*
 * Builds the detail page for one ENET device, reached by the device address in the URL. It sets
 * the page title and builds a breadcrumb of home, ENET overview, ENET list and a current ENET
 * crumb. It then passes the route value on to ENETDetail.
 */
using ZALNOTOR.UI.Components.Components.ENETs;
using ZALNOTOR.UI.Pages.Components;
using ZALNOTOR.UI.Pages.Components.Breadcrumbs;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.UI.Pages.Pages.Application.Pages.ENETDevices;

[Route("/ECM/ENETs/Details/{ENETIP}")]
[Authorize("Read access for ENET screens")]

public class ENETDeviceDetails : ComponentBase
{
    #region Properties

    [Parameter]
    public required string ENETIP { get; set; }

    #endregion

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, UIApp.PageTitle("ENET Details"))));
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.OpenComponent<FluentBreadcrumb>(4);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(crumbs =>
        {
            crumbs.OpenComponent<HomeBreadcrumbItem>(6);
            crumbs.CloseComponent();

            crumbs.OpenComponent<ENETOverviewBreadcrumbItem>(7);
            crumbs.CloseComponent();

            crumbs.OpenComponent<ENETListBreadcrumbItem>(8);
            crumbs.CloseComponent();

            crumbs.OpenComponent<ENETDetailsBreadcrumbItem>(9);
            // DisableNavigation is set only on this last crumb, the page the user is already on.
            crumbs.AddComponentParameter(10, "DisableNavigation", true);
            crumbs.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenComponent<ENETDetail>(11);
        // The route value held in ENETIP is what ENETDetail receives under its ENETUUID parameter;
        // nothing here converts or checks it.
        builder.AddComponentParameter(12, "ENETUUID", ENETIP);
        builder.CloseComponent();
    }
}
