/*
 * Update side of a floor message, where only FloorOrdinal is settable and FloorNameCar0 is not.
 */
namespace ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;

public interface IFloorMessageUpdate: IDisplayElementUpdate
{
    int FloorOrdinal { set; }
}
