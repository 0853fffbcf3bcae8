/*
 * Chooses whether an arrow control takes its direction from arrival or from travel.
 */
namespace ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;

public enum ArrowSource
{
    Arrival = 0,
    Travel = 1,
}
