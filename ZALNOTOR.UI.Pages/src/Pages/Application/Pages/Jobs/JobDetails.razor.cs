/*
 * Page for one background job's details, open only to users meeting the "Read Background Jobs"
 * policy; its render tree holds just a static heading, written as raw markup with sequence number
 * 0.
 */
using ZALNOTOR.UI.Components.Components.Jobs;
using ZALNOTOR.UI.Pages.Components;
using ZALNOTOR.UI.Pages.Components.Breadcrumbs;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.UI.Pages.Pages.Application.Pages.Jobs
{
    [Route("/ECM/Jobs/Details/{uuid}")]
    [Authorize("Read Background Jobs")]
    public class JobDetails : ComponentBase
    {
        /// <summary>
        /// Set by the router from the {uuid} segment of the URL.
        /// </summary>
        [Parameter]
        public string uuid { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<h3>JobDetails</h3>");
        }
    }
}
