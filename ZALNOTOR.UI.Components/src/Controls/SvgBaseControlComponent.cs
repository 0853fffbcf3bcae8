/*
 * Blazor component that holds a required control DTO and an injected navigation service; its
 * render tree is left empty, so it outputs no markup.
 */
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ZALNOTOR.UI.Components.Components.Controls
{
    public class SvgBaseControlComponent : ComponentBase
    {
        /// <summary>
        /// EditorRequired makes the Razor tooling warn when a parent leaves Control unset.
        /// </summary>
        [Parameter, EditorRequired]
        public required ControlDTOV2 Control { get; set; }
            
		[Inject]
		public required IEliteNavigationService eliteNavigationService { get; set; }

		protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
        }
    }
}
