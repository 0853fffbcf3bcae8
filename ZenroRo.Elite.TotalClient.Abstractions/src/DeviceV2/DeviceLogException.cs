/*
 * Defines a device exception that records its device UUID in a property and in Data, and a
 * message-only exception for offline devices.
 */
using System.Runtime.ExceptionServices;

namespace ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;

public class DeviceLogException : WithSpecialContextLogException
{
    public DeviceLogException(string deviceuuid, Exception innerException, string message) : base(innerException, message)
    {
        // Skipped when the inner exception was never thrown, since its StackTrace is then null.
        if (innerException != null && innerException.StackTrace != null)
            ExceptionDispatchInfo.SetRemoteStackTrace(this, innerException.StackTrace);
        this.Data.Add(nameof(DeviceUUID), deviceuuid);

        DeviceUUID = deviceuuid;
    }

    public string DeviceUUID { get; }
}

public class DeviceOfflineException : ApplicationException
{
    public DeviceOfflineException(string message) : base(message) { }
}
