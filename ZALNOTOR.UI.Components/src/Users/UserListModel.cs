/*
 * Describes one user row for a data grid. Each property carries a ColumnOrdering attribute that
 * pairs a header label with a position from 1 to 9. Most properties are init-only, so they are
 * fixed once the object initializer runs, while Roles and LockoutEnd keep setters and can change
 * afterwards.
 */
using ZenroRo.Core.Tools.Collections;
using ZenroRo.Elite.TotalClient.Abstractions.Identity;
using ZenroRo.FluentUI.Common.DataGrid.ColumnLayouts;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.UI.Components.Components.Users;

public record UserListModel()
{
    [ColumnOrdering("ID", 1)]
    public string Id
    {
        get;

        init;
    } = null!;

    [ColumnOrdering("User Name", 2)]
    public string UserName
    {
        get;

        init;
    } = null!;

    [ColumnOrdering("Email", 3)]
    public string Email
    {
        get;

        init;
    } = null!;

    [ColumnOrdering("Email Confirmed", 4)]
    public bool EmailConfirmed
    {
        get;

        init;
    }

    [ColumnOrdering("Phone Number", 5)]
    public string PhoneNumber
    {
        get;

        init;
    } = null!;

    [ColumnOrdering("Locked", 6)]
    public bool LockoutEnabled
    {
        get;

        init;
    }

    /// <summary>
    /// Starts as an empty list rather than null, so a row built without roles still holds a usable
    /// list.
    /// </summary>
    [ColumnOrdering("Roles", 7)]
    public ValueList<string> Roles
    {
        get;
        set;
    } = [];

    [ColumnOrdering("Access Failed Count", 8)]
    public int AccessFailedCount
    {
        get;

        init;
    }

    [ColumnOrdering("Lockout End", 9)]
    public DateTimeOffset? LockoutEnd
    {
        get;
        set;
    }
}
