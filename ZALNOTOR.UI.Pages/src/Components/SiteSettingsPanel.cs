using ZALNOTOR.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.UI.Pages.Components;

/// <summary>
/// Side panel with the browser's own settings: theme, and the preferences kept in
/// <see cref="CEGlobalState"/>.
/// </summary>
public class SiteSettingsPanel : ComponentBase, IDialogContentComponent<object?>
{
    [Inject]
    private CEGlobalState CEGlobalState { get; set; } = default!;

    [Parameter]
    public object? Content { get; set; }

    private DesignThemeModes mode = DesignThemeModes.System;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FluentDesignTheme>(0);
        builder.AddComponentParameter(1, "StorageName", "theme");
        builder.AddComponentParameter(2, "Mode", mode);
        builder.AddComponentParameter(3, "ModeChanged", EventCallback.Factory.Create<DesignThemeModes>(this, value => mode = value));
        builder.CloseComponent();

        builder.OpenComponent<FluentStack>(4);
        builder.AddComponentParameter(5, "Orientation", Orientation.Vertical);
        builder.AddComponentParameter(6, "ChildContent", (RenderFragment)(stack =>
        {
            stack.OpenComponent<FluentSelect<DesignThemeModes>>(0);
            stack.AddComponentParameter(1, "Label", "Theme");
            stack.AddComponentParameter(2, "Items", Enum.GetValues<DesignThemeModes>());
            stack.AddComponentParameter(3, "SelectedOption", mode);
            stack.AddComponentParameter(4, "SelectedOptionChanged", EventCallback.Factory.Create<DesignThemeModes>(this, value => mode = value));
            stack.CloseComponent();

            AddSwitch(stack, 10, "Show UUIDs", CEGlobalState.ShowUUID, CEGlobalState.SetShowUUIDAsync);
            AddSwitch(stack, 11, "Show console log", CEGlobalState.ShowConsoleLog, CEGlobalState.SetShowConsoleLogAsync);
            AddSwitch(stack, 12, "Show help list", CEGlobalState.ShowHelpList, CEGlobalState.SetShowHelpListAsync);
            AddNumber(stack, 13, "Items per page", CEGlobalState.ItemsPerPage, CEGlobalState.SetItemsPerPageAsync);
            AddNumber(stack, 14, "Concurrent remote tasks", CEGlobalState.ConcurrentRemoteTasks, CEGlobalState.SetConcurrentRemoteTasksAsync);

            stack.OpenComponent<FluentButton>(20);
            stack.AddComponentParameter(21, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CEGlobalState.ResetAsync));
            stack.AddComponentParameter(22, "ChildContent", (RenderFragment)(b => b.AddContent(0, "Reset to defaults")));
            stack.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void AddSwitch(RenderTreeBuilder builder, int sequence, string label, bool value, Func<bool, Task> setAsync)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<FluentSwitch>(0);
        builder.AddComponentParameter(1, "Label", label);
        builder.AddComponentParameter(2, "Value", value);
        builder.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<bool>(this, setAsync));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private void AddNumber(RenderTreeBuilder builder, int sequence, string label, int value, Func<int, Task> setAsync)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<FluentNumberField<int>>(0);
        builder.AddComponentParameter(1, "Label", label);
        builder.AddComponentParameter(2, "Value", value);
        builder.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<int>(this, setAsync));
        builder.CloseComponent();
        builder.CloseRegion();
    }
}
