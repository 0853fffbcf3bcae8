namespace ZenroRo.Elite.TotalClient
{
    /// <summary>
    /// The device's answer to a restart.
    /// </summary>
    public interface IRestartDeviceReponse : IResponseWrapper<object>
    {
    }

    /// <summary>
    /// The device's answer to a software update.
    /// </summary>
    public interface IUpdateSoftwareDeviceResponse : IResponseWrapper<object>
    {
    }

    /// <summary>
    /// The device commands of a connection, released with it.
    /// </summary>
    public interface ICommandSet1Dispose : ICommandSet1, IDisposable
    {
    }

    /// <summary>
    /// The design-slot commands of a connection, released with it.
    /// </summary>
    public interface ICommandSet2Dispose : ICommandSet2, IDisposable
    {
    }
}
