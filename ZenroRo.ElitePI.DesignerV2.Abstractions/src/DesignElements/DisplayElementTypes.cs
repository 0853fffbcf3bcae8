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
    // Names the design model, editor and screens use: the same kinds under their other names, and
    // the kinds only they know.
    Text = TextOnly,
    Flashes = Flash,
    MoviePlayback = LocalVideo,
    ClearText = LocalImage,
    LiveVideo = VideoStdInput,
    Image = LocalImage,
    Video = LocalVideo,
    Stream = StreamingVideo,
    Unknown = None,
    Empty = None,
    AliveTestMessage = 7,
    // A floor message is written as text, unless it is given media; media and transparent media
    // (the solid colour slides) are pictures.
    FloorMessage = TextOnly,
    TScheduledDisplay = 9,
    Background = 10,
    Media = LocalImage,
    TransparentMedia = LocalImage,
    Interactive = 13,
    CIFS = 14,
    VLC = 15,
    VNC = 16,
    WebPage = 17,
}
