/*
 * Renders a preview of one message shown in one control of a design, as nested SVG.
 * OnParametersSetAsync validates inputs, picks the background and text image sources, then
 * computes the cropped view box, clip paths and scale into fields that the render methods read.
 * The outer svg has the final pixel size; a scaled group holds an inner svg whose viewBox crops
 * the design to the control plus padding. The background is drawn blurred and hatched outside the
 * control and sharp inside it. The message content (video, a Flash placeholder, or media image
 * with text overlay) is drawn at the control's position, clipped to its rectangle.
 */
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using System.Linq.Expressions;
using static System.Math;

namespace ZALNOTOR.UI.Components.Components.Controls.Svg;

public class SvgMessageViewer : ComponentBase
{
    /// <summary>
    /// Each id is a new GUID per component instance, so the url(#id) references in one viewer's
    /// defs do not collide with those of another viewer on the same page.
    /// </summary>
    readonly string blurrefid = Guid.NewGuid().ToString();
    readonly string linerefid = Guid.NewGuid().ToString();
    readonly string backgroundclippathrefid = Guid.NewGuid().ToString();
    readonly string controlclippathrefid = Guid.NewGuid().ToString();
    readonly string mediaclippathrefid = Guid.NewGuid().ToString();
    readonly string textclippathrefid = Guid.NewGuid().ToString();

    string backgroundimagesrc = string.Empty;
    string textimagesrc = string.Empty;

    string backgroundclippath = string.Empty;
    string controlclippath = string.Empty;

    /// <summary>
    /// outterbox holds the pixel size of the outer svg and viewbox the cropped region in design
    /// coordinates. Both are filled by SetViewBox before the first render reads them.
    /// </summary>
    RectDTO outterbox = null!;
    RectDTO viewbox = null!;
    /// <summary>
    /// Stays at 1 until SetViewBox picks a scale; if no Scale, ScreenHeight or ScreenWidth is
    /// given, it keeps its current value.
    /// </summary>
    double actualscale = 1;

    [Inject] ILogger<SvgMessageViewer> logger { get; set; } = null!;
    [Inject] public IEliteNavigationService eliteNavigationService { get; set; } = null!;

    [Parameter] public required DesignDTOV2? Design { get; set; }
    [Parameter] public string Style { get; set; } = string.Empty;
    [Parameter] public required ControlDTOV2 Control { get; set; }
    [Parameter] public required MessageDTOV2 Message { get; set; }
    [Parameter] public double? Scale { get; set; }
    [Parameter] public int? ScreenHeight { get; set; }
    [Parameter] public int? ScreenWidth { get; set; }
    /// <summary>
    /// Fraction of the control's size added as margin on each side; CheckForNulls rejects values
    /// outside (0, 1].
    /// </summary>
    [Parameter] public double PaddingPercentage { get; set; } = 0.05;
    [Parameter] public bool ShowBackground { get; set; } = true;


    protected override Task OnParametersSetAsync()
    {
        // Runs first so the later steps can dereference Design, Control, Location, Background and
        // Resolution without checks.
        CheckForNulls();

        SetBackgroundClipPath();
        SetTextClipPath();
        SetViewBox();

        return base.OnParametersSetAsync();
    }

    private void SetViewBox()
    {
        // Padding is truncated to whole units: a 400x200 control with 0.05 gets 20 horizontally
        // and 10 vertically.
        var horizontalpadding = (int)(Control.Location.Width * PaddingPercentage);
        var verticalpadding = (int)(Control.Location.Height * PaddingPercentage);

        // Left and Top are clamped at 0 so the view never starts outside the design. Control at
        // (100, 50) sized 400x200 gives Left 80 and Top 40.
        viewbox = new()
        {
            Left = Max(0, Control.Location.Left - horizontalpadding),
            Top = Max(0, Control.Location.Top - verticalpadding),
        };
        // Width and Height are capped at the design resolution; the example above gives
        // min(resolution width, 440) by min(resolution height, 220).
        viewbox = viewbox with
        {
            Width = Min(Design!.Resolution.Width, Control.Location.Width + (2 * horizontalpadding)),
            Height = Min(Design!.Resolution.Height, Control.Location.Height + (2 * verticalpadding))
        };

        // The view box is traced clockwise and the control rectangle counter-clockwise. Combined
        // into one path under SVG's default nonzero fill rule, the control area becomes a hole, so
        // the background clip covers only the padding around the control.
        string desginclippath = $"M {viewbox.Left},{viewbox.Top} h{viewbox.Width} v{viewbox.Height} h{-1 * viewbox.Width} Z";
        string controlclippath = $"M{Control.Location.Left},{Control.Location.Top} v{Control.Location.Height} h{Control.Location.Width} v{-1 * Control.Location.Height} Z";

        this.backgroundclippath = desginclippath + " " + controlclippath;
        this.controlclippath = controlclippath;

        double? viewboxscale1 = null;
        double? viewboxscale2 = null;

        // A ScreenHeight or ScreenWidth alone fits that dimension. When both are given, the
        // smaller factor wins so the whole view fits. Example: a 440x220 view with width 880 and
        // height 330 gives 2 and 1.5, so 1.5 is used.
        if (ScreenHeight.HasValue)
        {
            viewboxscale1 = ScreenHeight.Value / (double)viewbox.Height;
            this.actualscale = viewboxscale1.Value;
        }

        if (ScreenWidth.HasValue)
        {
            viewboxscale2 = ScreenWidth.Value / (double)viewbox.Width;
            this.actualscale = viewboxscale2.Value;
        }

        if (viewboxscale1 != null && viewboxscale2 != null)
        {
            this.actualscale = Min(viewboxscale1.Value, viewboxscale2.Value);
        }

        if (Scale.HasValue)
        {
            // Scale cannot be combined with ScreenWidth or ScreenHeight; either pairing throws
            // ArgumentOutOfRangeException.
            ArgumentOutOfRangeException.ThrowIfEqual(this.ScreenWidth.HasValue, true);
            ArgumentOutOfRangeException.ThrowIfEqual(this.ScreenHeight.HasValue, true);

            this.actualscale = Scale.Value;
        }

        // Only Width and Height of outterbox are used when rendering, truncated to whole pixels:
        // 440x220 at 1.5 gives 660x330.
        this.outterbox = viewbox with
        {
            Width = (int)(viewbox.Width * actualscale),
            Height = (int)(viewbox.Height * actualscale),
        };


    }

    /// <summary>
    /// The text preview is set only when the message has text; otherwise it is cleared so nothing
    /// is rendered.
    /// </summary>
    private void SetTextClipPath()
    {
        if (Message.Text.Count > 0)
        {
            textimagesrc = Message.PreviewTextURL;
        }
        else
        {
            textimagesrc = string.Empty;
        }
    }

    private void SetBackgroundClipPath()
    {
        // When ShowBackground is false the source is left untouched, so it stays empty unless an
        // earlier parameter set filled it.
        if (ShowBackground)
        {
            backgroundimagesrc = eliteNavigationService.GetDesignCollectionMedia(Design!.Background.MediaUUID);
        }
    }

    private void CheckForNulls()
    {
        ArgumentNullException.ThrowIfNull(this.Design);
        ArgumentNullException.ThrowIfNull(this.Control);
        ArgumentNullException.ThrowIfNull(this.Control.Location);
        ArgumentNullException.ThrowIfNull(this.Message);
        ArgumentNullException.ThrowIfNull(this.Design.Background);
        ArgumentNullException.ThrowIfNull(this.Design.Resolution);

        // ThrowIfEqual against true throws whenever the condition holds, so PaddingPercentage must
        // be greater than 0 and at most 1.
        ArgumentOutOfRangeException.ThrowIfEqual(this.PaddingPercentage <= 0, true);
        ArgumentOutOfRangeException.ThrowIfEqual(this.PaddingPercentage > 1, true);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Design is null)
        {
            return;
        }

        // ErrorBoundary catches exceptions thrown while rendering the viewer content and shows its
        // error content in place of the viewer.
        builder.OpenComponent<ErrorBoundary>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)RenderViewer);
        builder.CloseComponent();
    }

    /// <summary>
    /// Sequence numbers run in one increasing series across the helper methods (2-7, 8-28, 30-35,
    /// 36-59, 61-72, 73-108). New elements must take unused numbers that keep that order.
    /// </summary>
    private void RenderViewer(RenderTreeBuilder builder)
    {
        builder.OpenElement(2, "div");
        // The div takes the scaled pixel size so surrounding layout reserves the right space;
        // max-width caps it at the container width.
        builder.AddAttribute(3, "style", $"max-width: 100%;height:{outterbox.Height}px;width:{outterbox.Width}px;");
        builder.OpenElement(4, "svg");
        builder.AddAttribute(5, "width", outterbox.Width);
        builder.AddAttribute(6, "height", outterbox.Height);
        builder.AddAttribute(7, "style", Style);

        RenderDefinitions(builder);

        builder.OpenElement(30, "g");
        // The inner svg is sized in view-box units; scaling the group by actualscale stretches it
        // to the outer svg's pixel size.
        builder.AddAttribute(31, "transform", $"scale({actualscale})");
        builder.OpenElement(32, "svg");
        builder.AddAttribute(33, "width", viewbox.Width);
        builder.AddAttribute(34, "height", viewbox.Height);
        // Maps the cropped design region to the inner svg's area, so later content can use plain
        // design coordinates.
        builder.AddAttribute(35, "viewBox", $"{viewbox.Left} {viewbox.Top} {viewbox.Width} {viewbox.Height}");

        RenderBackground(builder);

        builder.OpenElement(61, "g");
        // Moves the origin to the control's top-left corner, so the message content below is drawn
        // from 0,0 in the control's own coordinates.
        builder.AddAttribute(62, "transform", $"translate({Control.Location.Left},{Control.Location.Top})");
        builder.OpenElement(63, "clipPath");
        builder.AddAttribute(64, "id", mediaclippathrefid);
        builder.OpenElement(65, "rect");
        // The clip rectangle reaches one unit past the control on every side, hence -1 and the +2
        // on width and height.
        builder.AddAttribute(66, "x", "-1");
        builder.AddAttribute(67, "y", "-1");
        builder.AddAttribute(68, "width", Control.Location.Width + 2);
        builder.AddAttribute(69, "height", Control.Location.Height + 2);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(71, "g");
        builder.AddAttribute(72, "style", $"clip-path:url(#{mediaclippathrefid})");
        RenderMessageContent(builder);
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderDefinitions(RenderTreeBuilder builder)
    {
        builder.OpenElement(8, "defs");

        builder.OpenElement(9, "clipPath");
        builder.AddAttribute(10, "id", backgroundclippathrefid);
        builder.OpenElement(11, "path");
        builder.AddAttribute(12, "d", backgroundclippath);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(14, "clipPath");
        builder.AddAttribute(15, "id", controlclippathrefid);
        builder.OpenElement(16, "path");
        builder.AddAttribute(17, "d", controlclippath);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(19, "filter");
        builder.AddAttribute(20, "id", blurrefid);
        // A light Gaussian blur used to soften the background around the control.
        builder.AddMarkupContent(21, "<feGaussianBlur in=\"SourceGraphic\" stdDeviation=\"1\"></feGaussianBlur>");
        builder.CloseElement();

        // A 10x10 tile with a black and a white diagonal at half opacity. The lines run to 11 so
        // they cross the tile edge, which leaves no gaps between tiles.
        builder.OpenElement(23, "pattern");
        builder.AddAttribute(24, "id", linerefid);
        builder.AddAttribute(25, "patternUnits", "userSpaceOnUse");
        builder.AddAttribute(26, "width", "10");
        builder.AddAttribute(27, "height", "10");
        builder.AddMarkupContent(28,
            "<line x1=\"0\" y1=\"0\" x2=\"11\" y2=\"11\" stroke=\"black\" stroke-opacity=\"0.5\" stroke-width=\"1\"></line>" +
            "<line x1=\"11\" y1=\"0\" x2=\"0\" y2=\"11\" stroke=\"white\" stroke-opacity=\"0.5\" stroke-width=\"1\"></line>");
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Paint order matters: the blurred image fills the padding ring, the sharp image fills the
    /// control hole, then the hatched blurred rectangle is painted over the ring.
    /// </summary>
    private void RenderBackground(RenderTreeBuilder builder)
    {
        builder.OpenElement(36, "g");

        builder.OpenElement(37, "image");
        builder.AddAttribute(38, "clip-path", $"url(#{backgroundclippathrefid})");
        builder.AddAttribute(39, "filter", $"url(#{blurrefid})");
        builder.AddAttribute(40, "href", backgroundimagesrc);
        builder.AddAttribute(41, "width", Design?.Resolution.Width);
        builder.AddAttribute(42, "height", Design?.Resolution.Height);
        builder.AddAttribute(43, "alt", "Background for the design");
        builder.CloseElement();

        builder.OpenElement(45, "image");
        builder.AddAttribute(46, "clip-path", $"url(#{controlclippathrefid})");
        builder.AddAttribute(47, "href", backgroundimagesrc);
        builder.AddAttribute(48, "width", Design?.Resolution.Width);
        builder.AddAttribute(49, "height", Design?.Resolution.Height);
        builder.AddAttribute(50, "alt", "Background for the design");
        builder.CloseElement();

        builder.OpenElement(52, "rect");
        builder.AddAttribute(53, "clip-path", $"url(#{backgroundclippathrefid})");
        builder.AddAttribute(54, "filter", $"url(#{blurrefid})");
        builder.AddAttribute(55, "x", "0");
        builder.AddAttribute(56, "y", "0");
        builder.AddAttribute(57, "width", Design?.Resolution.Width);
        builder.AddAttribute(58, "height", Design?.Resolution.Height);
        builder.AddAttribute(59, "fill", $"url(#{linerefid})");
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Picks what to draw from the message's display element type; any type other than Video or
    /// Flash falls to the image branch.
    /// </summary>
    private void RenderMessageContent(RenderTreeBuilder builder)
    {
        var width = Control.Location.Width;
        var height = Control.Location.Height;

        if (Message?.DisplayElementType == DisplayElementTypes.Video)
        {
            // A foreignObject embeds an HTML video in the SVG; autoplay, loop and muted let the
            // preview play on its own and repeat.
            builder.OpenElement(73, "foreignObject");
            builder.AddAttribute(74, "class", "foreign-object-control");
            builder.AddAttribute(75, "x", "0");
            builder.AddAttribute(76, "y", "0");
            builder.AddAttribute(77, "width", width);
            builder.AddAttribute(78, "height", height);
            builder.OpenElement(79, "video");
            builder.AddAttribute(80, "width", width);
            builder.AddAttribute(81, "height", height);
            builder.AddAttribute(82, "autoplay", "autoplay");
            builder.AddAttribute(83, "loop", "loop");
            builder.AddAttribute(84, "muted", "muted");
            builder.OpenElement(85, "source");
            builder.AddAttribute(86, "src", eliteNavigationService.GetDesignCollectionMedia(Message.Media.MediaUUID));
            builder.CloseElement();
            builder.AddMarkupContent(87, "Your browser does not support HTML video.");
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (Message?.DisplayElementType == DisplayElementTypes.Flash)
        {
            // Flash content is not played; a half-transparent green box, a label and an icon stand
            // in for it.
            builder.OpenElement(88, "rect");
            builder.AddAttribute(89, "rx", "0");
            builder.AddAttribute(90, "ry", "0");
            builder.AddAttribute(91, "width", width);
            builder.AddAttribute(92, "height", height);
            builder.AddAttribute(93, "style", "fill:green;stroke:black;stroke-width:2;opacity:0.5");
            builder.CloseElement();
            builder.AddMarkupContent(94, "<text x=\"0\" y=\"0\" fill=\"White\" style=\"font-size:xx-large;\"><tspan dy=\"1em\" x=\"1em\">Flash Content</tspan></text>");
            builder.OpenElement(95, "g");
            // A 400x200 control gives translate(100,50) and a FitWidth of 100, half the smaller
            // side.
            builder.AddAttribute(96, "transform", $"translate({width / 4},{height / 4})");
            builder.OpenComponent<FlashIcon>(97);
            builder.AddComponentParameter(98, "FitWidth", Min(width, height) / 2);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else
        {
            // Media and text are optional and independent; the text image comes later, so it is
            // painted over the media image.
            builder.OpenElement(99, "g");
            if (Message?.Media != null)
            {
                builder.OpenElement(100, "image");
                builder.AddAttribute(101, "href", eliteNavigationService.GetDesignCollectionMedia(Message.Media.MediaUUID));
                builder.AddAttribute(102, "width", width);
                builder.AddAttribute(103, "height", height);
                builder.CloseElement();
            }
            if (!string.IsNullOrEmpty(textimagesrc))
            {
                builder.OpenElement(104, "image");
                builder.AddAttribute(105, "href", textimagesrc);
                builder.AddAttribute(106, "width", width);
                builder.AddAttribute(107, "height", height);
                builder.AddAttribute(108, "alt", "Message text");
                builder.CloseElement();
            }
            builder.CloseElement();
        }
    }
}
