/*
 * Two enums list image and video file types, each member tagged with a Description attribute
 * holding its dot-prefixed extension; gif appears in both.
 */
using System.ComponentModel;


namespace ZenroRo.Drawing.Abstractions;
public static class EliteExtensions
{

    public enum ImageExtensions
    {
        [Description(".png")]
        png,
        [Description(".jpg")]
        jpg,
        [Description(".tga")]
        tga,
        [Description(".bmp")]
        bmp,
        [Description(".gif")]
        gif,
    };


    public enum VideoExtensions
    {
        [Description(".mp4")]
        mp4,
        [Description(".wmv")]
        wmv,
        [Description(".gif")]
        gif,
    }
}
