namespace ZenroRo.Identity.Abstraction;

/// <summary>
/// A role the ECM knows, as the user screens list it.
/// </summary>
public record WellKnownRoleMetaData(string Name, string Description, int SortOrder);

/// <summary>
/// The roles that the authorization policies name; seeding creates each of them.
/// </summary>
public static class WellKnownRoles
{
    public const string Admin = "Admin";
    public const string Maintenance = "Maintenance";
    public const string DesignEditingPublishing = "Design Editing Publishing";
    public const string DesignEditingLocal = "Design Editing Local";
    public const string Write = "Write";
    public const string ViewBackgroundJobs = "View Background Jobs";

    public static IEnumerable<WellKnownRoleMetaData> Roles { get; } =
    [
        new(Admin, "Full access, including users and site settings.", 0),
        new(Maintenance, "Works displays, ENETs, networks and groups.", 1),
        new(DesignEditingPublishing, "Publishes design libraries to displays.", 2),
        new(DesignEditingLocal, "Edits design libraries on the ECM.", 3),
        new(Write, "Makes the smallest changes that need write access.", 4),
        new(ViewBackgroundJobs, "Reads the background jobs.", 5),
    ];

    public static string[] AllRoles { get; } = Roles.Select(x => x.Name).ToArray();
}
