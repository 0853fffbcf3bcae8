namespace ZALNOTOR.UI.Host;

/// <summary>
/// Microsoft Clarity
/// </summary>
public record MsClarity
{
}
