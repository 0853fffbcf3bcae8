namespace ZenroRo.Identity.Abstraction;

/// <summary>
/// Seeds, resets and backs up the security and device-model databases; used by the host's sign-in
/// and by the control panel.
/// </summary>
public interface IIdentityInformationControlPanelServiceV2
{
    bool IsDefaultUserPassword(string userEmail, string password);

    (string email, string password, string[] roles) GetAdminUser();

    Task<bool> TryAndCreateDefaultAllRolesAndUsersAsync(CancellationToken cancellationToken);

    Task<bool> TryAndCreateDefaultRolesAndUsersAsync((string email, string password, string[] roles)[] users, CancellationToken cancellationToken);

    Task ResetCreateAdminAsync();

    Task ResetSecurityDBAsync(CancellationToken cancellationToken);

    Task ResetECMDBAsync(CancellationToken cancellationToken);

    Task<List<UserDTO>> GetUsersAsync();

    Task BackupSecurityDBAsync(string destinationPath);

    Task BackupDeviceModelDBAsync(string destinationPath);
}
