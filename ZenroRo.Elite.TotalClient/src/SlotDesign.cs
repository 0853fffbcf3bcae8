/*
 * Positional record pairing a Slot with a named design, its absolute and relative Windows paths,
 * and an active flag.
 */
namespace ZenroRo.Elite.TotalClient
{
    public record SlotDesign(
        Slot Slot,
        string DesignName,
        string WindowsPathAbsolute,
        string WindowsPathRelative,
        bool Active
    )
    {
    }
}
