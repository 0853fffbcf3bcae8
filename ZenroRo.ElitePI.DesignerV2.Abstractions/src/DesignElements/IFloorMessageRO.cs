/*
 * Display element for a floor message, adding FloorOrdinal and FloorNameCar0 as read-only values.
 */
namespace ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;

public interface IFloorMessageRO: IDisplayElementRO
{
    string FloorNameCar0 { get; }
    int FloorOrdinal { get; }
}
