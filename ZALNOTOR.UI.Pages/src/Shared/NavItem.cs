/*
 * Base shape for navigation entries, with a title, link, optional policy and tooltip, and an alert
 * flag. Match defaults to prefix matching and the icon to a regular 20-pixel document icon.
 */
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.FluentUI.AspNetCore.Components;
using static Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size20;

namespace ZALNOTOR.UI.Pages.Shared
{
    public abstract record NavItem
    {
        public string? Policy { get; init; }
        public string Title { get; init; } = string.Empty;
        public string? Href { get; init; }
        public bool Alert { get; init; }
        public string? Tooltip { get; init; }
        public NavLinkMatch Match { get; init; } = NavLinkMatch.Prefix;
        public Icon Icon { get; init; } = new Document();
    }
}
