/*
 * Exception for ImageMagick conversion failures whose message adds a note that ImageMagick must be
 * installed on non-Windows systems.
 */
using System;

namespace ZenroRo.Drawing.WMF
{
    public class ImagemagickException: Exception
    {
        public ImagemagickException(string message, Exception? innerexception = null)
            : base(message + " "+ $"\n\nThis using sudo apt install imagemagick\n and it must be install on system for it to work on non-windows systems", innerexception)
        {
        }
    }
}
