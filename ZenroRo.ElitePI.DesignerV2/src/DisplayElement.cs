/*
 * Represents one display item of a message (its kind, font, effects, optional media and text
 * lines) and converts it to and from ini section lines.
 * BuildMessageIniSectionLinesSuffixandValueOnly writes Font, Effects and numbered Text entries,
 * and GetSectionLineItems filters that output. ParseFontAndEffects and
 * BuildFromRawTextValuesXMessageX_TestXLines each return a modified copy made with a `with`
 * expression, so the element passed in keeps its own property values. The element's kind, chosen
 * from the first raw text value, decides whether the later values become Text or media Parameters.
 */
using ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;
using ZenroRo.Core.Tools;
using ZenroRo.Core.Tools.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.RegularExpressions;

namespace ZenroRo.ElitePI.DesignerV2;

/// <summary>
/// The positional parameters are redeclared as properties with setters, so they stay mutable and
/// can be changed in `with` expressions.
/// </summary>
public record DisplayElement(DisplayElementTypes DisplayElementType, FontEffects Effects, Font Font, Media? Media) : IInifileLineProvider
{
    /// <summary>
    /// Not a constructor parameter, so a new element starts with an empty text list until Text is
    /// assigned.
    /// </summary>
    private ValueListDV2<string> textValues = new ValueListDV2<string>();

    public DisplayElementTypes DisplayElementType
    { get; set; } = DisplayElementType;

    public FontEffects Effects
    { get; set; } = Effects;

    public Font Font
    { get; set; } = Font;

    public Media? Media
    { get; set; } = Media;

    /// <summary>
    /// A null Media stays null in the DTO, and Text is turned into an array.
    /// </summary>
    public DisplayElementDTO AsDTO() =>
        new DisplayElementDTO
        {
            DisplayElementType = this.DisplayElementType,
            Effects = this.Effects.AsDTO(),
            Font = this.Font.AsDTO(),
            Media = this.Media?.AsDTO(),
            Text = this.Text.ToArray()
        };

    /// <summary>
    /// Builds a new Text element on every access, with no media and empty text.
    /// </summary>
    public static DisplayElement Default =>
        new DisplayElement(DisplayElementTypes.Text, new FontEffects(), new Font("Arial", 15, Color.ColorFromHexString("$00000000"), Abstractions.DesignElements.DesignFontStyle.Regular), null);

    /// <summary>
    /// Font and Effects lines appear only when set, followed by Text lines numbered from 0 across
    /// the combined list, for example a MoviePlayback with placeholder ~a.wmv, parameter x and text
    /// hi gives Text0="~a.wmv", Text1="x", Text2="hi".
    /// </summary>
    internal IReadOnlyList<string> BuildMessageIniSectionLinesSuffixandValueOnly()
    {
        List<string> buildresult = new List<string>();
        if (this.Font is not null)
        {
            buildresult.Add($"Font={this.Font}");
        }
        if (this.Effects is not null)
        {
            buildresult.Add($"Effects={this.Effects}");
        }
        List<string> rawtext = new();
        switch (this.DisplayElementType)
        {
            case DisplayElementTypes.Text:
            case DisplayElementTypes.AliveTestMessage:
                {
                    rawtext.AddRange(this.Text);
                }
                break;
            case DisplayElementTypes.Flashes:
            // Media kinds put the placeholder first, then the media parameters, then the text, so
            // the reader can split them again by position.
            case DisplayElementTypes.MoviePlayback:
            case DisplayElementTypes.ClearText:
            case DisplayElementTypes.StreamingVideo:
            case DisplayElementTypes.LiveVideo:
                {
                    rawtext.Add(this.Media.Placeholder);
                    rawtext.AddRange(this.Media.Parameters);
                    rawtext.AddRange(this.Text);
                }
                break;
            // Other kinds add no Text lines, only Font and Effects.
            default:
                {
                }
                break;
        }
        buildresult.AddRange(rawtext.Select((x, i) => $"Text{i}=\"{x}\""));
        return buildresult;
    }

    /// <summary>
    /// A key missing from the section sets that property to null in the copy, replacing any value
    /// thisone had.
    /// </summary>
    internal static C ParseFontAndEffects<C>(C thisone, IniSection iniSection) where C : DisplayElement
    {
        Font? _font = null;
        FontEffects? _fonteffects = null;
        var rawfont = iniSection.GetValueAsRawStringSingleOrDefault("Font", null);
        if (rawfont is not null)
        {
            _font = DesignerV2.Font.Parse(rawfont);
        }
        var rawFontEffects = iniSection.GetValueAsRawStringSingleOrDefault("Effects", null);
        if (rawFontEffects is not null)
        {
            _fonteffects = FontEffects.Parse(rawFontEffects);
        }
        C newone = thisone with
        {
            Font = _font,
            Effects = _fonteffects
        };
        return newone;
    }

    /// <summary>
    /// Sorts the raw values into an element kind by looking at the first value.
    /// </summary>
    internal static C BuildFromRawTextValuesXMessageX_TestXLines<C>(C thisone, string[]? rawtext) where C : DisplayElement
    {
        // With no values the element becomes an alive test message, Media is cleared and Text is
        // left as it was.
        if (rawtext is null || !rawtext.Any())
        {
            C ondisplaytest = thisone with
            {
                DisplayElementType = DisplayElementTypes.AliveTestMessage,
                Media = null
            };
            return ondisplaytest;
        }
        Regex ripquotesout = new Regex(@"^""(.*)""$");
        // Unquoted values are wrapped in quotes so that every value matches the pattern, and the
        // quotes are then stripped, so "\"a\"" and "a" both give a. Because the dot does not match
        // a newline, a value that contains one fails the match and is dropped.
        var parametersanddata = rawtext.Select(x => ripquotesout.IsMatch(x) ? x : $"\"{x}\"")
            .ToList()
            .Select(x => new { Match = ripquotesout.Matches(x), Value = x })
            .Where(X => X.Match.Count == 1)
            .Where(x => x.Match[0].Groups.Count == 2)
            .Select(x => new { NoQuotes = x.Match[0].Groups[1].Value, Original = x.Value })
            .ToList();
        Regex swffile = new Regex(@"^~.*\.swf$", RegexOptions.IgnoreCase);
        Regex mediafile = new Regex(@"^~.*\.(wmv|avi|mpg)$", RegexOptions.IgnoreCase);
        // The checks run in this order, so a first value such as ~LiveVideo.swf counts as live
        // video and not as Flash.
        var f = parametersanddata[0].NoQuotes;
        if (!f.StartsWith("~LiveVideo", StringComparison.OrdinalIgnoreCase))
        {
            if (!f.StartsWith("~StreamingVideo", StringComparison.OrdinalIgnoreCase))
            {
                if (!swffile.IsMatch(f))
                {
                    if (!mediafile.IsMatch(f))
                    {
                        // A first value without a leading tilde is plain text, so every value,
                        // including the first, becomes Text.
                        if (!f.StartsWith("~", StringComparison.OrdinalIgnoreCase))
                        {
                            C textline = thisone with
                            {
                                DisplayElementType = DisplayElementTypes.Text,
                                Media = null,
                                Text = parametersanddata.Select(x => x.NoQuotes).ToList()
                            };
                            return textline;
                        }
                        else
                        {
                            //Image file
                            C textline = thisone with
                            {
                                DisplayElementType = DisplayElementTypes.ClearText,
                                Text = parametersanddata.Skip(1).Select(x => x.NoQuotes).ToList(),
                                Media = new Media { Placeholder = f, Parameters = new List<string>() }
                            };
                            // Unlike the other media kinds, ClearText keeps the placeholder with
                            // empty Parameters and moves the remaining values into Text.
                            return textline;
                        }
                    }
                    else
                    {
                        //Movie playback
                        C movieplayback = thisone with
                        {
                            DisplayElementType = DisplayElementTypes.MoviePlayback,
                            Media = new Media
                            {
                                Placeholder = f,
                                Parameters = parametersanddata.Skip(1).Select(x => x.NoQuotes).ToList()
                            }
                        };
                        // For the movie, Flash, streaming and live kinds, the remaining values
                        // become Media.Parameters and Text keeps whatever thisone had.
                        return movieplayback;
                    }
                }
                else
                {
                    //Flashes
                    C flashess = thisone with
                    {
                        DisplayElementType = DisplayElementTypes.Flashes,
                        Media = new Media
                        {
                            Placeholder = f,
                            Parameters = parametersanddata.Skip(1).Select(x => x.NoQuotes).ToList()
                        }
                    };
                    return flashess;
                }
            }
            else
            {
                //Streaming Video
                C stream = thisone with
                {
                    DisplayElementType = DisplayElementTypes.StreamingVideo,
                    Media = new Media
                    {
                        Placeholder = f,
                        Parameters = parametersanddata.Skip(1).Select(x => x.NoQuotes).ToList()
                    }
                };
                return stream;
            }
        }
        else
        {
            //Live Video
            C stream = thisone with
            {
                DisplayElementType = DisplayElementTypes.LiveVideo,
                Media = new Media
                {
                    Placeholder = f,
                    Parameters = parametersanddata.Skip(1).Select(x => x.NoQuotes).ToList()
                }
            };
            return stream;
        }
    }

    public ValueListDV2<string> Text
    {
        get
        {
            return textValues;
        }
        set
        {
            // Replaces the whole list object rather than copying its items.
            textValues = value;
        }
    }

    /// <summary>
    /// Text lines are joined with the platform newline, and a null Media shows as empty.
    /// </summary>
    public override string ToString() =>
        $"{{Font={this.Font}; Effects={Effects}; Media={Media?.Placeholder}; Text={string.Join(Environment.NewLine, Text)}}}";

    /// <summary>
    /// A line is kept only when no omit function returns true for it, so an empty array keeps every
    /// line.
    /// </summary>
    public IReadOnlyList<string> GetSectionLineItems(Func<string, bool>[] omitfuncs) =>
        this.BuildMessageIniSectionLinesSuffixandValueOnly().Where(x => omitfuncs.All(z => !z(x))).ToList();
}
