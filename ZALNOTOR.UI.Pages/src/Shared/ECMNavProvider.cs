using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using Microsoft.AspNetCore.Components.Routing;
using Size20 = Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size20;

namespace ZALNOTOR.UI.Pages.Shared;

/// <summary>
/// A menu entry that links to one page.
/// </summary>
public record NavLinkItem : NavItem;

/// <summary>
/// A menu entry that opens to show the entries under it.
/// </summary>
public record NavGroupItem : NavItem
{
    public IReadOnlyList<NavItem> Items { get; init; } = [];
}

/// <summary>
/// The entries of the main menu, each with the policy a user needs to see it.
/// </summary>
public class ECMNavProvider(IEliteNavigationService navigation)
{
    public IReadOnlyList<NavItem> NavMenuItems { get; } =
    [
        new NavLinkItem { Title = "Home", Href = navigation.GetUriHome(), Match = NavLinkMatch.All, Icon = new Size20.Home() },
        new NavLinkItem { Title = "Design Libraries", Href = navigation.GetAreaOverview(URIAreas.DesignLibraries), Policy = "Read", Icon = new Size20.Library() },
        new NavLinkItem { Title = "Displays", Href = navigation.GetAreaOverview(URIAreas.DisplayDevice), Policy = "Read access for device screens", Icon = new Size20.Desktop() },
        new NavLinkItem { Title = "Groups", Href = navigation.GetAreaOverview(URIAreas.Groups), Policy = "Read access for device groups screens", Icon = new Size20.Group() },
        new NavLinkItem { Title = "ENETs", Href = navigation.GetAreaOverview(URIAreas.ENETDevices), Policy = "Read access for ENET screens", Icon = new Size20.Router() },
        new NavLinkItem { Title = "ElitePlus", Href = navigation.GetAreaOverview(URIAreas.ElitePlusSubscriptions), Policy = "Read access for subscription screens", Icon = new Size20.Cloud() },
        new NavGroupItem
        {
            Title = "Network",
            Policy = "Maintenance and Troubleshooting",
            Icon = new Size20.Globe(),
            Items =
            [
                new NavLinkItem { Title = "Networks", Href = navigation.GetAreaList(URIAreas.Networks), Policy = "Maintenance and Troubleshooting", Icon = new Size20.Globe() },
                new NavLinkItem { Title = "Discovery", Href = navigation.GetAreaList(URIAreas.Discovery), Policy = "Maintenance and Troubleshooting", Icon = new Size20.Search() },
                new NavLinkItem { Title = "Scans", Href = navigation.GetAreaHistoryList(URIAreas.ScanReports), Policy = "Maintenance and Troubleshooting", Icon = new Size20.DocumentSearch() },
                new NavLinkItem { Title = "Quick Setup", Href = navigation.GetQuickSetupWizard(), Policy = "Maintenance and Troubleshooting", Icon = new Size20.Wand() },
            ],
        },
        new NavLinkItem { Title = "Update Hardware", Href = navigation.GetUpdateHardwarePage(), Policy = "Maintenance and Troubleshooting", Icon = new Size20.ArrowSync() },
        new NavLinkItem { Title = "Notifications", Href = navigation.GetAreaOverview(URIAreas.Notifications), Policy = "Read", Icon = new Size20.Alert() },
        new NavLinkItem { Title = "Logs", Href = navigation.GetAreaOverview(URIAreas.Logs), Policy = "Read", Icon = new Size20.DocumentText() },
        new NavLinkItem { Title = "Background Jobs", Href = navigation.GetAreaOverview(URIAreas.Jobs), Policy = "Read Background Jobs", Icon = new Size20.Timer() },
        new NavLinkItem { Title = "Users", Href = navigation.GetAreaOverview(URIAreas.Users), Policy = "Admin", Icon = new Size20.People() },
        new NavLinkItem { Title = "Create Certificates", Href = $"/{URIAreas.Base}/{URIAreas.Advanced}/CreateCertificates", Policy = "Admin", Icon = new Size20.Certificate() },
        new NavLinkItem { Title = "What's New", Href = navigation.GetUriWhatsNew(), Icon = new Size20.Sparkle() },
        new NavLinkItem { Title = "Support", Href = navigation.GetUriSupportInfo(), Icon = new Size20.QuestionCircle() },
    ];
}
