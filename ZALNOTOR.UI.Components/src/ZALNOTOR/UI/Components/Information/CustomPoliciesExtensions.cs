/*
 * Registers the app's named authorization policies on AuthorizationOptions, each one a role
 * requirement. When RequireRole gets several roles, a user passes by holding at least one of them,
 * so "Admin" alone satisfies every policy here except "No Access" and possibly "Read". Policies
 * are looked up by these exact name strings. Several policies have identical role sets but are
 * separate registrations, so editing one leaves the others unchanged.
 */
using ZenroRo.Identity.Abstraction;
using Microsoft.AspNetCore.Authorization;

namespace ZALNOTOR.UI.Components.Information
{
    public static class CustomPoliciesExtensions
    {
        public static void AddCustomPolicies(this AuthorizationOptions options)
        {
            options.AddPolicy("No Access", policy =>
            {
                // The role name is a new GUID string created each time this method runs. Only a
                // user assigned that exact generated string would pass.
                policy.RequireRole(Guid.NewGuid().ToString());
            });
            options.AddPolicy("Admin", policy =>
            {
                policy.RequireRole("Admin");
            });
            options.AddPolicy("Read", policy =>
            {
                // The role list comes from WellKnownRoles.AllRoles, and holding any one of those
                // roles passes.
                policy.RequireRole(WellKnownRoles.AllRoles);
            });
            options.AddPolicy("Maintenance and Troubleshooting", policy =>
            {
                policy.RequireRole("Admin", "Maintenance");
            });
            // Policy names the screens use: device operations, design edits and the discovery warning.
            options.AddPolicy("Manage device", policy =>
            {
                policy.RequireRole("Admin", "Maintenance");
            });
            options.AddPolicy("Create and Update Elite Designs", policy =>
            {
                policy.RequireRole("Design Editing Local", "Admin");
            });
            // The name is the literal text "WellKnownPolicies.Maintenance", dot included, so a
            // policy lookup must use that exact string.
            options.AddPolicy("WellKnownPolicies.Maintenance", policy =>
            {
                policy.RequireRole("Admin", "Maintenance");
            });
            options.AddPolicy("Publish designs to devices", policy =>
            {
                policy.RequireRole("Admin", "Design Editing Publishing");
            });
            options.AddPolicy("Content Management Locally", policy =>
            {
                policy.RequireRole("Design Editing Local", "Admin");
            });
            options.AddPolicy("Common Minimum Write", policy =>
            {
                // This is the broadest write policy, accepting any of four roles. It is the only
                // policy here that lists "Write".
                policy.RequireRole("Admin", "Design Editing Local", "Maintenance", "Write");
            });
            options.AddPolicy("Read Background Jobs", policy =>
            {
                policy.RequireRole("Admin", "View Background Jobs", "Maintenance");
            });

            options.AddPolicy("Read access for device screens", policy =>
            {
                policy.RequireRole("Admin", "Maintenance", "Design Editing Publishing");
            });
            options.AddPolicy("Write access on device screens", policy =>
            {
                policy.RequireRole("Admin", "Maintenance");
            });
            options.AddPolicy("Read access for device groups screens", policy =>
            {
                policy.RequireRole("Admin", "Maintenance", "Design Editing Publishing");
            });
            options.AddPolicy("Write access on device groups screens", policy =>
            {
                policy.RequireRole("Admin", "Maintenance");
            });
            options.AddPolicy("Read access for subscription screens", policy =>
            {
                policy.RequireRole("Admin", "Maintenance");
            });
            options.AddPolicy("Write access on subscription screens", policy =>
            {
                policy.RequireRole("Admin", "Maintenance");
            });
            options.AddPolicy("Read access for ENET screens", policy =>
            {
                policy.RequireRole("Admin", "Maintenance");
            });
            options.AddPolicy("Write access for ENET screens", policy =>
            {
                policy.RequireRole("Admin", "Maintenance");
            });
            options.AddPolicy("Manually send live data", policy =>
            {
                policy.RequireRole("Admin", "Maintenance", "Design Editing Publishing");
            });
            options.AddPolicy("Edit Background Images", policy =>
            {
                // It has the same single-role rule as the "Admin" policy but is registered under
                // its own name.
                policy.RequireRole("Admin");
            });

        }

    }
}
