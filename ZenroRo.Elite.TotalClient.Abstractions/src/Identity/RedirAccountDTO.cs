/*
 * Immutable record carrying five account-related URL strings, compared by value.
 */
namespace ZenroRo.Elite.TotalClient.Abstractions.Identity
{
    public record RedirAccountDTO(string LogOutURL, string LoginURL, string ChangePasswordURL, string RegisterURL, string ViewURL);
}
