/*
 * Loads images with ImageSharp and crops, pads or resizes them to a target width and height, then
 * encodes the result into a new MemoryStream rewound to position 0. The output uses either the
 * format detected from the input or an encoder chosen from an extension. It also builds PNG byte
 * arrays for solid or semi-transparent fills, for a source drawn onto a coloured canvas, and for
 * test images in which text from TextRenderer is drawn over a checkerboard. Colour names are read
 * by reflection from the string fields of CEColors the first time they are needed. They are cached
 * in two Lazy fields, and the hex-code dictionary is built from the cached array.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using ZenroRo.Drawing.Abstractions;

using SixLabors.Fonts;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Advanced;
using SixLabors.ImageSharp.Drawing;
using SixLabors.ImageSharp.Drawing.Processing;
using SixLabors.ImageSharp.Formats;
using SixLabors.ImageSharp.Formats.Bmp;
using SixLabors.ImageSharp.Formats.Gif;
using SixLabors.ImageSharp.Formats.Jpeg;
using SixLabors.ImageSharp.Formats.Pbm;
using SixLabors.ImageSharp.Formats.Png;
using SixLabors.ImageSharp.Formats.Tga;
using SixLabors.ImageSharp.Formats.Tiff;
using SixLabors.ImageSharp.Formats.Webp;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;

using Point = SixLabors.ImageSharp.Point;
using ImageExtensions = ZenroRo.Drawing.Abstractions.EliteExtensions.ImageExtensions;

namespace ZenroRo.Drawing
{ 

    public class DrawingServiceV2 : IDrawingServiceV2
    {
        /// <summary>
        /// Array of colour entries built once by _GetColorNames on first access; GetColorNames
        /// returns it and DictionaryHexCode is built from it.
        /// </summary>
        readonly Lazy<ColorNamesDTO[]> ColorNames;
        /// <summary>
        /// Lookup from upper-cased hex code to colour entry, also built on first access.
        /// </summary>
        readonly Lazy<Dictionary<string, ColorNamesDTO>> DictionaryHexCode;



        public DrawingServiceV2()
        {
            // Lazy with the default thread-safety mode runs the reflection at most once, even if
            // the first lookups come from several threads.
            ColorNames = new Lazy <ColorNamesDTO[]>(_GetColorNames);
            DictionaryHexCode = new Lazy < Dictionary<string,ColorNamesDTO>>(() =>
            {
                // DistinctBy keeps the first entry for each HexCode, so when several fields share
                // a code, GetColorNameOrDefault returns the name of the first one.
                return ColorNames.Value.DistinctBy(x => x.HexCode).ToDictionary(x => x.HexCode.ToUpper());

            });
            
        }
        
        
        /// <summary>
        /// hex must not be null. Upper-casing makes the match case-insensitive, but no prefix is
        /// added or removed, so the caller's string must have the same form as the CEColors values.
        /// Unknown codes return defaultvalue, which is null when it is omitted.
        /// </summary>
        public string GetColorNameOrDefault(string hex, string defaultvalue = null)
        {
            hex = hex.ToUpper();

            
            if (DictionaryHexCode.Value.TryGetValue(hex, out ColorNamesDTO value))
                return value.Name;

            return defaultvalue;
        }

        /// <summary>
        /// Collects every public field of CEColors whose type is string and pairs the field name
        /// with its value. Fields holding null are skipped.
        /// </summary>
        private ColorNamesDTO[] _GetColorNames()
        {
            var colorsFieldNames = typeof(CEColors)
                .GetFields()
                .Where(p => p.FieldType == typeof(string))
                .ToList();

            CEColors color = default;

            List<ColorNamesDTO> list = new();
            foreach(var field in colorsFieldNames)
            { 
                var name = field.Name;
                var hex = field.GetValue(color) as string;
                if (hex != null)
                    list.Add(new ColorNamesDTO(name, hex)    );
            }
            // Distinct removes repeats according to ColorNamesDTO's own equality.
            return list.Distinct().ToArray();
        }

        /// <summary>
        /// Decodes the whole image only to read its width and height, and the using disposes it
        /// before returning. The catch rethrows the exception unchanged.
        /// </summary>
        public ResolutionDTO GetResolution(byte[] drawing)
        {
            try
            {
                using Image image = Image.Load(drawing);
                return new ResolutionDTO(image.Width, image.Height);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// PNG encoder tuned for speed, with no row filtering and the fastest compression level.
        /// Every byte-array producer below uses it.
        /// </summary>
        IImageEncoder GetDefaultImageEncoder()
        {
            return new PngEncoder
            {
                FilterMethod = PngFilterMethod.None,
                CompressionLevel = PngCompressionLevel.BestSpeed,
                
            };
        }

        /// <summary>
        /// Chooses an encoder from an extension that includes the leading dot, ignoring case.
        /// Anything not listed, including ".png" and ".jpeg", gets a PngEncoder with library
        /// defaults. JPEG is written at quality 100, and TGA as uncompressed 32 bits per pixel so
        /// alpha is kept.
        /// </summary>
        IImageEncoder GetEncoderFromExt(string ext)
        {
            switch (ext.ToLower())
            {
                case ".jpg":
                    return new JpegEncoder
                    {
                        Quality = 100,
                        
                    };
                case ".tga":
                    return new TgaEncoder
                    {
                        BitsPerPixel = TgaBitsPerPixel.Pixel32,
                        Compression = TgaCompression.None
                    }; 
                case ".gif":
                    return new GifEncoder 
                    {
                        
                    };
                case ".tiff":
                    return new TiffEncoder 
                    {
                       
                    };
                case ".bmp":
                    return new BmpEncoder
                    {
                        
                    }; 
                case ".webp":
                    return new WebpEncoder 
                    { 
                        
                    };
                case ".pbm":
                    return new PbmEncoder 
                    { 
                        
                    };
                default:
                    return new PngEncoder();
            }


        }

        /// <summary>
        /// Each axis is handled on its own: a side smaller than the target is padded with black,
        /// and a side that is equal or larger is cropped from the top-left corner. Example: 800x600
        /// to 640x720 crops the width to 640 (640x600), then pads the height to 640x720.
        /// </summary>
        public Stream CropOrPadImageStream(Stream ms, int width, int height, ImageExtensions? ext = null)
        {
            try
            {
                //detect format before processing
                IImageFormat imageFormat = Image.DetectFormat(ms);

                Image image = Image.Load(ms);

                // Width is settled first, so the height step reads the already adjusted
                // image.Width.
                if(image.Width < width) image.Mutate(x => x.Pad(width, image.Height, Color.Black));
                else image.Mutate(x => x.Crop(width, image.Height));

                if (image.Height < height) image.Mutate(x => x.Pad(image.Width, height, Color.Black));
                else image.Mutate(x => x.Crop(image.Width, height));

                // The caller owns the returned stream. Resetting Position lets it be read from the
                // start without seeking.
                MemoryStream output = new();
                // With no ext the image is re-encoded in the detected input format. Otherwise the
                // enum value's name is prefixed with a dot, so it must match one of
                // GetEncoderFromExt's cases, ignoring case.
                if (ext == null) image.Save(output, imageFormat);
                else image.Save(output, GetEncoderFromExt($".{ext}"));
                output.Position = 0;
                return output;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Same as CropOrPadImageStream, except that cropping keeps the centre. Example: width 1000
        /// to 640 gives an offset of (1000-640)/2 = 180, keeping columns 180 to 819.
        /// </summary>
        public Stream CropOrPadCenteringImageStream(Stream ms, int width, int height, ImageExtensions? ext = null)
        {
            try
            {
                //detect format before processing
                IImageFormat imageFormat = Image.DetectFormat(ms);

                Image image = Image.Load(ms);


                if (image.Width < width) image.Mutate(x => x.Pad(width, image.Height, Color.Black));
                else
                {
                    // Integer division floors an odd excess, so the extra column is dropped on the
                    // right.
                    var distanceFromLongEdge = (image.Width - width) / 2;
                    image.Mutate(x => x.Crop(new Rectangle(distanceFromLongEdge, 0, width, image.Height)));
                }

                if (image.Height < height) image.Mutate(x => x.Pad(image.Width, height, Color.Black));
                else
                {
                    // Uses image.Width, which the width step has already changed, so the rectangle
                    // spans the final width.
                    var distanceFromShortEdge = (image.Height - height) / 2;
                    image.Mutate(x => x.Crop(new Rectangle(0, distanceFromShortEdge, image.Width, height)));
                }

                MemoryStream output = new();
                if (ext == null) image.Save(output, imageFormat);
                else image.Save(output, GetEncoderFromExt($".{ext}"));
                output.Position = 0;
                return output;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Scales the image to the target width, and scales again to the target height if it is
        /// still too short. Then it centre-crops any excess and pads any shortfall with black.
        /// Example: 400x200 to 640x480 scales by 1.6 to 640x320, then by 1.5 to 960x480, then crops
        /// at x = 160 to 640x480.
        /// </summary>
        public Stream FillCanvasImageStream(Stream ms, int width, int height, ImageExtensions? ext = null)
        {
            try
            {
                //detect format before processing
                IImageFormat imageFormat = Image.DetectFormat(ms);
                Image image = Image.Load(ms);

                var scalingFactor = (double)width / image.Width;
                // Each side is rounded up to an even number: 333 scaled by 1.5 is 499.5,
                // Ceiling(249.75) is 250, and 250 times 2 gives 500.
                image.Mutate(x => x.Resize((int)Math.Ceiling((image.Width * scalingFactor) / 2) * 2, (int)Math.Ceiling((image.Height * scalingFactor) / 2) * 2));

                if (image.Height < height)
                {
                    scalingFactor = (double)height / image.Height;
                    image.Mutate(x => x.Resize((int)Math.Ceiling((image.Width * scalingFactor) / 2) * 2, (int)Math.Ceiling((image.Height * scalingFactor) / 2) * 2));
                }

                var cropX = (image.Width - width) / 2;
                var cropY = (image.Height - height) / 2;

                // When both sides exceed the target, a single crop takes the centre on both axes.
                if (cropX > 0 && cropY > 0) image.Mutate(x => x.Crop(new Rectangle(cropX, cropY, width, height)));
                else
                {
                    // With only one axis in excess, that axis is centre-cropped and the other is
                    // padded to the target. A padding call on a side that already fits leaves the
                    // size unchanged.
                    if (cropX > 0) image.Mutate(x => x.Crop(new Rectangle(cropX, 0, width, height)));
                    else image.Mutate(x => x.Pad(width, image.Height, Color.Black));

                    if (cropY > 0) image.Mutate(x => x.Crop(new Rectangle(0, cropY, width, height)));
                    else image.Mutate(x => x.Pad(width, height, Color.Black));
                }

                MemoryStream output = new();
                if (ext == null) image.Save(output, imageFormat);
                else image.Save(output, GetEncoderFromExt($".{ext}"));
                output.Position = 0;
                return output;
            }
            catch
            {
                throw;
            }
        }
    
        /// <summary>
        /// Cover fit: the larger of the two scale ratios makes both sides reach at least the
        /// target, and rounding up keeps the crop offsets from being negative. Example: 400x200 to
        /// 640x480 uses max(1.6, 2.4) = 2.4, giving 960x480, which is cropped at (160, 0).
        /// </summary>
        public Stream FillCanvasImageStream2(Stream ms, int width, int height, ImageExtensions? ext = null)
        {
            try
            {
                //detect format before processing
                IImageFormat imageFormat = Image.DetectFormat(ms);
                Image image = Image.Load(ms);

                double scaleFactor = Math.Max((double)width / image.Width, (double)height / image.Height);

                var newWidth = (int)Math.Ceiling(image.Width * scaleFactor);
                var newHeight = (int)Math.Ceiling(image.Height * scaleFactor);

                image.Mutate(x => x.Resize(newWidth, newHeight));

                var cropX = (newWidth - width) / 2;
                var cropY = (newHeight - height) / 2;

                image.Mutate(x => x.Crop(new Rectangle(cropX, cropY, width, height)));

                MemoryStream output = new();
                if (ext == null) image.Save(output, imageFormat);
                else image.Save(output, GetEncoderFromExt($".{ext}"));
                output.Position = 0;
                return output;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Stretches to exactly width by height with bicubic resampling and does not keep the
        /// aspect ratio.
        /// </summary>
        public Stream ScaleImageStream(Stream ms, int width, int height, ImageExtensions? ext = null)
        {
            try
            {
                //detect format before processing
                IImageFormat imageFormat = Image.DetectFormat(ms);
                Image image = Image.Load(ms);
                image.Mutate(x => x.Resize(width, height, KnownResamplers.Bicubic));

                MemoryStream output = new();
                if (ext == null) image.Save(output, imageFormat);
                else image.Save(output, GetEncoderFromExt($".{ext}"));
                output.Position = 0;
                return output;
            }
            catch
            {
                throw;
            }
        }
        
        /// <summary>
        /// Fits the image to the target height while keeping its aspect ratio, then pads the width
        /// with black. Example: 300x400 to 640x720 has ratio 0.75, giving floor(540) = 540, so
        /// 540x720 is padded to 640x720.
        /// </summary>
        public Stream ScaleAndPadImageStreamVertical(Stream ms, int width, int height, ImageExtensions? ext = null)
        {
            try { 
                //detect format before processing
                IImageFormat imageFormat = Image.DetectFormat(ms);
                Image image = Image.Load(ms);
                float ratio = (float)image.Width / (float)image.Height;
                int targetwidth = (int)Math.Floor(ratio * height);

                image.Mutate(x => x.Resize(targetwidth, height, KnownResamplers.Bicubic));
                image.Mutate(x => x.Pad(width, image.Height, Color.Black));
                MemoryStream output = new();
                if (ext == null) image.Save(output, imageFormat);
                else image.Save(output, GetEncoderFromExt($".{ext}"));
                output.Position = 0;
                return output;
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Mirror of the vertical version: fits to the target width, then pads the height. Example:
        /// 400x300 to 640x720 has ratio 0.75, giving 640x480, which is padded to 640x720.
        /// </summary>
        public Stream ScaleAndPadImageStreamHorizontal(Stream ms, int width, int height, ImageExtensions? ext = null)
        {
            try { 
                //detect format before processing
                IImageFormat imageFormat = Image.DetectFormat(ms);
                Image image = Image.Load(ms);
                float ratio = (float)image.Height / (float)image.Width;
                int targetheight = (int)Math.Floor(ratio * width);

                image.Mutate(x => x.Resize(width, targetheight, KnownResamplers.Bicubic));
                image.Mutate(x => x.Pad(image.Width, height, Color.Black));
                MemoryStream output = new();
                if (ext == null) image.Save(output, imageFormat);
                else image.Save(output, GetEncoderFromExt($".{ext}"));
                output.Position = 0;
                return output;
            }
            catch 
            {
                throw;
            }
        }

        /// <summary>
        /// Contain fit: an image relatively wider than the target is scaled to the target width,
        /// otherwise to the target height. The rest is padded with transparent pixels. Example:
        /// 800x400 to 640x480 has image ratio 2 against 1.333, so the scale is 0.8, giving 640x320,
        /// which is padded to 640x480.
        /// </summary>
        public Stream ScaleAndPadImageStreamBestFit(Stream ms, int width, int height, ImageExtensions? ext = null)
        {
            try
            {
                //detect format before processing
                IImageFormat imageFormat = Image.DetectFormat(ms);
                Image image = Image.Load(ms);

                float imageRatio = (float)image.Width / (float)image.Height;
                float desiredRatio = (float)width / (float)height;

                float scale = imageRatio > desiredRatio ? (float)width / image.Width: (float)height / image.Height;

                // The cast truncates rather than rounds, so a side can come out one pixel short,
                // and the padding then covers it.
                int newWidth = (int)(image.Width * scale);
                int newHeight = (int)(image.Height * scale);

                image.Mutate(x => x.Resize(newWidth, newHeight, KnownResamplers.Bicubic));
                image.Mutate(x => x.Pad(width, height, Color.Transparent));

                MemoryStream output = new();
                if (ext == null) image.Save(output, imageFormat);
                else image.Save(output, GetEncoderFromExt($".{ext}"));
                output.Position = 0;
                return output;
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Samples the pixel at the integer middle, so a 5x4 image reads (2, 2). Returns six
        /// upper-case hex digits for red, green and blue, with no alpha and no '#'.
        /// </summary>
        public string GetCenterColorHexFromStream(Stream imageStream)
        {
            using Image<Rgba32> image = Image.Load<Rgba32>(imageStream);
            int x = image.Width / 2;
            int y = image.Height / 2;
            Rgba32 centerPixel = image[x, y];
            return $"{centerPixel.R:X2}{centerPixel.G:X2}{centerPixel.B:X2}";

        }
        /// <summary>
        /// Returns the shared cached array rather than a copy.
        /// </summary>
        public ZenroRo.Drawing.Abstractions.ColorNamesDTO[] GetColorNames()
        {
            return ColorNames.Value;
        }

        /// <summary>
        /// Renders the lines joined by newlines as black Arial 12, centred in a viewport of the
        /// requested size, with all effects set to none. System fonts are registered with the
        /// renderer before drawing. The PNG bytes are wrapped in a new MemoryStream at position 0.
        /// </summary>
        public async Task<Stream> GenerateTestImageAsync(int width, int height, string[] message)
        {
            if (message == null) throw new ArgumentNullException(nameof(message));
            TextRenderer textRenderer = new()
            {
                Normal = new TextEffect() 
                { 
                    Style = TextEffectStyle.none, 
                    OffsetX = 0, 
                    OffsetY = 0, 
                    Color = new ColorARBG {A = 255, R = 0, G = 0, B = 0} 
                },
                Highlight = new TextEffect()
                {
                    Style = TextEffectStyle.none,
                    OffsetX = 0,
                    OffsetY = 0,
                    Color = new ColorARBG { A = 255, R = 0, G = 0, B = 0 }
                },
                Shadow = new TextEffect()
                {
                    Style = TextEffectStyle.none,
                    OffsetX = 0,
                    OffsetY = 0,
                    Color = new ColorARBG { A = 255, R = 0, G = 0, B = 0 }
                },
                ViewPort = new ZenroRo.Drawing.Abstractions.Size() { Width = width, Height = height },
                FontFamilyName = "Arial",
                FontSize = 12,
                FontDrawingStyle = FontDrawingStyle.normal,
                TextDrawingAlignment = TextDrawingAlignment.Center,
            };

            textRenderer.FontManager.AddSystemFonts();
            Stream ms = new MemoryStream(await textRenderer.DrawTextPngAsync(string.Join("\n", message),true));
            return ms;
        }

        /// <summary>
        /// Fills a width by height canvas with the parsed colour and draws the source at the
        /// top-left at full opacity. A larger source is clipped at the right and bottom edges, and
        /// a smaller one leaves the colour visible around it. The result is encoded with the fast
        /// PNG encoder.
        /// </summary>
        public byte[] CropOrAndExandImage(byte[] imagesource, int width, int height, string colorhex)
        {
            Color backgroundcolor = Color.ParseHex(colorhex);
            using Image<Rgba32> destination = new(width, height);
            destination.Mutate(x => x.Fill(backgroundcolor));

            Image image = Image.Load(imagesource);
            destination.Mutate(x => x.DrawImage(image, new Point(0, 0), 1));

            using MemoryStream ms = new();
            destination.Save(ms, GetDefaultImageEncoder());
            return ms.ToArray();
        }

        /// <summary>
        /// Produces a PNG of one solid colour. Color.ParseHex throws on text it cannot parse.
        /// </summary>
        public byte[] CreateColorImage(int width, int height, string colorhex)
        {
            Color backgroundcolor = Color.ParseHex(colorhex);
            using Image<Rgba32> destination = new(width, height);
            destination.Mutate(x => x.Fill(backgroundcolor));
            using MemoryStream ms = new();
            destination.Save(ms, GetDefaultImageEncoder());
            return ms.ToArray();
        }

        public byte[] CreateColorOrTransparentImage(int width, int height, string? colorhex, float alpha)
        {
            // A null colour gives a fully transparent background; otherwise the alpha is applied
            // to the parsed colour.
            var bakclorstring = colorhex ?? "";
            Color backgroundcolor = colorhex == null ? Color.Transparent : Color.ParseHex(bakclorstring);
            // WithAlpha replaces the colour's alpha rather than scaling it, so "FF0000" with 0.5
            // gives red at half opacity.
            backgroundcolor = colorhex == null ? backgroundcolor : backgroundcolor.WithAlpha(alpha);

            using Image<Rgba32> destination = new(width, height);
            destination.Mutate(x => x.Fill(backgroundcolor));
            using MemoryStream ms = new();
            destination.Save(ms, GetDefaultImageEncoder());
            return ms.ToArray();
        }
    
        /// <summary>
        /// Synchronous counterpart of GenerateTestImageAsync. It renders the same text, then draws
        /// it over the checkerboard from GenerateTestPattern so that transparent areas show the
        /// pattern.
        /// </summary>
        public byte[] GenerateTestImage(int width, int height, string[] message)
        {
            if (message == null) throw new ArgumentNullException(nameof(message));
            TextRenderer textRenderer = new()
            {
                Normal = new TextEffect()
                {
                    Style = TextEffectStyle.none,
                    OffsetX = 0,
                    OffsetY = 0,
                    Color = new ColorARBG { A = 255, R = 0, G = 0, B = 0 }
                },
                Highlight = new TextEffect()
                {
                    Style = TextEffectStyle.none,
                    OffsetX = 0,
                    OffsetY = 0,
                    Color = new ColorARBG { A = 255, R = 0, G = 0, B = 0 }
                },
                Shadow = new TextEffect()
                {
                    Style = TextEffectStyle.none,
                    OffsetX = 0,
                    OffsetY = 0,
                    Color = new ColorARBG { A = 255, R = 0, G = 0, B = 0 }
                },
                ViewPort = new ZenroRo.Drawing.Abstractions.Size() { Width = width, Height = height },
                FontFamilyName = "Arial",
                FontSize = 12,
                FontDrawingStyle = FontDrawingStyle.normal,
                TextDrawingAlignment = TextDrawingAlignment.Center,
            };

            textRenderer.FontManager.AddSystemFonts();
            // GetAwaiter().GetResult() blocks until rendering finishes and rethrows the original
            // exception instead of wrapping it in an AggregateException.
            byte[] textimagebuffer = textRenderer.DrawTextPngAsync(string.Join("\n", message), true).GetAwaiter().GetResult();



            // Create a semi-transparent checkered pattern
            using var backgroundPattern = GenerateTestPattern(width, height);

            // Load text image
            using var textImage = Image.Load(textimagebuffer);

            // Combine images
            backgroundPattern.Mutate(x => x.DrawImage(textImage, new Point(0, 0), 1));

            // Save as PNG (supports transparency)
            using var ms = new MemoryStream();
            backgroundPattern.Save(ms, GetDefaultImageEncoder());
            return ms.ToArray(); 
        }

        /// <summary>
        /// Builds a checkerboard of 10-pixel squares at 20% opacity. Squares with matching column
        /// and row parity are dark, so (0, 0) is dark and (10, 0) is light. The caller disposes the
        /// returned image.
        /// </summary>
        private Image GenerateTestPattern(int width, int height)
        {
            var darkGray = Color.Black.WithAlpha(0.2f);
            var lightGray = Color.White.WithAlpha(0.2f);

            var image = new Image<Rgba32>(width, height);
            const int squareSize = 10;

            for (int y = 0; y < height; y += squareSize)
            {
                for (int x = 0; x < width; x += squareSize)
                {
                    // Squares on the right or bottom edge extend past the image when a side is not
                    // a multiple of 10, and the fill is clipped there.
                    var color = ((x / squareSize) % 2 == (y / squareSize) % 2) ? darkGray : lightGray;
                    image.Mutate(ctx => ctx.Fill(color, new Rectangle(x, y, squareSize, squareSize)));
                }
            }

            return image;
        }
    }
}
