/*
 * Two records: one holds a network interface's addresses, mask, DHCP and link details, and the
 * other holds whether a program run succeeded, with an optional error message.
 */
namespace ZenroRo.Network.SSHHelper.ZenroRo.Network.SSHHelper.Elite
{
    public record IPInfoResponseDTO
    {
        public int ROTSwitchAddress { get; init; }
        public string PhysicalAddress { get; init; }
        public string IPAddress { get; init; }
        public string SubnetMask { get; init; }
        public string DHCPStatus { get; init; }
        public string DHCPServerIPAddress { get; init; }
        public string LinkStatus { get; init; }
        public string GatewayIPAddress { get; init; }
    }

    /// <summary>
    /// ErrorMessage defaults to null, so a success result can be built from the flag alone.
    /// </summary>
    public record RunProgramResponseDTO(bool Success, string ErrorMessage = null);
}
