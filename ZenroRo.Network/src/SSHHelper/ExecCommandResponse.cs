/*
 * Holds a remote command's output, its exit status, and exceptions gathered alongside it, each
 * with a message.
 */
namespace ZenroRo.Network.SSHHelper;

public class ExecCommandResponse
{
    public string? Results { get; set; }

 
    /// <summary>
    /// A missing status reads as 0.
    /// </summary>
    public int ExitStatus => ExitStatus2024_1 ?? 0;

    public int? ExitStatus2024_1 { get; set; }

    public List<(string Message, Exception Exception)> OtherExceptions { get; set; } = new List<(string Message, Exception Exception)>();
}
