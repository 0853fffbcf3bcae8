/*
 * Carries a notice that a screenshot of a design collection changed: which collection, which
 * screenshot, which CRUD operation, and when.
 */
using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;

namespace ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2;

public record DesignCollectionScreenShotsChangedEventArgDTO
{
    public DesignCollectionScreenShotsChangedEventArgDTO(string DesignCollectionUUID, string ScreenShotUUID, CrudOperations Operations)
    {
        this.DesignCollectionUUID = DesignCollectionUUID;
        this.ScreenShotUUID = ScreenShotUUID;
        this.Operations = Operations;
        // When is stamped in UTC at construction, so it records when this object was built.
        When = DateTime.UtcNow;
    }
    public string DesignCollectionUUID { get; init; }
    public string ScreenShotUUID { get; init; }
    public CrudOperations Operations { get; init; }
    public DateTime When { get; init; }
    /// <summary>
    /// Deconstruct yields only the three constructor values and leaves out When.
    /// </summary>
    public void Deconstruct(out string DesignCollectionUUID, out string ScreenShotUUID, out CrudOperations Operations)
    {
        DesignCollectionUUID = this.DesignCollectionUUID;
        ScreenShotUUID = this.ScreenShotUUID;
        Operations = this.Operations;
    }
}
