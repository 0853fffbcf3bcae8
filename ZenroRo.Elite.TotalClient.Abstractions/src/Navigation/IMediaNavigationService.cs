/*
 * Builds address strings for screenshots, design collection media, media editing and design
 * background images. It also builds addresses for images of text drawn with a given font, size,
 * alignment, style, area and colors. GetRenderedText takes every drawing setting as its own
 * parameter, so one call carries the whole text style.
 */
using ZenroRo.Drawing.Abstractions;

namespace ZenroRo.Elite.TotalClient.Abstractions.Navigation
{
    public interface IMediaNavigationService
    {
        string GetURLScreenshot(string screenshotUUID);
        string GetDesignCollectionMedia(string mediaUUID);
        string GetDesignMediaEdit(string encodedDesignKey, string mediaUUID);

        /// <summary>
        /// There are three color sets (normal, highlight, shadow), each with its own effect and X/Y
        /// offset. Effects default to None for normal and OutlineLowQuality for highlight and
        /// shadow, and all offsets default to zero.
        /// </summary>
        public string GetRenderedText(
        string DesignCollectionUUID,
        string FontFamily,
        string Text,
        int FontSize,
        TextDrawingAlignment TextDrawingAlignment,
        FontDrawingStyle FontDrawingStyle,
        int Width,
        int Height,
        ColorARBG NormalColor,
        ColorARBG HighlightColor,
        ColorARBG ShadowColor,
        TextEffectStyle NormalTextEffectStyle = TextEffectStyle.None,
        TextEffectStyle HighlightTextEffectStyle = TextEffectStyle.OutlineLowQuality,
        TextEffectStyle ShadowTextEffectStyle = TextEffectStyle.OutlineLowQuality,
        int NormalOffsetX = 0,
        int NormalOffsetY = 0,
        int HighlightOffsetX = 0,
        int HighlightOffsetY = 0,
        int ShadowOffsetX = 0,
        int ShadowOffsetY = 0
        );
        string GetDesignBackgroundImageCEPaint(string designEncodedKey);
    }
}
