/*
 * Embeds, in an iframe, the address returned by GetHangfireDetails, chosen by the viewer's
 * policies and an optional job status filter from the query string. Two nested AuthorizeView
 * checks decide: Admin gets the address built with false, Read Background Jobs with true, anyone
 * else a refusal message. ParseEnum turns the query value into a JobStatuses filter on every
 * render.
 */
using ZALNOTOR.UI.Pages.Components;
using ZALNOTOR.UI.Pages.Components.Breadcrumbs;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using ZenroRo.Elite.TotalClient.Abstractions.Jobs;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;

namespace ZALNOTOR.UI.Pages.Pages.Application.Pages.Jobs;

[Route("/ECM/Jobs/List")]
[Authorize(Policy = "Read Background Jobs")]

public class JobsList : ComponentBase
{
    /// <summary>
    /// Injected by the framework before the first render; null! only quiets the nullable warning
    /// until then.
    /// </summary>
    [Inject]
    private IEliteNavigationService NavigationService { get; set; } = null!;

    /// <summary>
    /// Bound from the query string, e.g. /ECM/Jobs/List?jobstatus=X sets it to "X"; without the key
    /// it stays null.
    /// </summary>
    [SupplyParameterFromQuery(Name = "jobstatus")]

    public string? JobStatusParameter { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, UIApp.PageTitle("Background Jobs List"))));
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.OpenComponent<FluentBreadcrumb>(4);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(crumbs =>
        {
            crumbs.OpenComponent<HomeBreadcrumbItem>(6);
            crumbs.CloseComponent();

            crumbs.OpenComponent<FluentBreadcrumbItem>(7);
            crumbs.AddComponentParameter(8, "Href", NavigationService.GetAreaOverview("Jobs"));
            crumbs.AddAttribute(9, "ChildContent", (RenderFragment)(item => item.AddContent(10, "Jobs Overview")));
            crumbs.CloseComponent();

            crumbs.OpenComponent<FluentBreadcrumbItem>(11);
            crumbs.AddAttribute(12, "ChildContent", (RenderFragment)(item => item.AddContent(13, "Jobs List")));
            crumbs.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        builder.AddMarkupContent(14, "<br>");

        builder.OpenComponent<AuthorizeView>(15);
        builder.AddComponentParameter(16, "Policy", "Admin");
        // Admin is tested first; when it fails, the NotAuthorized fragment runs a second policy
        // check instead of refusing outright.
        builder.AddAttribute(17, "Authorized", (RenderFragment<AuthenticationState>)(context => frame =>
        {
            frame.OpenElement(18, "iframe");
            frame.AddAttribute(19, "width", "100%");
            frame.AddAttribute(20, "height", "90%");
            // This branch passes false and the fallback passes true, so the two policies get
            // different addresses for the same filter.
            frame.AddAttribute(21, "src", NavigationService.GetHangfireDetails(false, ParseEnum(JobStatusParameter)));
            frame.CloseElement();
        }));
        builder.AddAttribute(22, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => fallback =>
        {
            fallback.OpenComponent<AuthorizeView>(23);
            fallback.AddComponentParameter(24, "Policy", "Read Background Jobs");
            fallback.AddAttribute(25, "Authorized", (RenderFragment<AuthenticationState>)(state => frame =>
            {
                frame.OpenElement(26, "iframe");
                frame.AddAttribute(27, "width", "100%");
                frame.AddAttribute(28, "height", "90%");
                frame.AddAttribute(29, "src", NavigationService.GetHangfireDetails(true, ParseEnum(JobStatusParameter)));
                frame.CloseElement();
            }));
            // Reached only when neither Admin nor Read Background Jobs is satisfied.
            fallback.AddAttribute(30, "NotAuthorized", (RenderFragment<AuthenticationState>)(state => denied =>
                denied.AddMarkupContent(31, "<p>You are not authorized to view this page.</p>")));
            fallback.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Never throws on bad input: null, an empty string and text Enum.TryParse rejects all yield
    /// null, which is then handed to GetHangfireDetails.
    /// </summary>
    private JobStatuses? ParseEnum(string? parameter)
    {
        if (parameter == null)
        {
            return null;
        }

        // Any() on a string is true once it has one character, so this returns early for an empty
        // string.
        if (!parameter.Any())
        {
            return null;
        }

        // This TryParse overload matches member names case-sensitively, so text differing from a
        // name only in case yields null.
        return Enum.TryParse(parameter, out JobStatuses status) ? status : null;
    }
}
