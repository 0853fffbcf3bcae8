using System.Net.Http;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.AspNetCore.Components.WebAssembly.Http;
using Microsoft.JSInterop;
using EVTELIO.UI.Widgets;
using EVTELIO.UI.Widgets.BarCodes;
using EVTELIO.UI.Widgets.Calendar;
using EVTELIO.UI.Widgets.Cards;
using EVTELIO.UI.Widgets.Elements;
using EVTELIO.UI.Widgets.Grid;
using EVTELIO.UI.Widgets.Inputs;
using EVTELIO.UI.Widgets.Inputs.Auto;
using EVTELIO.UI.Widgets.Inputs.CodeInput;
using EVTELIO.UI.Widgets.Inputs.CSKEditor;
using EVTELIO.UI.Widgets.Inputs.Selectors;
using EVTELIO.UI.Widgets.Labels;
using EVTELIO.UI.Widgets.Layout;
using EVTELIO.UI.Widgets.MobileEvents;
using EVTELIO.UI.Widgets.Reports;
using EVTELIO.UI.Widgets.Selectors;
using EVTELIO.UI.Widgets.SliderElements;
using EVTELIO.UI.Widgets.Swapper;
using EVTELIO.UI.Widgets.Tabs;

namespace EVTELIO.UI.Widgets;

public class _Imports
{
    /// <summary>
    /// Empty on purpose; the type exists only to carry the namespace imports above, and no code in
    /// this file calls it.
    /// </summary>
    protected void Execute()
    {
    }
}
