using System.Globalization;

namespace ZenroRo.ElitePI.DesignerV2.Serializers;

/// <summary>
/// Builds the <c>key=value</c> lines of a design file.
/// </summary>
public static class IniLine
{
    public static string NewNumber(string key, int value) => $"{key}={value.ToString(CultureInfo.InvariantCulture)}";

    public static string NewData(string key, string value) => $"{key}={value}";
}
