namespace ZenroRo.Core.Tools.Validation;

using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Net;

public static class FormatValidation
{
    // Compiled regular expression template for performance reasons
    static readonly Regex customerIdPattern = new Regex(@"^[a-zA-Z0-9]{30}$", RegexOptions.Compiled);

    /// <summary>
    /// Validates the format of the customer ID.
    /// </summary>
    /// <param name="customerId">The customer ID to validate.</param>
    /// <returns><c>true</c> if the customer ID is valid; otherwise, <c>false</c>.</returns>
    public static bool ValidCustomerIdPattern(string customerId) => customerIdPattern.IsMatch(customerId ?? string.Empty);

	/// <summary>
	/// IP literals, including IPv6 with colons, are accepted before the hostname rules, which would
	/// reject them.
	/// </summary>
	public static bool IsValidIpAddressOrHostname(string input) => IPAddress.TryParse(input, out _) || IsValidHostname(input);

    public static bool IsValidHostname(string hostname)
    {
        if (string.IsNullOrEmpty(hostname) || hostname.Length > 253)  // DNS hostname length limit is 253 characters
            return false;

        var hostnamePattern = @"^(?!-)[A-Za-z0-9-]{1,63}(?<!-)$";  // Validation for each label in the hostname

        // Split by '.' and validate each part
        foreach (var part in hostname.Split('.'))
        {
            // Split keeps empty parts, so a leading, trailing or doubled dot fails on Length == 0,
            // including a name ending in '.'.
            if (part.Length == 0 || part.Length > 63 || !Regex.IsMatch(part, hostnamePattern))
                return false;
        }

        return true;
    }


    /// <summary>
    /// Returns the tokens that are not ports 1–65535, e.g. "80, 0;abc 70000" gives "0", "abc" and
    /// "70000". Null input is not accepted.
    /// </summary>
    public static string[] GetInvalidPorts(string ports)
    {
        var invalidPorts = new List<string>();
        var delimiters = new[] { ',', ' ', ';' };

        var individualPorts = ports.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);

        foreach (var port in individualPorts)
        {
            if (!ushort.TryParse(port, out var result) || result == 0)
            {
                invalidPorts.Add(port);
            }
        }

        return invalidPorts.ToArray();
    }

}
