/*
 * Defines the base exception for this client, which derives from ApplicationException, and two
 * subclasses: one for a missing expected payload and one for a failed connection.
 */
namespace ZenroRo.Elite.TotalClient;

public class TotalClientException : ApplicationException
{
    /// <summary>
    /// The message and optional inner exception pass straight to the base class, and the subclasses
    /// add no state.
    /// </summary>
    public TotalClientException(string message, Exception? innerException = null) : base(message, innerException)
    {
    }
}

public class TotalClientExpectedPayloadException : TotalClientException
{
    public TotalClientExpectedPayloadException(string message, Exception? innerException = null) : base(message, innerException)
    {
    }
}

public class TotalClientCannotConnectException : TotalClientException
{
    public TotalClientCannotConnectException(string message, Exception? innerException = null) : base(message, innerException)
    {
    }
}
