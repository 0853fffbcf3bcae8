/*
 * Holds small Blazor pieces that are used alongside each other. CEDeviceStatusLabel renders a
 * Fluent label holding an icon, picked and coloured by device status, followed by the status name.
 * CEGlobalStateComponent asks the injected CEGlobalState to initialize once, after the component
 * first renders. DisplayElementDialogDTO carries a design UUID together with a message.
 */
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components.Extensions;
using Microsoft.FluentUI.AspNetCore.Components.Utilities;
using System.Collections.Concurrent;
using System.Linq.Expressions;
using Icons = Microsoft.FluentUI.AspNetCore.Components.Icons;

namespace ZALNOTOR.UI.Components.Components.Common;

public class CEDeviceStatusLabel : ComponentBase
{
    [Parameter] public DeviceStatusV2 Value { get; set; }

    /// <summary>
    /// The label's child content is RenderStatus, so the icon and text are built inside the label's
    /// own render fragment.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FluentLabel>(0);
        builder.AddComponentParameter(1, "Typo", Typography.Body);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)RenderStatus);
        builder.CloseComponent();
    }

    private void RenderStatus(RenderTreeBuilder builder)
    {
        switch (Value)
        {
            case DeviceStatusV2.Offline:
                RenderIcon(builder, 3, new Icons.Regular.Size20.CloudOff().WithColor(Color.Error));
                break;
            case DeviceStatusV2.Online:
                RenderIcon(builder, 5, new Icons.Regular.Size20.Cloud().WithColor(Color.Success));
                break;
            // Testing has no body of its own and falls through to the combined case below, so it
            // shares the warning icon.
            case DeviceStatusV2.Testing:
            // The passing states the remote service sets while it works on a device.
            case DeviceStatusV2.Maintenance or DeviceStatusV2.ScheduledMaintenance or DeviceStatusV2.Stale or DeviceStatusV2.Restarting
                or DeviceStatusV2.Uploading or DeviceStatusV2.UpgradingSoftware or DeviceStatusV2.Sleeping:
                RenderIcon(builder, 7, new Icons.Regular.Size20.CloudBeaker().WithColor(Color.Warning));
                break;
            default:
                // Any status not listed above throws here, which stops the label from rendering.
                throw new Exception($"Unknown Device Status {Value}");
        }

        // The status name is written after the icon; the leading spaces keep the text apart from
        // it.
        builder.AddContent(9, $"    {Value}");
    }

    /// <summary>
    /// Uses sequence for the icon and sequence + 1 for its Value parameter. Callers therefore pass
    /// 3, 5 and 7 so that each pair, and the text at 9, gets distinct sequence numbers.
    /// </summary>
    private static void RenderIcon(RenderTreeBuilder builder, int sequence, Icon icon)
    {
        builder.OpenComponent<FluentIcon<Icon>>(sequence);
        builder.AddComponentParameter(sequence + 1, "Value", icon);
        builder.CloseComponent();
    }
}


public class CEGlobalStateComponent : ComponentBase
{
    [Inject] private CEGlobalState CEGlobalState { get; set; } = null!;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // firstRender is true only on a component's first render, so InitializeStateAsync is
        // called once per component instance.
        if (firstRender)
        {
            await CEGlobalState.InitializeStateAsync();
        }
        await base.OnAfterRenderAsync(firstRender);
    }
}

public record DisplayElementDialogDTO
{
    public string DesignUUID { get; set; } = string.Empty;
    public MessageDTOV2 MessageDTOV2 { get; set; } = null!;
}
