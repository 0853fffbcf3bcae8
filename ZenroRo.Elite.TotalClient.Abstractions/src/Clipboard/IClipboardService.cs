namespace ZenroRo.Elite.TotalClient.Abstractions.Clipboard;

/// <summary>
/// Provides asynchronous access to the system clipboard.
/// </summary>
public interface IClipboardService
{
    Task<string> CheckClipboardReadPermissionAsync();
    Task<string> CheckClipboardWritePermissionAsync();
    Task<bool> IsClipboardSupportedAsync();
    Task<string> ReadTextAsync();
    Task WriteTextAsync(string text);
    /// <summary>
    /// Reports whether clipboard writing is allowed, requesting permission first where it has not
    /// been granted.
    /// </summary>
    Task<bool> CheckAndRequestClipboardWritePermissionAsync();
}
