/*
 * Declares identity user management: lookups by ID or by name, which may return null, listing
 * users, adding and removing roles, and deleting one user or many. It also covers creating,
 * updating, changing a password and toggling a lock. GetRedirAccountAsync takes no cancellation
 * token.
 */
namespace ZenroRo.Elite.TotalClient.Abstractions.Identity;

public interface IIdentityInformationService
{
    Task<IdentityUserDTO?> GetIdentityUserOrDefaultAsync(string id, CancellationToken cancellationToken = default);
    Task<IdentityUserDTO?> GetIdentityUserOrDefaultByNameAsync(string name, CancellationToken cancellationToken = default);
    Task<IdentityUserDTO[]> GetIdentityUsersAsync(CancellationToken cancellationToken = default);
    Task<RedirAccountDTO> GetRedirAccountAsync();
    Task AddRoleAsync(string userID, string role, CancellationToken cancellationToken = default);
    Task RemoveRoleAsync(string userID, string role, CancellationToken cancellationToken = default);
    Task DeleteUserAsync(string userID, CancellationToken cancellationToken = default);
    Task DeleteUsersAsync(string[] userIDs, CancellationToken cancellationToken = default);
    /// <summary>
    /// The password is optional and comes after a required token, so a user can be created without
    /// a password.
    /// </summary>
    Task<IdentityUserDTO> CreateUserAsync(string userName, string userEmail, CancellationToken cancellationToken, string? password = null);
    Task<IdentityUserDTO> UpdateUserAsyncA(string userID, Action<IIDUserUpdateV2a> updateaction, CancellationToken cancellationToken = default);
    Task<IdentityUserDTO> UpdateUserPasswordAsync(string userID, string password, CancellationToken cancellationToken = default);
    Task<IdentityUserDTO> ToggleUserLockAsync(string userID, bool lockState, CancellationToken cancellationToken = default);
}
