/*
 * Renders a string into a PNG that is exactly ViewPort in size, using ImageSharp and
 * SixLabors.Fonts. DrawTextPngAsync first shifts the offsets of the Shadow, Highlight and Normal
 * effects so the smallest is zero. It then resolves the font family, falling back to embedded
 * Liberation Sans faces and optionally masking the text. It draws Shadow, then Highlight, then
 * Normal, so Normal ends up on top. ApplyTextEffect draws a copy of one effect and, for Shadow or
 * Gradient styles, repeats the draw one pixel at a time toward Normal's offset. MutateMe performs
 * every single draw, anchored to the bottom of the viewport.
 */
using ZenroRo.Drawing.Abstractions;
using SixLabors.Fonts;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Drawing.Processing;
using SixLabors.ImageSharp.Formats.Png;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;
using System.Numerics;
using System.Reflection;

namespace ZenroRo.Drawing
{
    public class TextRenderer : ITextRenderer
    {
        public TextDrawingAlignment TextDrawingAlignment { get; set; }
        /// <summary>
        /// The concrete manager is held here so this class can call GetFamiliesInternal, while
        /// callers only get the IFontManager view below.
        /// </summary>
        internal FontManager FontManagerInternal = new FontManager();
        public IFontManager FontManager { get => FontManagerInternal; }
        /// <summary>
        /// This is compared with each family Name using ordinal equality, so a case or spelling
        /// mismatch sends rendering down the Liberation Sans fallback path.
        /// </summary>
        public required string FontFamilyName { get; set; }
        public float FontSize { get; set; }
        public FontDrawingStyle FontDrawingStyle { get; set; }
        /// <summary>
        /// Normal is also the end point that Shadow and Gradient steps walk toward, and its colour
        /// is the start of a Gradient blend.
        /// </summary>
        public required TextEffect Normal { get; set; }
        public required TextEffect Highlight { get; set; }
        public required TextEffect Shadow { get; set; }
        public required Abstractions.Size ViewPort { get; set; }

        /// <summary>
        /// Generates a new image containing rendered <see cref="text" /> content using configured fonts in <see cref="FontManager" />
        /// </summary>
        /// <param name="text">The text to render</param>
        /// <param name="enableCharSub">
        ///  Replaces any and all text with <see cref="missingFontSubChar" /> when the configured font is not found and the default font is used - default `true`
        /// </param>
        /// <param name="missingFontSubChar">Character to use when rendering <see cref="text" /> when <see cref="enableCharSub" /> is `true`</param>
        /// <returns>The PNG encoded image</returns>
        /// <exception cref="ArgumentNullException">Thrown when no font could be loaded.</exception>
        public async Task<byte[]> DrawTextPngAsync(string text, bool enableCharSub = true, char missingFontSubChar = '�')
        {
            // Null effects are dropped here, but the array order does not set the drawing order;
            // the explicit calls further down do.
            var effects = new[] { Shadow, Highlight, Normal }.Where(x => x != null).ToArray();

            // If all three effects are null, Min throws InvalidOperationException on the empty
            // sequence.
            var minOffsetX = effects.Select(x => x.OffsetX).Min();
            var minOffsetY = effects.Select(x => x.OffsetY).Min();

            // This shifts the configured effect objects in place so the smallest X and Y offsets
            // become 0. For example, Shadow (-2,3) and Normal (0,0) give minimums (-2,0), so
            // Shadow becomes (0,3) and Normal becomes (2,0). A repeat call finds minimums of 0 and
            // changes nothing.
            foreach (var effect in effects)
            {
                effect.OffsetY += -minOffsetY;
                effect.OffsetX += -minOffsetX;
            }

            using (var image = new SixLabors.ImageSharp.Image<Rgba32>(ViewPort.Width, ViewPort.Height))
            {
                // SingleOrDefault throws if two families share the name; when none matches, it
                // returns a default family whose Name is null, which the next check relies on.
                var font = FontManagerInternal.GetFamiliesInternal().Where(x => x.Name == FontFamilyName).SingleOrDefault();

                if (font.Name == null)
                {
                    // All four Liberation Sans faces are registered so CreateFont can find a face
                    // for any Regular, Bold, Italic or BoldItalic request.
                    var libreRegularStream = await GetResourceStreamAsync("LiberationSans-Regular.ttf");
                    try
                    {
                        FontManager.Add(libreRegularStream);
                    }
                    finally { libreRegularStream?.Dispose(); }

                    var libreBoldStream = await GetResourceStreamAsync("LiberationSans-Bold.ttf");
                    try
                    {
                        FontManager.Add(libreBoldStream);
                    }
                    finally { libreBoldStream?.Dispose(); }

                    var libreItalicStream = await GetResourceStreamAsync("LiberationSans-Italic.ttf");
                    try
                    {
                        FontManager.Add(libreItalicStream);
                    }
                    finally { libreItalicStream?.Dispose(); }

                    var libreBoldItalicStream = await GetResourceStreamAsync("LiberationSans-BoldItalic.ttf");

                    try
                    {
                        FontManager.Add(libreBoldItalicStream);
                    }
                    finally { libreBoldItalicStream?.Dispose(); }

                    // The fallback is looked up by its family name; if registration did not
                    // produce it, ThrowIfNull raises ArgumentNullException.
                    font = FontManagerInternal.GetFamiliesInternal().Where(x => x.Name == "Liberation Sans").SingleOrDefault();
                    ArgumentNullException.ThrowIfNull(font.Name, "Failed to load default");

                    if (enableCharSub)
                    {
                        // Every character is replaced, so "abc" becomes three copies of
                        // missingFontSubChar and the measured length is kept.
                        text = new string(missingFontSubChar, text.Length);
                    }
                }

                ArgumentNullException.ThrowIfNull(font, nameof(FontFamilyName));
                // Only the low two bits of the style are kept, matching FontStyle values 0 to 3
                // (Regular, Bold, Italic, BoldItalic); Underline is applied separately through
                // decorations.
                Font renderingFont = font.CreateFont(FontSize, (FontStyle)((int)FontDrawingStyle & 3));

                var decorations = FontDrawingStyle.HasFlag(FontDrawingStyle.Underline) ? TextDecorations.Underline : TextDecorations.None;

                // Each later draw paints over the earlier ones, so the Shadow trail sits below
                // Highlight, and Normal is drawn last on top.
                ApplyTextEffect(image, text, Shadow, renderingFont, Normal, decorations);
                ApplyTextEffect(image, text, Highlight, renderingFont, Normal, decorations);
                MutateMe(image, text, Normal, renderingFont, decorations);

                using (var stream = new MemoryStream())
                {
                    image.Save(stream, new PngEncoder());
                    return stream.ToArray();
                }
            }

        }

        /// <summary>
        /// The lookup is synchronous and the stream is wrapped in a completed task; the caller owns
        /// and disposes the returned stream.
        /// </summary>
        private static Task<Stream> GetResourceStreamAsync(string resourceNameSuffix)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            string resourceName;

            try
            {

                // Single fails when no resource name, or more than one, ends with the suffix.
                resourceName = assembly.GetManifestResourceNames()
                    .Where(x => x.EndsWith(resourceNameSuffix))
                    .Single();

            }
            catch (InvalidOperationException ex)
            {
                // The rethrown message lists every embedded resource name to show what was
                // available.
                throw new ApplicationException($"resourceNameSuffix {resourceNameSuffix} not found in {string.Join(", ", assembly.GetManifestResourceNames())}", ex);
            }

            return Task.FromResult(assembly.GetManifestResourceStream(resourceName));
        }

        /// <summary>
        /// The effect is drawn at its own offset first; Shadow and Gradient styles then add one
        /// draw per pixel step until they reach the normal effect's offset.
        /// </summary>
        private void ApplyTextEffect(SixLabors.ImageSharp.Image image, string text, TextEffect effect, Font font, TextEffect normalEffect, TextDecorations decorations)
        {
            if (effect == null) { return; }
            // Working on a copy keeps the per-step offset and colour changes out of the configured
            // effect.
            var changedEffect = effect with { };
            MutateMe(image, text, changedEffect, font, decorations);

            if (changedEffect.Style == TextEffectStyle.Shadow || changedEffect.Style == TextEffectStyle.Gradient)
            {
                var drawingColor = GetDrawingColor(changedEffect.Color);
                var normalDrawingColor = GetDrawingColor(normalEffect.Color);
                // "to" holds the X distance and "from" holds the Y distance, and the loop runs for
                // the larger of the two.
                var to = Math.Abs(normalEffect.OffsetX - changedEffect.OffsetX);
                var from = Math.Abs(normalEffect.OffsetY - changedEffect.OffsetY);

                var nextStepX = Math.Sign(normalEffect.OffsetX - changedEffect.OffsetX);
                var nextStepY = Math.Sign(normalEffect.OffsetY - changedEffect.OffsetY);

                int steps = Math.Max(to, from);

                // Trace for effect (3,1) and normal (0,0): to=3, from=1, steps=3, and both step
                // signs are -1. Step 1 moves to (2,0), step 2 to (1,0), and step 3 to (0,0). Y
                // stops moving once currentStep exceeds "from".
                for (int currentStep = 1; currentStep <= steps; currentStep++)
                {
                    if (changedEffect.Style == TextEffectStyle.Gradient)
                    {
                        // The blend runs from Normal's colour toward the effect's colour with t =
                        // currentStep/steps, so with 3 steps the draws use t = 1/3, 2/3 and 1.
                        var interpolated = InterpolateColor(normalDrawingColor, drawingColor, steps, currentStep);
                        var rgba = interpolated.ToPixel<Rgba32>();

                        var newColorArgb = new ColorARBG()
                        {
                            A = rgba.A,
                            R = rgba.R,
                            G = rgba.G,
                            B = rgba.B
                        };
                        changedEffect = changedEffect with { Color = newColorArgb };
                    }

                    // Each axis advances only while its own distance has not been covered, so both
                    // axes land exactly on the normal offset at the final step.
                    changedEffect = changedEffect with { OffsetX = changedEffect.OffsetX + (currentStep <= to ? nextStepX : 0), OffsetY = changedEffect.OffsetY + (currentStep <= from ? nextStepY : 0) };
                    MutateMe(image, text, changedEffect, font, decorations);
                }
            }
        }

        private float Lerp(float from, float to, float step) => from + (to - from) * step;

        private Color InterpolateColor(Color from, Color to, int steps, int step)
        {
            var color1 = from.ToPixel<Rgba32>();
            var color2 = to.ToPixel<Rgba32>();

            // A step of 0 would give t=0, but the caller starts at 1, and steps is at least 1
            // inside its loop.
            var t = step / (float)steps;

            var r = Lerp(color1.R, color2.R, t);
            var g = Lerp(color1.G, color2.G, t);
            var b = Lerp(color1.B, color2.B, t);
            var a = Lerp(color1.A, color2.A, t);

            // The byte casts truncate rather than round; for example, red going from 0 to 255 at
            // t=1/3 gives 85.
            return Color.FromRgba((byte)r, (byte)g, (byte)b, (byte)a);
        }

        /// <summary>
        /// Fill and a 1-pixel outline use the same colour, so the outline thickens glyphs slightly
        /// instead of showing a contrasting edge.
        /// </summary>
        private void MutateMe(SixLabors.ImageSharp.Image image, string text, TextEffect? textEffect, Font font, TextDecorations decorations)
        {
            if (textEffect == null) { return; }
            var drawingColor = GetDrawingColor(textEffect.Color);
            SolidBrush fillBrush = Brushes.Solid(drawingColor);
            SolidPen outlinePen = Pens.Solid(drawingColor, 1);

            TextMeasurer.MeasureAdvance(text, new TextOptions(font));

            // With bottom vertical alignment, the text's bottom sits at the viewport bottom plus
            // OffsetY. X starts at the centre plus OffsetX and is replaced below for Right or Left
            // alignment.
            PointF origin = new PointF(ViewPort.Width / 2f + textEffect.OffsetX, ViewPort.Height + textEffect.OffsetY);

            if (TextDrawingAlignment == TextDrawingAlignment.Right)
            {
                origin.X = ViewPort.Width + textEffect.OffsetX;
            }
            else if (TextDrawingAlignment == TextDrawingAlignment.Left)
            {
                origin.X = textEffect.OffsetX;
            }

            // A single run spans the whole text so the underline decoration applies to every
            // character.
            RichTextOptions textOptions = new(font)
            {
                Dpi = 96,
                HorizontalAlignment = GetHorizontalAlignment(TextDrawingAlignment),
                VerticalAlignment = VerticalAlignment.Bottom,
                Origin = origin,
                WordBreaking = WordBreaking.BreakWord,
                TextJustification = TextJustification.None,
                TextAlignment = GetTextAlignment(TextDrawingAlignment),
                TextRuns =
                [
                    new RichTextRun
                    {
                        TextDecorations = decorations,
                        Start = 0,
                        End = text.Length,
                        Font = font
                    }
                ]

            };

            var drawingOptions = new DrawingOptions();
            image.Mutate(x => x.DrawText(drawingOptions, textOptions, text, fillBrush, outlinePen));
        }

        /// <summary>
        /// Unrecognised alignment values fall back to Left.
        /// </summary>
        private static HorizontalAlignment GetHorizontalAlignment(TextDrawingAlignment textDrawingAlignment) => textDrawingAlignment switch
        {
            TextDrawingAlignment.Center => HorizontalAlignment.Center,
            TextDrawingAlignment.Right => HorizontalAlignment.Right,
            TextDrawingAlignment.Left => HorizontalAlignment.Left,
            _ => HorizontalAlignment.Left
        };

        private static TextAlignment GetTextAlignment(TextDrawingAlignment textDrawingAlignment) => textDrawingAlignment switch
        {
            TextDrawingAlignment.Center => TextAlignment.Center,
            TextDrawingAlignment.Right => TextAlignment.End,
            TextDrawingAlignment.Left => TextAlignment.Start,
            _ => TextAlignment.Start
        };

        private static Color GetDrawingColor(ColorARBG colorARBG)
        {
            // The byte channels are scaled into the 0 to 1 float range that this Rgba32
            // constructor takes; for example, R=255 gives 1.0 and A=0 gives fully transparent.
            return new Color(new Rgba32((float)(colorARBG.R / 255f), (float)(colorARBG.G / 255f), (float)(colorARBG.B / 255f), (float)(colorARBG.A / 255f)));
        }
    }
}
