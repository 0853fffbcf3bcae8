/*
 * Lets callers toggle a layout-wide flag for disabling interactive elements, re-rendering only
 * when the value changes.
 */
using Microsoft.AspNetCore.Components;

namespace ZALNOTOR.UI.Pages.Shared
{
    public class ECMLayoutComponentBase : LayoutComponentBase
    {
        public bool DisableInteractiveElements { get; private set; }

        public void SetDisableInteractiveElements(bool val)
        {
            // Setting the same value again causes no render.
            if (DisableInteractiveElements != val)
            {
                DisableInteractiveElements = val;
                InvokeAsync(StateHasChanged);
            }
        }

    }
}
