namespace ZenroRo.Network.SSHHelper
{
    /// <summary>
    /// A device's file manager that is released with its connection.
    /// </summary>
    public interface IFileManagerCWithDospose : IFileManagerC, IDisposable
    {
    }
}
