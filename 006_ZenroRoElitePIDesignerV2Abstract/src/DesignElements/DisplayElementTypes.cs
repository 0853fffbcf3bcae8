namespace ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;

/// <summary>
/// Explicit numbers keep stored designs stable; do not renumber existing members.
/// </summary>
public enum DisplayElementTypes
{
    None = 0,
    Flash = 1,
    LocalVideo = 2,
    LocalImage = 3,
    TextOnly = 4,
    StreamingVideo = 5,
    VideoStdInput = 6,
}
