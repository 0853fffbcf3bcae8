using System.ComponentModel;
using System.Reflection;

namespace ZenroRo.Elite.TotalClient.Abstractions.CommonV2;

/// <summary>
/// Provides helper methods for enum values.
/// </summary>
public static class CEEnumerations
{
    /// <summary>
    ///     A public static method that takes an enum value and returns the description of the enum value.
    /// </summary>
    /// <param name="value">The enum value to retrieve the description for.</param>
    /// <returns>
    ///     A string containing the description of the enum value, or the enum value as a string if no description
    ///     exists.
    /// </returns>
    public static string GetEnumDescription(Enum value)
    {
        // The field is looked up by the member's name. A value with no single named member has no
        // field, so fi is null and this throws.
        FieldInfo fi = value.GetType().GetField(value.ToString());
        ArgumentNullException.ThrowIfNull(fi, nameof(fi));

        DescriptionAttribute[] attributes = fi.GetCustomAttributes(typeof(DescriptionAttribute), false) as DescriptionAttribute[];

        // Only the first Description attribute is used. A member without one falls back to its
        // name, so Square yields "Square".
        if (attributes != null && attributes.Any())
        {
            return attributes.First().Description;
        }

        return value.ToString();
    }
}
