namespace ZenroRo.ElitePI.DesignerV2.Abstractions.Storage;

/// <summary>
/// A design store that can be both read and written.
/// </summary>
public interface IFileReadWriteProvider : IFileReadProvider, IFileWriteProvider
{
}
