namespace ZenroRo.Identity.Abstraction;

/// <summary>
/// A user of the security database with the names of its roles.
/// </summary>
public record UserDTO
{
    public string Id { get; init; } = string.Empty;

    public string UserName { get; init; } = string.Empty;

    public string Email { get; init; } = string.Empty;

    public string PhoneNumber { get; init; } = string.Empty;

    public string[] Roles { get; init; } = [];
}
