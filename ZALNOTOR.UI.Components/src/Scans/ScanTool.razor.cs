/*
 * Scans a single IP address or hostname for a list of ports and offers to register the devices it
 * finds. The component edits one form model through an EditContext, where field-change handlers
 * add their own validation messages. A validated scan asks the scanning service which of the
 * parsed ports have SSH open, then matches those ports against known devices at the same address
 * to build "found" and "not found" result lists. Register actions send one request per port group
 * and then rerun the scan so the Register/Reregister states refresh. The markup is built by hand
 * in BuildRenderTree and its helper fragments.
 */
using ZenroRo.Core.Tools.Validation;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using ZenroRo.Elite.TotalClient.Abstractions.NotificationV2;
using ZenroRo.Elite.TotalClient.Abstractions.ScannerV2;
using ZenroRo.FluentUI.Common;
using ZenroRo.Identity.Abstraction;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.FluentUI.AspNetCore.Components;
using FilledSize16 = Microsoft.FluentUI.AspNetCore.Components.Icons.Filled.Size16;
using static Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size16;
using Color = Microsoft.FluentUI.AspNetCore.Components.Color;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components.Forms;
using System.Net;
using Microsoft.Extensions.Logging;
using Microsoft.AspNetCore.Components.Web;

namespace ZALNOTOR.UI.Components.Components.Scans;

public class ScanTool : ComponentBase, IDisposable, IDialogContentComponent
{
    [Parameter]
    public string IPAddress { get; set; } = string.Empty;

    [Parameter]
    public Orientation Orientation { get; set; } = Orientation.Vertical;

    /// <summary>
    /// Form model shared by the text fields, the EditContext and the scan; the EditContext is
    /// created over this exact instance, so the fields mutate it in place.
    /// </summary>
    [SupplyParameterFromForm]
    private ScanInformationModel Input { get; set; } = new ScanInformationModel();
    /// <summary>
    /// Created once in OnInitialized and set to null in Dispose; while it is null,
    /// ScanForDevicesAsync does nothing because its validation gate yields false.
    /// </summary>
    private EditContext? editContext;
    /// <summary>
    /// Holds the custom IP and port messages added by HandleFieldChanged. EditContext.Validate
    /// counts them too, so a stored message blocks the scan.
    /// </summary>
    private ValidationMessageStore? messageStore;

    [Inject]
    private IScanningServiceV2 ScanningService { get; set; }

    [Inject]
    private IDeviceServiceV2 DeviceService { get; set; }

    [Inject]
    private IEliteNavigationService NavigationService { get; set; }

    [Inject]
    private INotificationServiceV2 Notifications { get; set; }

    [Inject]
    private ILogger<ScanTool> Logger { get; set; }

    [Parameter]
    public string? Ports { get; set; }

    /// <summary>
    /// Ports with SSH open from the last scan; the results card is rendered only while this is
    /// non-empty.
    /// </summary>
    private PortFound[] PortsFound = Array.Empty<PortFound>();

    /// <summary>
    /// Requested ports that were not reported open, shown in a second card when non-empty.
    /// </summary>
    private PortNotFound[] PortsNotFound = Array.Empty<PortNotFound>();

    /// <summary>
    /// Drives the Loading state of the Scan button; raised before the service calls and cleared in
    /// the scan's finally block.
    /// </summary>
    private bool scanLoading = false;
    /// <summary>
    /// Drives the Loading state of the Register All button and every per-row register button at
    /// once.
    /// </summary>
    private bool registerLoading = false;

    private string ipInput => $"{Input.IPAddress}" ?? string.Empty;

    /// <summary>
    /// A null IPAddress parameter leaves the model untouched. A null Ports parameter fills the
    /// field from the service defaults instead; for example defaults 22 and 2222 become "22, 2222".
    /// </summary>
    protected override void OnParametersSet()
    {
        if (IPAddress is not null)
        {
            Input.IPAddress = IPAddress;
        }

        if (Ports is not null)
        {
            Input.Ports = Ports;
        }
        else
        {
            var ports = ScanningService.GetDefaultPorts();
            Input.Ports = string.Join(", ", ports);
        }

        base.OnParametersSet();
    }

    /// <summary>
    /// Wires the field-change handler before any edits can arrive, so each change to the two inputs
    /// is checked by HandleFieldChanged.
    /// </summary>
    protected override void OnInitialized()
    {
        editContext = new(Input);
        editContext.OnFieldChanged += HandleFieldChanged;
        messageStore = new(editContext);

        base.OnInitialized();
    }

    /// <summary>
    /// Runs after each field change reported to the EditContext. Each branch first clears that
    /// field's old message, so only the latest value's problems are shown.
    /// </summary>
    private void HandleFieldChanged(object? sender, FieldChangedEventArgs e)
    {
        if (e.FieldIdentifier.FieldName == nameof(Input.IPAddress))
        {
            messageStore?.Clear(() => Input.IPAddress);
            var val = (ScanInformationModel)e.FieldIdentifier.Model;
            if (!FormatValidation.IsValidIpAddressOrHostname(val.IPAddress))
            {
                messageStore?.Add(() => Input.IPAddress, "Invalid IP Address or Hostname");
            }
        }

        if (e.FieldIdentifier.FieldName == nameof(Input.Ports))
        {
            messageStore?.Clear(() => Input.Ports);
            var val = (ScanInformationModel)e.FieldIdentifier.Model;
            // Each invalid entry is wrapped in quotes; if the validator returned abc and 70000,
            // the message starts with "abc","70000" followed by the usage hint.
            var invalidports = FormatValidation.GetInvalidPorts(val.Ports).Select(x => "\"" + x + "\"");
            if (invalidports.Any())
            {
                messageStore?.Add(() => Input.Ports, $"{string.Join(",", invalidports)} are Invalid Port Format. Enter Ports in comma separated list (1234, 3245, ...) Ports can be from 0-65535");
            }
        }
    }

    /// <summary>
    /// Click handler for the Scan button; the mouse arguments are not used.
    /// </summary>
    private async Task OnSubmitClickedAsync(MouseEventArgs b)
    {
        await ScanForDevicesAsync();
    }

    /// <summary>
    /// Skipped entirely unless Validate reports no messages, which covers both the data-annotation
    /// results and the custom store.
    /// </summary>
    private async Task ScanForDevicesAsync()
    {
        if (editContext?.Validate() ?? false)
        {
            try
            {
                // Old results are cleared and the spinner is shown before the slow calls, so stale
                // rows never sit beside a running scan.
                PortsFound = Array.Empty<PortFound>();
                PortsNotFound = Array.Empty<PortNotFound>();
                scanLoading = true;
                await InvokeAsync(StateHasChanged);

                // All known devices are fetched so open ports can be matched to devices already
                // registered at this address.
                var devices = await this.DeviceService.GetDevicesAsync(CancellationToken.None);
                var ip = Input.IPAddress ?? string.Empty;

                var ports = GetPorts();

                var scanResult = await ScanningService.ScanAsync(ip, ports, 20, CancellationToken.None);

                // Groups the UUIDs of devices at the scanned address by their ENet port. Looking
                // up a missing port gives an empty sequence, so FirstOrDefault yields null there;
                // if several devices share a port, only the first UUID is used.
                var map = devices.Where(x => x.ENet.IPAddress == scanResult.IPAddress).ToLookup(x => x.ENet.Port, x => x.DeviceUUID);

                PortsFound = scanResult.PortsSSHOpened.Select(x =>
                {
                    Icon icon = new AddCircle();
                    string text = "Register";
                    var href = string.Empty;
                    var deviceID = map[x].FirstOrDefault();
                    var appearance = Appearance.Accent;
                    // A matched device turns the row into a neutral "Reregister" action with a
                    // details link; unmatched ports keep the accent "Register" action with no
                    // link.
                    if (deviceID is not null)
                    {
                        href = NavigationService.GetAreaDetails("Displays", deviceID);
                        text = "Reregister";
                        icon = new ArrowClockwise();
                        appearance = Appearance.Neutral;
                    }

                    return new PortFound(x, scanResult.IPAddress, text, href, icon, scanResult.PhysicalAddress, appearance);
                }).OrderBy(x => x.Port).ToArray();

                // Except also removes duplicates, so a requested port repeated in the input shows
                // once here; both lists are sorted by port number.
                PortsNotFound = scanResult.TargetPorts.Except(scanResult.PortsSSHOpened).Select(x => new PortNotFound(x, scanResult.IPAddress)).OrderBy(x => x.Port).ToArray();
            }
            catch (Exception ex)
            {
                await this.Notifications.PushNotificationAsync("An error occurred during the scan", MessageTypes.Error, CancellationToken.None);
                Logger.LogError(ex, "An error occurred during the scan");
            }
            finally 
            {
                scanLoading = false;
                await InvokeAsync(StateHasChanged);
            }
        }
    }

    /// <summary>
    /// Registers the single row whose button was clicked.
    /// </summary>
    private async Task OnRegisterClickedAsync(MouseEventArgs b, PortFound port)
    {
        await RegisterDevicesAsync(new[] { port });
    }

    /// <summary>
    /// Passes the current PortsFound array. The rescan at the end of registration assigns a new
    /// array, which leaves the one being processed unchanged.
    /// </summary>
    private async Task OnRegisterAllClickedAsync(MouseEventArgs b)
    {
        await RegisterDevicesAsync(PortsFound);
    }

    /// <summary>
    /// Groups rows by port, address and physical address, so each group becomes one request. Since
    /// the port is part of the key, a group usually holds one port.
    /// </summary>
    private async Task RegisterDevicesAsync(PortFound[] portinfos)
    {
        try
        {
            registerLoading = true;
            InvokeAsync(StateHasChanged);

            var portinfobatches = portinfos.GroupBy(x => new { x.Port, x.IPAddress, x.PhysicalAdress });

            foreach (var portinfobatch in portinfobatches)
            {
                var requests = new[] {new ScanRegisterDeviceRequestDTOV2()
                {
                    IPAddress = portinfobatch.Key.IPAddress,
                    PortsSSHOpened = portinfobatch.Select(x => x.Port).ToArray(),
                    PhysicalAddress = portinfobatch.Key.PhysicalAdress
                } };
                try
                {
                    // The timeout scales with the ports in the request: ten seconds per port, so a
                    // one-port batch gets ten seconds and a three-port batch thirty.
                    var lenght = requests.Sum(x=> x.PortsSSHOpened.Length);
                    var cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(10 * lenght));
                    await ScanningService.RegisterDevicesAsync(requests, cancellationTokenSource.Token);
                }
                catch (OperationCanceledException)
                {
                    await this.Notifications.PushNotificationAsync($"Registering devices timed out {portinfobatch.Key}", MessageTypes.Error, CancellationToken.None);
                }
                catch (Exception ex)
                {
                    var portstext = string.Join(",", portinfobatch.Select(x => x.Port).ToArray());
                    await this.Notifications.PushNotificationAsync($"An error occurred during the registe {portstext}", MessageTypes.Error, CancellationToken.None);
                    Logger.LogError(ex, "An error occurred during the register");
                }
            }
        }
        catch (Exception e)
        {
            Logger.LogError(e, "An error occurred during the register");
            throw;
        }
        finally
        {
            // The flag is cleared before rescanning, so the refreshed results render with the
            // register buttons idle. The rescan only runs its body if the form still validates.
            registerLoading = false;
            await this.ScanForDevicesAsync();
        }
    }

    /// <summary>
    /// Sets the model directly, without telling the EditContext, so HandleFieldChanged does not run
    /// and any existing message for the field stays until the next edit.
    /// </summary>
    private void ClearIpAddress()
    {
        Input.IPAddress = string.Empty;
    }

    private void ClearPorts()
    {
        Input.Ports = string.Empty;
    }

    /// <summary>
    /// Takes every run of digits as a port and ignores all separators. For example "22, 2222;
    /// 70000" gives 22 and 2222, because 70000 does not fit a ushort. Duplicates are kept, "-5"
    /// gives 5, and empty input gives an empty array.
    /// </summary>
    private ushort[] GetPorts()
    {
        var regex = new System.Text.RegularExpressions.Regex(@"\d+"); ;
        var matches = regex.Matches(Input.Ports ?? string.Empty);
        var ports = new List<ushort>();
        foreach (System.Text.RegularExpressions.Match match in matches)
        {
            if (ushort.TryParse(match.Value, out var port))
            {
                ports.Add(port);
            }
        }

        return ports.ToArray();
    }

    /// <summary>
    /// Unsubscribes the handler and drops the context. Any later scan call then fails its
    /// validation gate and does nothing.
    /// </summary>
    public void Dispose()
    {
        if (editContext is not null)
        {
            editContext.OnFieldChanged -= HandleFieldChanged;
            editContext = null;
        }
    }

    /// <summary>
    /// Outer layout: a heading, a help line, and a FluentStack whose direction comes from the
    /// Orientation parameter.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "scan-page");
        builder.AddMarkupContent(2, "<h3>Manual Scan</h3>");
        builder.AddMarkupContent(3, "<p>Enter IP Address and Port(s) to scan for Elite Displays on an ENET Device.</p>");
        builder.OpenComponent<FluentStack>(4);
        builder.AddComponentParameter(5, "Orientation", Orientation);
        builder.AddComponentParameter(6, "HorizontalAlignment", HorizontalAlignment.Center);
        builder.AddAttribute(7, "ChildContent", (RenderFragment)BuildStackContent);
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// The EditForm is given the existing EditContext rather than a model, so the custom message
    /// store and the field-change handler apply to its inputs. Each result card appears only when
    /// its array has entries.
    /// </summary>
    private void BuildStackContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.OpenComponent<EditForm>(1);
        builder.AddComponentParameter(2, "EditContext", editContext);
        builder.AddComponentParameter(3, "class", "scan-form");
        // The EditContext argument passed to the fragment is ignored, because the form content
        // reads the component's own fields.
        builder.AddAttribute(4, "ChildContent", (RenderFragment<EditContext>)(context => BuildFormContent));
        builder.CloseComponent();
        builder.CloseElement();

        if (PortsFound.Any())
        {
            builder.OpenElement(5, "div");
            builder.OpenComponent<FluentCard>(6);
            builder.AddComponentParameter(7, "Class", "scan-results");
            builder.AddAttribute(8, "ChildContent", (RenderFragment)BuildPortsFoundContent);
            builder.CloseComponent();
            builder.CloseElement();
        }

        if (PortsNotFound.Any())
        {
            builder.OpenElement(9, "div");
            builder.OpenComponent<FluentCard>(10);
            builder.AddComponentParameter(11, "Class", "scan-results");
            builder.AddAttribute(12, "ChildContent", (RenderFragment)BuildPortsNotFoundContent);
            builder.CloseComponent();
            builder.CloseElement();
        }
    }

    /// <summary>
    /// DataAnnotationsValidator adds attribute-based checks alongside the custom store, and
    /// ValidationSummary lists messages from both.
    /// </summary>
    private void BuildFormContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DataAnnotationsValidator>(0);
        builder.CloseComponent();
        builder.OpenComponent<ValidationSummary>(1);
        builder.CloseComponent();
        builder.OpenComponent<FluentCard>(2);
        builder.AddComponentParameter(3, "Class", "fluent-card");
        builder.AddAttribute(4, "ChildContent", (RenderFragment)BuildInputFields);
        builder.CloseComponent();
    }

    /// <summary>
    /// Each text field gets Value, ValueChanged and ValueExpression. The expression identifies the
    /// model property, so edits are reported to the cascaded EditContext for that field, and that
    /// is what triggers HandleFieldChanged.
    /// </summary>
    private void BuildInputFields(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FluentTextField>(0);
        builder.AddComponentParameter(1, "Label", "IP Address or Hostname");
        builder.AddComponentParameter(2, "Value", Input.IPAddress);
        builder.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Input.IPAddress = value));
        builder.AddComponentParameter(4, "ValueExpression", (Expression<Func<string>>)(() => Input.IPAddress));
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<FluentIcon<Dismiss>>(0);
            content.AddComponentParameter(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearIpAddress));
            content.AddComponentParameter(2, "Value", new Dismiss());
            content.AddComponentParameter(3, "Slot", "end");
            content.CloseComponent();
        }));
        builder.CloseComponent();
        // Shows only the messages tied to Input.IPAddress, including the custom hostname message.
        builder.OpenComponent<ValidationMessage<string>>(6);
        builder.AddComponentParameter(7, "For", (Expression<Func<string>>)(() => Input.IPAddress));
        builder.CloseComponent();

        builder.OpenComponent<FluentTextField>(8);
        builder.AddComponentParameter(9, "Label", "Port(s)");
        builder.AddComponentParameter(10, "Value", Input.Ports);
        builder.AddComponentParameter(11, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Input.Ports = value));
        builder.AddComponentParameter(12, "ValueExpression", (Expression<Func<string>>)(() => Input.Ports));
        builder.AddAttribute(13, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<FluentIcon<Dismiss>>(0);
            content.AddComponentParameter(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearPorts));
            content.AddComponentParameter(2, "Value", new Dismiss());
            content.AddComponentParameter(3, "Slot", "end");
            content.CloseComponent();
        }));
        builder.CloseComponent();
        builder.OpenComponent<ValidationMessage<string>>(14);
        builder.AddComponentParameter(15, "For", (Expression<Func<string>>)(() => Input.Ports));
        builder.CloseComponent();

        // The Scan button shows a spinner while scanLoading is true.
        builder.OpenComponent<FluentButton>(16);
        builder.AddComponentParameter(17, "Appearance", Appearance.Accent);
        builder.AddComponentParameter(18, "Loading", scanLoading);
        builder.AddComponentParameter(19, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSubmitClickedAsync));
        builder.AddAttribute(20, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Scan")));
        builder.CloseComponent();
    }

    /// <summary>
    /// Found-ports card: a count label, a Register All button and a single-column grid with one row
    /// per open port.
    /// </summary>
    private void BuildPortsFoundContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FluentLabel>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(label =>
        {
            label.OpenElement(0, "b");
            label.AddContent(1, $"{PortsFound.Length} devices found at the following ports:");
            label.CloseElement();
        }));
        builder.CloseComponent();

        builder.OpenComponent<FluentButton>(2);
        builder.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnRegisterAllClickedAsync));
        builder.AddComponentParameter(4, "Loading", registerLoading);
        builder.AddComponentParameter(5, "Class", "margin-top");
        builder.AddComponentParameter(6, "Appearance", Appearance.Accent);
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Register All Devices")));
        builder.CloseComponent();

        builder.OpenComponent<FluentDataGrid<PortFound>>(8);
        builder.AddComponentParameter(9, "Items", PortsFound.AsQueryable());
        builder.AddAttribute(10, "ChildContent", (RenderFragment)(grid =>
        {
            grid.OpenComponent<TemplateColumn<PortFound>>(0);
            grid.AddComponentParameter(1, "Class", "row-space-between");
            grid.AddAttribute(2, "ChildContent", (RenderFragment<PortFound>)(port => row => BuildPortFoundRow(row, port)));
            grid.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Each row shows a success checkmark with the port number on the left and the action buttons
    /// aligned right.
    /// </summary>
    private void BuildPortFoundRow(RenderTreeBuilder builder, PortFound port)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "center-column");
        builder.OpenComponent<FluentIcon<Icon>>(2);
        builder.AddComponentParameter(3, "Value", new Checkmark().WithColor(Color.Success));
        builder.AddComponentParameter(4, "Class", "icon-spacing");
        builder.CloseComponent();
        builder.AddContent(5, " ");
        builder.AddContent(6, port.Port);
        builder.CloseElement();

        builder.OpenComponent<FluentStack>(7);
        builder.AddComponentParameter(8, "Orientation", Orientation.Horizontal);
        builder.AddComponentParameter(9, "HorizontalAlignment", HorizontalAlignment.End);
        builder.AddComponentParameter(10, "VerticalAlignment", VerticalAlignment.Center);
        builder.AddAttribute(11, "ChildContent", (RenderFragment)(actions => BuildPortFoundActions(actions, port)));
        builder.CloseComponent();
    }

    /// <summary>
    /// The register button is a FluentSecureButton given a policy name, and it uses the icon, text
    /// and appearance chosen during the scan. A details link appears only for ports matched to a
    /// known device; otherwise a disabled Details button keeps the layout the same.
    /// </summary>
    private void BuildPortFoundActions(RenderTreeBuilder builder, PortFound port)
    {
        builder.OpenComponent<FluentSecureButton>(0);
        builder.AddComponentParameter(1, "Policy", "Maintenance and Troubleshooting");
        builder.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, args => OnRegisterClickedAsync(args, port)));
        builder.AddComponentParameter(3, "IconStart", port.RegIcon);
        builder.AddComponentParameter(4, "Loading", registerLoading);
        builder.AddComponentParameter(5, "Appearance", port.RegAppearance);
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(content => content.AddContent(0, port.RegistrationText)));
        builder.CloseComponent();

        if (!string.IsNullOrEmpty(port.HrefDetails))
        {
            builder.OpenComponent<FluentAnchor>(7);
            builder.AddComponentParameter(8, "Href", port.HrefDetails);
            builder.AddComponentParameter(9, "Appearance", Appearance.Accent);
            builder.AddAttribute(10, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<FluentIcon<FilledSize16.ContentView>>(0);
                content.AddComponentParameter(1, "Value", new FilledSize16.ContentView());
                content.AddComponentParameter(2, "Color", Color.Lightweight);
                content.AddComponentParameter(3, "Slot", "start");
                content.CloseComponent();
                content.AddContent(4, "Details");
            }));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<FluentButton>(11);
            builder.AddComponentParameter(12, "Disabled", true);
            builder.AddComponentParameter(13, "IconStart", new ContentView());
            builder.AddComponentParameter(14, "Appearance", Appearance.Accent);
            builder.AddAttribute(15, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Details")));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Not-found card: a grid with one titled column listing each port that was requested but not
    /// reported open.
    /// </summary>
    private void BuildPortsNotFoundContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FluentDataGrid<PortNotFound>>(0);
        builder.AddComponentParameter(1, "Items", PortsNotFound.AsQueryable());
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(grid =>
        {
            grid.OpenComponent<TemplateColumn<PortNotFound>>(0);
            grid.AddComponentParameter(1, "Title", "No devices found at the following ports:");
            grid.AddAttribute(2, "ChildContent", (RenderFragment<PortNotFound>)(port => cell =>
            {
                cell.OpenElement(0, "span");
                cell.AddAttribute(1, "class", "center-column");
                cell.AddContent(2, port.Port);
                cell.CloseElement();
            }));
            grid.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// One row of scan results. Register text, icon and appearance are fixed when the scan builds
    /// the row, and HrefDetails is empty unless the port matched a registered device.
    /// </summary>
    private record PortFound(ushort Port, string IPAddress, string RegistrationText, string HrefDetails, Icon RegIcon, string PhysicalAdress, Appearance RegAppearance);
    /// <summary>
    /// A requested port that was not reported open, together with the address that was scanned.
    /// </summary>
    private record PortNotFound(ushort Port, string IPAddress);
}
