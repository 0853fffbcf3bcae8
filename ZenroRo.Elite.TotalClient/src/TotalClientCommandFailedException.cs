/*
 * Builds an exception for a failed command, keeping the command text and its exit status in
 * private fields.
 */
namespace ZenroRo.Elite.TotalClient;

public class TotalClientCommandFailedException : TotalClientException
{
    private string Command;
    private object exitStatus;

    public TotalClientCommandFailedException(string cmd, int exitStatus, string message, Exception? innerException = null)
        : base(message, innerException)
    {
        this.Command = cmd;
        // The int exit status is boxed when it is stored in the object field.
        this.exitStatus = exitStatus;
    }
}
