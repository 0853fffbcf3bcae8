/*
 * Checks a password against ASP.NET Core Identity PasswordOptions and returns each rule it breaks
 * as a message, with an empty array meaning the password passes. After the empty check, every rule
 * runs, so one call can report several failures at once.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Identity;

namespace ZALNOTOR.UI.Components.Components.Users.Dialogs;

public class PasswordValidation
{
    private PasswordOptions _options;

    public PasswordValidation(PasswordOptions passwordOptions)
    {
        ArgumentNullException.ThrowIfNull(passwordOptions);

        _options = passwordOptions;
    }

    public string[] IsValid(string password)
    {
        var failures = new List<string>();

        // Password validation
        if (string.IsNullOrEmpty(password))
        {
            failures.Add("Password is required.");
            // A null or empty password returns this single message and skips the other checks.
            return failures.ToArray();
        }

        if (password.Length < _options.RequiredLength)
            failures.Add($"Password must be at least {_options.RequiredLength} characters long.");

        // Counts distinct characters; for example, "aabb" has 2, so it fails when
        // RequiredUniqueChars is 3.
        if (password.Distinct().Count() < _options.RequiredUniqueChars)
            failures.Add($"Password must contain at least {_options.RequiredUniqueChars} unique characters.");

        // These character classes cover ASCII letters only, so accented letters don't satisfy the
        // case rules.
        if (_options.RequireUppercase && !Regex.IsMatch(password, @"[A-Z]"))
            failures.Add("Password must contain at least one uppercase letter.");

        if (_options.RequireLowercase && !Regex.IsMatch(password, @"[a-z]"))
            failures.Add("Password must contain at least one lowercase letter.");

        if (_options.RequireDigit && !Regex.IsMatch(password, @"\d"))
            failures.Add("Password must contain at least one numeric digit.");

        // \W excludes the underscore, so the underscore is listed separately to count as a special
        // character.
        if (_options.RequireNonAlphanumeric && !Regex.IsMatch(password, @"[\W_]"))
            failures.Add("Password must contain at least one special character.");

        return failures.ToArray();
    }
}
