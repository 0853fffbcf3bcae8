using ZALNOTOR.UI.Components.Components.ECMLogs;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace ZALNOTOR.UI.Pages.Pages.Application.Pages.ECMLogs
{
    [Route("/ECM/Logs/Overview")]
    [Route("/ECM/Logs")]
    [Authorize("Read")]
    public partial class LogsOverview : ComponentBase
    {
    }
}
