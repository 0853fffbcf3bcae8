/*
 * Shows and hides a FluentDialog through a stored reference: OnOpen calls Show and OnClose calls
 * Hide, with no state of their own.
 */
using Microsoft.FluentUI.AspNetCore.Components;
using static Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size20;
using static Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size16;
using Microsoft.AspNetCore.Components;
namespace ZenroRo.FluentUI.Common.DataGrid.ColumnLayouts;

public partial class FluentColumnLayoutSettingButton : ComponentBase
{

    /// <summary>
    /// Starts as null, so it must be assigned before either handler runs.
    /// </summary>
    private FluentDialog _myFluentDialog = default!;

    private bool Hidden { get; set; } = true;

    private void OnOpen()
    {

        _myFluentDialog.Show();
    }
    private void OnClose()
    {

        _myFluentDialog.Hide();
    }
}
