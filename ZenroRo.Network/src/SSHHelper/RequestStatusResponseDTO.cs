/*
 * Holds a response as four header bytes, a 16-bit length, a command byte, a checksum byte and
 * optional data; nothing here parses or checks them.
 */
namespace ZenroRo.Network.SSHHelper;

public record RequestStatusResponseDTO
{
    public byte[]? Data { get; init; }

    public byte Header1 { get; init; }

    public byte Header2 { get; init; }

    public byte Header3 { get; init; }

    public byte Header4 { get; init; }

    public UInt16 ResponseLength { get; init; }

    public byte Command { get; init; }

    public byte Checksum { get; init; }
}
