/*
 * Renders the Update Hardware page: a page title plus the components library's UpdateHardware
 * component with no parameters, behind the "Maintenance and Troubleshooting" authorization policy.
 */
using ZALNOTOR.UI.Pages.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Authorization;

namespace ZALNOTOR.UI.Pages.Pages.Application.Pages.DisplayDevices;

[Route("/ECM/UpdateHardware")]
[Authorize("Maintenance and Troubleshooting")]
public class UpdateHardware : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, UIApp.PageTitle("Update Hardware"))));
        builder.CloseComponent();

        // The name is fully qualified because the bare name UpdateHardware would refer to this
        // page class.
        builder.OpenComponent<ZALNOTOR.UI.Components.Components.Devices.UpdateHardware>(3);
        builder.CloseComponent();
    }
}
