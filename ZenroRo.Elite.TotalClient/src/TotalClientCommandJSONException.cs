/*
 * Builds an exception for a command whose JSON output failed, keeping the command text and the raw
 * JSON privately.
 */
namespace ZenroRo.Elite.TotalClient;

public class TotalClientCommandJSONException : TotalClientException
{
    private string Command;
    private string json;

    public TotalClientCommandJSONException(string cmd, string json, string message, Exception? innerException = null)
        : base(message, innerException)
    {
        this.Command = cmd;
        this.json = json;
    }
}
