/*
 * A routed page that loads one design by its collection UUID and draws two of its controls as
 * images. These are positioned absolutely inside a 500 by 500 pixel box. OnParametersSetAsync
 * fetches the design, keeps its arrow control and its floor control, and then resolves the floor
 * image URL through the editor service. The arrow image URL is not stored; the navigation service
 * computes it on each render. The button only triggers a re-render.
 */
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using System;
using System.Net.Http;
using System.Threading.Tasks;

#pragma warning disable 1591

namespace ZALNOTOR.UI.Pages.Pages.Application.Pages
{
    [Route("/Image/{DesignCollectionUUID}")]
    public class ImageTest : ComponentBase
    {
        DesignDTOV2? design;

        /// <summary>
        /// Holds the last arrow control found in the design. While it is null, the arrow img gets
        /// an empty src and empty style values, such as "left:px".
        /// </summary>
        ArrowControlDTOV2? arrowControl;

        /// <summary>
        /// Holds the last floor control found in the design; MakeFloorCall reads it.
        /// </summary>
        FloorControlDTOV2? floorControl;

        /// <summary>
        /// Stays empty when there is no floor control or when fewer than two floor messages come
        /// back.
        /// </summary>
        string floorURL;

        [Inject]
        IDesignCollectionServiceV2 DesignCollectionServiceV2 { get; set; }

        [Inject]
        IDesignCollectionEditorServiceV2 EditorServiceV2 { get; set; }

        [Inject] 
        IEliteNavigationService eliteNavigationService { get; set; } = default!;

        [Parameter]
        public required string DesignCollectionUUID { get; set; } 

        protected override async Task OnParametersSetAsync()
        {
            // This method runs again whenever the route parameter changes, so moving to another
            // UUID reloads the design. The default token means the call cannot be cancelled.
            design = await EditorServiceV2.GetDesignAsync(DesignCollectionUUID, default);    

            // When a design has several controls of the same type, later ones overwrite earlier
            // ones, so the last one wins.
            foreach (var control in design.Controls)
            {
                if (control is ArrowControlDTOV2 arrow)
                {
                    this.arrowControl = arrow;
                }
                else if (control is FloorControlDTOV2 floor)
                {
                    this.floorControl = floor;
                }
            }

            // This must come after the loop, because MakeFloorCall depends on floorControl having
            // been set.
            floorURL = await MakeFloorCall();

            await base.OnParametersSetAsync();
        }

        /// <summary>
        /// BuildRenderTree calls this on every render, so the URL is looked up again each time
        /// instead of being cached.
        /// </summary>
        private string MakeArrowCall()
        {
            string retVal = string.Empty;

            if (arrowControl != null)
            {
                retVal = eliteNavigationService.GetDesignCollectionMedia(arrowControl.PreviewMedia.MediaUUID);
            }

            return retVal;
        }

        private async Task<string> MakeFloorCall()
        {
            string retVal = string.Empty;

            if (floorControl != null) 
            {
                var floorMessages = await EditorServiceV2.GetFloorMessagesAsync(floorControl, default);

                // Index 1 is read, so at least two messages are needed. For example, a single
                // message leaves retVal as the empty string.
                if (floorMessages != null && floorMessages.Length > 1) 
                { 
                    retVal = floorMessages[1].PreviewTextURL;
                }

            }

            return retVal;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<h3>ImageTest</h3>\r\n\r\n");
            builder.OpenComponent<FluentButton>(1);
            // Clicking only re-renders. That recomputes the arrow URL, but it does not fetch the
            // floor messages again.
            builder.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await InvokeAsync(StateHasChanged)));
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\r\n\r\n");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "id", "anchor");
            // The relative positioning makes the absolute left and top offsets of both images
            // measure from this box.
            builder.AddAttribute(6, "style", "position: relative; width: 500px; height: 500px;");
            builder.OpenElement(7, "img");
            // Location values are written as pixels straight from the control's Left, Top, Width
            // and Height.
            builder.AddAttribute(8, "style", $"position:absolute; left:{arrowControl?.Location.Left}px; top:{arrowControl?.Location.Top}px; width:{arrowControl?.Location.Width}px; height:{arrowControl?.Location.Height}px;");
            builder.AddAttribute(9, "src", MakeArrowCall());
            builder.CloseElement();
            builder.AddMarkupContent(10, "\r\n    ");
            builder.OpenElement(11, "img");
            builder.AddAttribute(12, "style", $"position:absolute; left:{floorControl?.Location.Left}px; top:{floorControl?.Location.Top}px;width:{floorControl?.Location.Width}px; height:{floorControl?.Location.Height}px;");
            builder.AddAttribute(13, "src", floorURL);
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
