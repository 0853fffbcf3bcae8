namespace ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;

/// <summary>
/// High Level Abstraction providing what we expect in all Design Controlled, regardless of the type, implemented by concrete control types
/// </summary>
public interface IControlRO
{
    #region Data

    string AdvType { get; }

    /// <summary>
    /// DisplayElement that is the base of this Control
    /// </summary>
    DisplayElementDTO BaseElement { get; }

    /// <summary>
    /// X, Y, Width, Height values
    /// </summary>
    RectDTO Bounds { get; }

    /// <summary>
    /// -1 for unassigned, zero based otherwise
    /// </summary>
    int CarNumber { get; }

    string EMSType { get; }

    /// <summary>
    /// The abstract location this control is placed at, will be associated to the Constants in the installation configuration data
    /// </summary>
    LocationDTO Location { get; }

    bool Locked { get; }

    string Name { get; }

    string SectionName { get; }

    /// <summary>
    /// This should be equal to the name of a class type that implements IControl in UILogic, and the view class; used by reflection to create the viuewmodel to use
    /// </summary>
    string Type { get; }

    bool Visible { get; }

    #endregion

}
