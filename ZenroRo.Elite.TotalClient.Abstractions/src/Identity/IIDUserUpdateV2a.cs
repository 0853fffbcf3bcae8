/*
 * Write-only setters for a user's name, email and optional phone.
 */
namespace ZenroRo.Elite.TotalClient.Abstractions.Identity;

public interface IIDUserUpdateV2a
{
    string UserName { set; }
    string Email { set; }
    string? PhoneNumber { set; }
}
