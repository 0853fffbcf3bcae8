/*
 * Stores one ENET entry: address, owner, naming, notes, color, tags, audit timestamps and an
 * optional last locator code.
 */
using ZenroRo.Core.Tools;
namespace ZenroRo.Elite.TotalClient.DAL.DeviceModel;

public record ENETDALV2 : IDatabaseRecordEF
{
    public string ENETUUID { get; set; }

    public string ENETIPAddress { get; set; }

    public string? ENETAutoPhysicalAddress { get; set; }

    public string ENETOwner { get; set; }

    public string ENETName { get; set; }

    public string ENETCode { get; set; }

    public string ENETNotes { get; set; }

    public string ENETColor { get; set; }

    public List<string> ENETTags { get; set; }

    public DateTime AddedUTC { get; set; }

    public DateTime UpdatedUTC { get; set; }

    public int? LastLocatorCode { get; set; }

    public ENETDALV2()
    {
        // Each instance gets a new GUID string key.
        ENETUUID = Guid.NewGuid().ToString();

        ENETNotes = string.Empty;

        // Color is a hex string that defaults to black; notes and tags start empty rather than
        // null.
        ENETColor = "#000000";

        ENETTags = [];

        AddedUTC = DateTime.UtcNow;

        UpdatedUTC = DateTime.UtcNow;
    }
}
