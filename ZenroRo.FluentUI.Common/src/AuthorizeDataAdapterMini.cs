using Microsoft.AspNetCore.Authorization;

namespace ZenroRo.FluentUI.Common;

/// <summary>
/// The policy and roles that a secure control asks for, in the form that
/// <see cref="AuthorizationPolicy.CombineAsync(IAuthorizationPolicyProvider, IEnumerable{IAuthorizeData})"/> reads.
/// </summary>
public class AuthorizeDataAdapterMini : IAuthorizeData
{
    public string? Policy { get; set; }

    public string? Roles { get; set; }

    public string? AuthenticationSchemes { get; set; }
}
