/*
 * Records one scanned host's outcome: its address forms, local and ping flags, the target, open
 * and SSH-open port lists, a status and any caught exception. Init-only properties over readonly
 * fields make each value set-once. Port arrays start empty rather than null, so ToString and
 * callers can join or iterate them without null checks. ToString writes the scalar fields on one
 * line and the comma-joined port lists on a second line.
 */
using System;
using System.Text;
namespace ZenroRo.Elite.TotalClient.Abstractions.ScannerV2
{
    public record ScanResultItemDTOV2
    {
        private readonly string? _hostNameOrIPAddress;
        public string? HostNameOrIPAddress
        {
            get => _hostNameOrIPAddress;
            init => _hostNameOrIPAddress = value;
        }
        private readonly string? _ipAddress;
        public string? IPAddress
        {
            get => _ipAddress;
            init => _ipAddress = value;
        }
        private readonly string? _physicalAddress;
        public string? PhysicalAddress
        {
            get => _physicalAddress;
            init => _physicalAddress = value;
        }
        /// <summary>
        /// Record value equality compares these array fields by reference, not by their contents.
        /// </summary>
        private readonly ushort[] _targetPorts = Array.Empty<ushort>();
        public ushort[] TargetPorts
        {
            get => _targetPorts;
            init => _targetPorts = value;
        }
        private readonly bool _isIPAddressLocal;
        public bool IsIPAddressLocal
        {
            get => _isIPAddressLocal;
            init => _isIPAddressLocal = value;
        }
        private readonly bool _isPingable;
        public bool IsPingable
        {
            get => _isPingable;
            init => _isPingable = value;
        }
        private readonly ushort[] _portsOpened = Array.Empty<ushort>();
        public ushort[] PortsOpened
        {
            get => _portsOpened;
            init => _portsOpened = value;
        }

        /// <summary>
        /// Only the array reference is init-only, so its elements can still be changed after
        /// construction.
        /// </summary>
        private readonly ushort[] _portsSSHOpened = Array.Empty<ushort>();
        public ushort[] PortsSSHOpened
        {
            get => _portsSSHOpened;
            init => _portsSSHOpened = value;
        }
        /// <summary>
        /// Stays UnknownStatus until an initialiser sets it.
        /// </summary>
        private readonly ScanStatusesV2 _scanStatus = ScanStatusesV2.UnknownStatus;
        public ScanStatusesV2 ScanStatus
        {
            get => _scanStatus;
            init => _scanStatus = value;
        }
        private readonly Exception? _exception;
        public Exception? Exception
        {
            get => _exception;
            init => _exception = value;
        }

        public override string ToString()
        {
            var builder = new StringBuilder();
            // Null strings render as empty text. A set Exception is written through its ToString,
            // which includes its message and stack trace.
            builder.Append($"HostNameOrIPAddress: {HostNameOrIPAddress}, IPAddress: {IPAddress}, PhysicalAddress: {PhysicalAddress}, IsIPAddressLocal: {IsIPAddressLocal}, IsPingable: {IsPingable}, ScanStatus: {ScanStatus}, Exception: {Exception}");
            // Example: open ports 22 and 80, with 22 SSH-open, give "PortsOpened: 22,80
            // PortsSSHOpened: 22" on the second line.
            builder.Append("\nPortsOpened: ");
            builder.Append(string.Join(",", PortsOpened));
            builder.Append(" PortsSSHOpened: ");
            builder.Append(string.Join(",", PortsSSHOpened));
            return builder.ToString();
        }
    }
}
