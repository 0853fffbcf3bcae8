/*
 * Contract for Fluent UI elements gated by policy, roles and resource, with a separate appearance,
 * icons and title used when locked.
 */
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZenroRo.FluentUI.Common;

public interface IFluentSecureElement
{
    Appearance AppearanceLocked { get; set; }
    Icon IconEndLocked { get; set; }
    Icon IconStartLocked { get; set; }
    string Policy { get; set; }
    object? Resource { get; set; }
    string Roles { get; set; }
    string TitleLocked { get; set; }
}
