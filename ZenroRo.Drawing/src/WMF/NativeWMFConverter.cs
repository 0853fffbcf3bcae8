/*
 * Converts WMF bytes into PNG bytes scaled to a requested width and height, choosing the route by
 * operating system. On Windows it decodes with System.Drawing and redraws onto a bitmap of that
 * size. Elsewhere it pipes the bytes through ImageMagick's convert command over stdin and stdout.
 * Failures on the non-Windows route all surface as ImagemagickException: existing ones are
 * rethrown and others are wrapped.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace ZenroRo.Drawing.WMF
{
    public class NativeWMFConverter
    {
        public async Task<byte[]> GetPNGBytesFromWMFAsync(byte[] wmfbytes,int width, int height, CancellationToken cancellationToken)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return GetPNGBytesFromWMF_WindowsOnly(wmfbytes, width, height);
            }
            else
            {
                try
                {
                    return await GetPNGBytesFromWMF_ImageMagicAsync(wmfbytes,  width, height,  cancellationToken);
                }
                catch (ImagemagickException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    throw new ImagemagickException("GetPNGBytesFromWMF_ImageMagicAsync", ex);
                }
            }
        }

        public async Task<byte[]> GetPNGBytesFromWMF_ImageMagicAsync(byte[] wmfbytes,int width, int height, CancellationToken cancellationToken)
        {
            byte[] outputBytes = [];
            var magickCommand = "convert";
            // Here "-" reads the input from stdin, "!" forces the exact size and ignores aspect
            // ratio, white pixels become transparent, and "png:-" writes PNG data to stdout.
            var arguments = $"- -resize {width}x{height}! -transparent white png:-";

            var processStartInfo = new ProcessStartInfo
            {
                FileName = magickCommand,
                Arguments = arguments,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };

            using var process = new Process { StartInfo = processStartInfo };
            process.Start();
            var errorTask = process.StandardError.ReadToEndAsync();

            using (var standardInput = process.StandardInput.BaseStream)
            {
                // Disposing the stdin stream after this write closes the pipe, which signals end
                // of input so convert can finish and close its stdout.
                standardInput.Write(wmfbytes, 0, wmfbytes.Length);
            }

            using (var memoryStream = new MemoryStream())
            {
                // Stderr is read concurrently while stdout is drained, so neither pipe can fill
                // and block the converter.
                process.StandardOutput.BaseStream.CopyTo(memoryStream);
                outputBytes = memoryStream.ToArray();

                // Any text on stderr, warnings included, is treated as failure even though output
                // bytes were already read.
                string error = await errorTask;
                // The token only affects waiting for exit; the blocking reads above cannot be
                // cancelled.
                await process.WaitForExitAsync(cancellationToken);

                if (!string.IsNullOrEmpty(error))
                {
                    throw new ImagemagickException(error ?? "");
                }
            }
            

            return outputBytes;
        }

        public byte[] GetPNGBytesFromWMF_WindowsOnly(byte[] wmfbytes, int width, int height)
        {

            using (var ms = new MemoryStream(wmfbytes))
            {
                using (var img = Image.FromStream(ms))
                {
                    using (Bitmap bmp = new Bitmap(width, height))
                    {
                        using (Graphics g = Graphics.FromImage(bmp))
                        {
                            // The image is stretched to exactly width by height without keeping
                            // its aspect ratio.
                            g.DrawImage(img, 0, 0, width,  height);
                        }
                        using (var fms = new MemoryStream())
                        {
                            bmp.Save(fms, ImageFormat.Png);
                            return fms.ToArray();
                        }
                    }
                }
            }
        }
    }
}
