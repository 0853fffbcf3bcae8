/*
 * A Fluent UI dialog body that edits a display element's text, font and highlight and shadow
 * effects. When parameters are set, it copies the dialog content's message into a
 * DisplayElementModel of plain strings, numbers and flags, and subscribes to that model's property
 * changes. Each change re-estimates the text's pixel size and asks the navigation service for a
 * rendered-text image URL. Font families come from the editor service for the design, and the
 * current face must be among them. Saving validates the edit context, rebuilds the message from
 * the model through nested `with` copies and closes the dialog with it.
 */
using ZALNOTOR.UI.Components.Components.Common;
using ZALNOTOR.UI.Components.Components.Misc;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.FluentUI.AspNetCore.Components;
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace ZALNOTOR.UI.Components.Components.Collections.Dialogs
{
    public partial class DisplayElementEditDialog : ComponentBase, IDialogContentComponent<DisplayElementDialogDTO>
    {
        /// <summary>
        /// EliteToDraw maps design-side enums, colours and effect offsets into drawing values for
        /// the rendered preview.
        /// </summary>
        [Inject]
        private IEliteDesignToDrawingConverter EliteToDraw { set; get; } = default!;
        [Inject]
        private IDesignCollectionEditorServiceV2 designCollectionEditorServiceV2 { set; get; } = default!;
        [Inject]
        private IEliteNavigationService EliteNavigationService { set; get; } = default!;

        /// <summary>
        /// Bound to Content, not to model, so Validate in SaveAsync checks the dialog content's
        /// annotations rather than the model being edited.
        /// </summary>
        private EditContext _editContext = default!;

        [CascadingParameter]
        public FluentDialog Dialog { set; get; } = default!;

        /// <summary>
        /// Holds the message and design UUID being edited; the model is rebuilt from it on every
        /// parameter set.
        /// </summary>
        [Parameter]
        public required DisplayElementDialogDTO Content { set; get; }

        private string[] FontFamilies { set; get; } = [];

        /// <summary>
        /// The option lists are enum names. The model stores the chosen names as strings, and they
        /// are turned back into enums with case-insensitive Enum.Parse, which throws on a name it
        /// cannot match.
        /// </summary>
        private string[] Directions { set; get; } = Enum.GetNames(typeof(EffectDirection));

        private string[] Styles { set; get; } = Enum.GetNames(typeof(EffectStyle));

        private string[] Alightment { set; get; } = Enum.GetNames(typeof(TextAlignment));

        private string[] FontStyles { set; get; } = Enum.GetNames(typeof(DesignFontStyle));

        /// <summary>
        /// Starts as DEFAULT so the handler in OnInitialized has a target before
        /// OnParametersSetAsync replaces it with the real values.
        /// </summary>
        private DisplayElementModel model = DisplayElementModel.DEFAULT;
        /// <summary>
        /// Preview image URL and estimated size, refreshed together by SetTextImageSrc.
        /// </summary>
        private string textimagesrc = string.Empty;
        private int textwidth;
        private int textheight;

        /// <summary>
        /// Lines are joined with this character for editing and split on it again when saving, so a
        /// line array round-trips unchanged.
        /// </summary>
        private const char WEBBROWSER_NEWLINE = '\n';


        /// <summary>
        /// Runs before OnParametersSetAsync, so this subscription attaches to the DEFAULT model.
        /// </summary>
        protected override void OnInitialized()
        {
            _editContext = new EditContext(Content);

            // Subscribe to model changes
            model.PropertyChanged += OnDisplayElementModelChanged;
        }

        private void OnDisplayElementModelChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // This method will trigger whenever a property in DisplayElementModel changes
            SetTextImageSrc();
        }

        /// <summary>
        /// Text lines are joined, so ["AB","C"] becomes "AB\nC". Colours become hex RGB strings,
        /// enums become their names and the combined font style flags are split into three
        /// booleans.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            // Set Model
            model = new DisplayElementModel
                        (
                            text: string.Join(WEBBROWSER_NEWLINE,Content!.MessageDTOV2.Text!),

                            fontFace: Content!.MessageDTOV2.Font.Face,
                            fontColorRGB: Content!.MessageDTOV2.Font.Color.AsHexRGB(),
                            fontSize: Content!.MessageDTOV2.Font.Size,
                            highlightDirection: Content!.MessageDTOV2.Effects.Highlight.Direction.ToString(),
                            highlightStyle: Content!.MessageDTOV2.Effects.Highlight.Style.ToString(),
                            highlightDepth: Content!.MessageDTOV2.Effects.Highlight.Depth,
                            highlightColorRGB: Content!.MessageDTOV2.Effects.Highlight.Color.AsHexRGB(),
                            shadowDirection: Content!.MessageDTOV2.Effects.Shadow.Direction.ToString(),
                            shadowStyle: Content!.MessageDTOV2.Effects.Shadow.Style.ToString(),
                            shadowDepth: Content!.MessageDTOV2.Effects.Shadow.Depth,
                            shadowColorRGB: Content!.MessageDTOV2.Effects.Shadow.Color.AsHexRGB(),

                            bold: (Content.MessageDTOV2.Font.Style & DesignFontStyle.BOLD) == DesignFontStyle.BOLD,
                            italic: (Content.MessageDTOV2.Font.Style & DesignFontStyle.ITALIC) == DesignFontStyle.ITALIC,
                            underline: (Content.MessageDTOV2.Font.Style & DesignFontStyle.UNDERLINE) == DesignFontStyle.UNDERLINE,
                            alignment: Content.MessageDTOV2.Effects.Alignment.ToString()
                        );
            // Subscrive to updates
            model.PropertyChanged += OnDisplayElementModelChanged;
            // Update Image
            SetTextImageSrc();

            // The preview is already set at this point, so it is rendered before the font list
            // arrives. A null Content falls back to an empty design UUID.
            string[] fontFamilies = await designCollectionEditorServiceV2.GetReferencedFontFamiliesFromDesignAsync(Content?.DesignUUID ?? string.Empty, System.Threading.CancellationToken.None);
            FontFamilies = fontFamilies;

            // What if the font face is not in the list of font families? Abort, programming error!
            if (!FontFamilies.Contains(model.FontFace))
            {
                // Stops setup when the message's face is missing from the design's families,
                // listing the families in the message.
                throw new InvalidOperationException($"Font face {model.FontFace} is not a valid font face. in list {string.Join(",", FontFamilies)}");
            }


            await base.OnParametersSetAsync();
        }

        /// <summary>
        /// Estimates width as the longest line's character count times 0.6 of the font size,
        /// truncated. For example, size 20 gives 12 per character, and "Hello\nHi" has 5 as its
        /// longest line, giving 60. Empty text gives 0.
        /// </summary>
        private int GetTextImageWidth()
        {
            if (string.IsNullOrEmpty(model.Text))
            {
                return 0;
            }
            // Split the text into lines (the image layout uses '\n')
            var lines = model.Text.Split(WEBBROWSER_NEWLINE);
            double approximateCharWidthRatio = 0.6; // Adjust if needed

            // Calculate the approximate width of each character based on font size
            double charWidth = model.FontSize * approximateCharWidthRatio;


            // Find the longest line in terms of character count
            int longestLine = lines.Max(line => line.Length);

            // Calculate the width as the longest line multiplied by the estimated character width
            int width = (int)(longestLine * charWidth);

            return width;
        }
        /// <summary>
        /// Estimates height as the line count times 1.2 of the font size, truncated. For example,
        /// two lines at size 20 give 2 × 24 = 48. Empty text gives 0.
        /// </summary>
        private int GetTextImageHeight()
        {
            if (string.IsNullOrEmpty(model.Text))
            {
                return 0;
            }
            var lines = model.Text.Split(WEBBROWSER_NEWLINE);

            // Approximate line height based on font size
            double lineHeight = model.FontSize * 1.2; // Approximately 1.2 times the font size for line height

            // Calculate the total height based on the number of lines
            int height = (int)(lines.Length * lineHeight);

            return height;
        }


        /// <summary>
        /// Computes the width and height first, because they are passed to the render call. The
        /// boolean style flags are OR-ed back into one font style. Colours are parsed from hex, and
        /// each effect's direction and depth are mapped to separate X and Y offsets. The text
        /// effect style is fixed at NORMAL, and two fixed zero arguments are passed.
        /// </summary>
        private void SetTextImageSrc()
        {
            textwidth = GetTextImageWidth();
            textheight = GetTextImageHeight();
            // Update the source of the rendered image
            textimagesrc = EliteNavigationService.GetRenderedText(
                Content!.DesignUUID,
                model.FontFace,
                string.Join(WEBBROWSER_NEWLINE,[model.Text]),
                model.FontSize,
                EliteToDraw.MapEliteAlignment(Enum.Parse<TextAlignment>(model.Alignment, ignoreCase: true)),
                EliteToDraw.MapEliteFontStyle((model.Bold? DesignFontStyle.BOLD : DesignFontStyle.NONE) |
                                              (model.Italic? DesignFontStyle.ITALIC : DesignFontStyle.NONE) |
                                              (model.Underline? DesignFontStyle.UNDERLINE : DesignFontStyle.NONE)),
                textwidth,
                textheight,
                EliteToDraw.MapEliteColorToDrawColor(ColorDTO.CreateFromHexRGB(model.FontColorRGB)),
                EliteToDraw.MapEliteColorToDrawColor(ColorDTO.CreateFromHexRGB(model.HighlightColorRGB)),
                EliteToDraw.MapEliteColorToDrawColor(ColorDTO.CreateFromHexRGB(model.ShadowColorRGB)),
                ZenroRo.Drawing.Abstractions.TextEffectStyle.NORMAL,
                EliteToDraw.MapEliteEffectStyle(Enum.Parse<EffectStyle>(model.HighlightStyle, ignoreCase : true)),
                EliteToDraw.MapEliteEffectStyle(Enum.Parse<EffectStyle>(model.ShadowStyle, ignoreCase: true)),
                0,
                0,
                EliteToDraw.MapXOffset(Enum.Parse<EffectDirection>(model.HighlightDirection, ignoreCase: true), model.HighlightDepth),
                EliteToDraw.MapYOffset(Enum.Parse<EffectDirection>(model.HighlightDirection, ignoreCase: true), model.HighlightDepth),
                EliteToDraw.MapXOffset(Enum.Parse<EffectDirection>(model.ShadowDirection, ignoreCase: true), model.ShadowDepth),
                EliteToDraw.MapYOffset(Enum.Parse<EffectDirection>(model.ShadowDirection, ignoreCase: true), model.ShadowDepth)
                );
        }


        /// <summary>
        /// Does nothing when validation fails, which leaves the dialog open. Every nested record is
        /// copied with `with`, so Content itself is left unmodified and untouched fields carry
        /// over.
        /// </summary>
        private async Task SaveAsync()
        {
            if (_editContext.Validate())
            {
                DisplayElementDialogDTO edited = Content! with
                {
                    MessageDTOV2 = Content.MessageDTOV2 with
                    {
                        Text = string.IsNullOrEmpty(model.Text) ? Array.Empty<string>() : model.Text.Split(WEBBROWSER_NEWLINE),
                        Font = Content.MessageDTOV2.Font with
                        {
                            Face = model.FontFace,
                            Color = ColorDTO.CreateFromHexRGB(model.FontColorRGB),
                            Size = model.FontSize,
                            Style = (model.Bold ? DesignFontStyle.BOLD : DesignFontStyle.NONE) |
                                    (model.Italic ? DesignFontStyle.ITALIC : DesignFontStyle.NONE) |
                                    (model.Underline ? DesignFontStyle.UNDERLINE : DesignFontStyle.NONE)
                        },
                        Effects = Content.MessageDTOV2.Effects with
                        {
                            Highlight = Content.MessageDTOV2.Effects.Highlight with
                            {
                                Color = ColorDTO.CreateFromHexRGB(model.HighlightColorRGB),
                                Depth = model.HighlightDepth,
                                Direction = Enum.Parse<EffectDirection>(model.HighlightDirection, ignoreCase: true),
                                Style = Enum.Parse<EffectStyle>(model.HighlightStyle, ignoreCase: true)
                            },
                            Shadow = Content.MessageDTOV2.Effects.Shadow with
                            {
                                Color = ColorDTO.CreateFromHexRGB(model.ShadowColorRGB),
                                Depth = model.ShadowDepth,
                                Direction = Enum.Parse<EffectDirection>(model.ShadowDirection, ignoreCase: true),
                                Style = Enum.Parse<EffectStyle>(model.ShadowStyle, ignoreCase: true)
                            },
                            Alignment=Enum.Parse<TextAlignment>(model.Alignment, ignoreCase:true)
                        }
                    }
                };
                // Closes the dialog with the edited copy as its result.
                await Dialog.CloseAsync(edited);
            }
        }

        /// <summary>
        /// Closes the dialog without a result, so no edits are returned.
        /// </summary>
        private async Task CancelAsync()
        {
            await Dialog.CancelAsync();
        }

        /// <summary>
        /// A selected toggle button is shown as Accent and an unselected one as Outline.
        /// </summary>
        private Appearance GetStyleAppearance(bool buttonSelected)
        {
            return buttonSelected ? Appearance.Accent : Appearance.Outline;
        }

        /// <summary>
        /// The comparison is case-sensitive, unlike the Enum.Parse calls elsewhere, so a name held
        /// in different case shows as unselected.
        /// </summary>
        private Appearance GetAlignmentAppearance(TextAlignment alignment)
        {
            return alignment.ToString() == model.Alignment ? Appearance.Accent : Appearance.Outline;
        }

        /// <summary>
        /// Removes the handler from whichever model is current. A model replaced in
        /// OnParametersSetAsync keeps its own subscription.
        /// </summary>
        public void Dispose()
        {
            // Unsubscribe to model changes
            if (model != null)
                model.PropertyChanged -= OnDisplayElementModelChanged;
        }
    }
}
