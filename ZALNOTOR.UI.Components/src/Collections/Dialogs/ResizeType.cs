/*
 * Lists six resize modes, and None is the zero default.
 */
namespace ZALNOTOR.UI.Components.Components.Collections.Dialogs
{
    public enum ResizeType
    {
        None, Stretch, PreserveSize, PreserveSizeAndCenter, Fit, ScaleToFull
    }
}
