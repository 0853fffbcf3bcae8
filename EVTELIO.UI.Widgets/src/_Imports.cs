/*
 * Brings common Blazor, HTTP, JS interop and widget namespaces into scope; the class itself holds
 * only an empty method.
 */
using System.Net.Http;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.JSInterop;
using EVTELIO.UI.Widgets;
using EVTELIO.UI.Widgets.BarCodes;

namespace EVTELIO.UI.Widgets;

public class _Imports
{
    protected void Execute()
    {
    }
}
