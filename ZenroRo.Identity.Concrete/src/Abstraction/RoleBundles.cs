namespace ZenroRo.Identity.Abstraction;

/// <summary>
/// A named set of roles that the user screens offer as one choice.
/// </summary>
public record RoleBundle(string Name, string Description, IEnumerable<string> Roles);

/// <summary>
/// The role sets offered when a user is added or edited.
/// </summary>
public static class RoleBundles
{
    public static RoleBundle None { get; } = new("None", "No access.", []);

    public static IReadOnlyList<RoleBundle> All_ExceptNone { get; } =
    [
        new("Administrator", "Everything, including users.", [WellKnownRoles.Admin]),
        new("Technician", "Displays, networks and background jobs.", [WellKnownRoles.Maintenance, WellKnownRoles.ViewBackgroundJobs]),
        new("Publisher", "Edits design libraries and publishes them.", [WellKnownRoles.DesignEditingLocal, WellKnownRoles.DesignEditingPublishing]),
        new("Editor", "Edits design libraries on the ECM.", [WellKnownRoles.DesignEditingLocal, WellKnownRoles.Write]),
    ];

    /// <summary>
    /// The name of the bundle that holds exactly these roles, "None" for no roles, else "Custom".
    /// </summary>
    public static string GetBundleName(List<string> roles)
    {
        if (roles.Count == 0)
        {
            return None.Name;
        }
        var bundle = All_ExceptNone.FirstOrDefault(x => x.Roles.ToHashSet().SetEquals(roles));
        return bundle?.Name ?? "Custom";
    }
}
