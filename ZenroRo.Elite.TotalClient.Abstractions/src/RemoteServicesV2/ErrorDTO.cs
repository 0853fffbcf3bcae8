/*
 * Describes a failed remote operation with an optional numeric code, exception text and message,
 * all settable after creation. Both exception constructors keep the exception object and its
 * ToString text; the one-argument form also copies the exception's Message.
 */
using System;

namespace ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2;

public record ErrorDTO
{
    public long? Code
    {
        get;
        set;
    }

    public string? Exception
    {
        get;
        set;
    }

    public string? Message
    {
        get;
        set;
    }

    public Exception? ExceptionObject
    {
        get;
        set;
    }

    public ErrorDTO()
    { }

    /// <summary>
    /// Code stays null here, so callers must assign it themselves.
    /// </summary>
    public ErrorDTO(Exception exception, string message)
    {
        this.ExceptionObject = exception;
        this.Exception = exception.ToString();
        this.Message = message;
    }
    public ErrorDTO(Exception exception)
    {
        this.ExceptionObject = exception;
        this.Exception = exception.ToString();
        this.Message = exception.Message;
    }
}
