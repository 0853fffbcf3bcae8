/*
 * Write-only fields that a create or update action sets on an ENET; notes, color and owner may be
 * null.
 */
namespace ZenroRo.Elite.TotalClient.Abstractions.ENETv2;

public interface IENETUpdateV2
{
    string ENETName { set; }
    string ENETCode { set; }
    string? ENETNotes { set; }
    string? ENETColor { set; }
    string ENETIPAddress { set; }
    string ENETPhysicalAddress { set; }
    string? ENETOwner { set; }
}
