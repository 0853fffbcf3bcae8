/*
 * Empty component class deriving from ComponentBase, adding no parameters or logic.
 */
using Microsoft.AspNetCore.Components;

namespace ZALNOTOR.UI.Components.Components.Common
{
    public class PropertyColumnDeviceSubscription : ComponentBase
    {
    }
}
