using ZenroRo.Core.Tools.Collections;

namespace ZenroRo.Elite.TotalClient.Abstractions.Identity;

/// <summary>
/// Represents a user in our system.
/// </summary>
public record IdentityUserDTO
{
    /// <summary>
    /// An empty user, which the identity service hands back when no user has the ID asked for.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
    public IdentityUserDTO()
    {
        Id = string.Empty;
    }

    /// <summary>
    /// The user ID.
    /// </summary>
    public required string Id { get; init; }

    /// <summary>
    /// The user name.
    /// </summary>
    public required string? UserName { get; init; }

    /// <summary>
    /// The users email.
    /// </summary>
    public required string? Email { get; init; }

    /// <summary>
    /// Wether the user's email was confirmed.
    /// </summary>
    public required bool EmailConfirmed { get; init; }

    /// <summary>
    /// The users phone number.
    /// </summary>
    public required string? PhoneNumber { get; init; }

    /// <summary>
    /// Whether lockout is enabled.
    /// </summary>
    public required bool LockoutEnabled { get; init; }

    /// <summary>
    /// The number of login failures.
    /// </summary>
    public required int AccessFailedCount { get; init; }

    /// <summary>
    /// When the lockout ends.
    /// </summary>
    public required DateTimeOffset? LockoutEnd { get; init; }

    /// <summary>
    /// Roles assigned to the user.
    /// </summary>
    public required ValueList<string> Roles { get; init; } = new();
}
