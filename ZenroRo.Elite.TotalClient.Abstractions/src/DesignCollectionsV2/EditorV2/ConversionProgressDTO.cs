/*
 * Reports a conversion's position, total length, process id and percent done.
 */
namespace ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;

public record ConversionProgressDTO(TimeSpan CurrentPosition, TimeSpan TotalLength, long ProcessId, int Percent)
{
}
