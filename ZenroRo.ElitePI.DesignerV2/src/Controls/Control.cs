/*
 * Turns one INI section into a control and back into lines. ParseControlBase must run first. It
 * stores the section, reads Location, the three type keys, font, effects and TextN values, and
 * checks that type, advtype and emstype fit together. GetSectionLineItems then writes those parsed
 * fields back out and appends the section's remaining raw lines, dropping the keys it already
 * wrote. Subclasses use ReadDisplayElementLines to turn numbered key groups such as FScan3-Text1
 * into display elements, and the font and file-path queries read the same stored section.
 */
using ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace ZenroRo.ElitePI.DesignerV2.Controls;

/// <summary>
/// Base class of all Control Elements. Must implement Type
/// </summary>
public abstract class Control : IInifileSectionProvider, IInifileLineProvider
{
    /// <summary>
    /// Starts as an empty section until ParseControlBase replaces it; its raw lines are re-emitted
    /// by GetSectionLineItems and scanned by the font and file-path queries.
    /// </summary>
    protected IniSection IniSection { get; set; } = new IniSection();
    public DisplayElement DisplayElement { get; set; }
    public Location Location { get; set; } = new Location();
    /// <summary>
    /// These read-only values all come from Location, so replacing Location changes them together.
    /// </summary>
    public Rect Bounds => this.Location.Bounds;

    public int CarNumber => this.Location.CarNumber;

    public bool Locked => this.Location.Locked;

    public string Name => this.Location.ElementName;

    public bool Visible => this.Location.Visible;

    public virtual string Type { get; set; }
    public virtual string AdvType { get; set; }
    public virtual string EMSType { get; set; }
    public virtual string SectionName => this.IniSection.SectionName;

    /// <summary>
    /// Writes the parsed fields first and the untouched raw lines last. For example, Type
    /// "AdvancedType" with AdvType "X" yields "advtype=X" and no type= line.
    /// </summary>
    public virtual IReadOnlyList<string> GetSectionLineItems(Func<string, bool>[] omitfuncs)
    {
        var link = new List<string>();
        ArgumentException.ThrowIfNullOrWhiteSpace(this.Type, "GetSectionLineItems type is required for control");
        if (Type != "AdvancedType" && !string.IsNullOrWhiteSpace(AdvType))
        {
            throw new ArgumentOutOfRangeException(nameof(AdvType), "type and advtype are mutual exclusive");
        }
        if (Type != "EMSType" && !string.IsNullOrWhiteSpace(EMSType))
        {
            throw new ArgumentOutOfRangeException(nameof(EMSType), "type and emstype are mutual exclusive");
        }
        // The marker types AdvancedType and EMSType are not written, because the advtype= or
        // emstype= line carries that information.
        if (Type != "AdvancedType" && Type != "EMSType") link.Add($"type={Type}");
        if (!string.IsNullOrWhiteSpace(AdvType)) link.Add($"advtype={AdvType}");
        if (!string.IsNullOrWhiteSpace(EMSType)) link.Add($"emstype={EMSType}");
        if (Location is not null) link.AddRange(Location.GetSectionLineItems());
        if (DisplayElement is not null) link.AddRange(DisplayElement.GetSectionLineItems([]));

        // Adds a filter for raw lines whose keys were already produced above, so they are not
        // written twice; the "Text" prefix covers every TextN line. The prefixes must match
        // exactly, including case.
        var omitfuncs2 = omitfuncs.Union([
            item => (new[] { "Location=", "advtype=", "emstype=", "type=", "Font=", "Effects=", "Text" }).Any(x => item.StartsWith(x))
        ]).ToArray();
        var extra = IniSection.GetSectionLineItems(omitfuncs2).ToList();

        link.AddRange(extra);
        return link;
    }
    /// <summary>
    /// Fills the given control in place and returns that same instance; a null section or control
    /// throws before anything is read.
    /// </summary>
    public static Control ParseControlBase(IniSection section, Control control)
    {
        if (control is null) throw new ArgumentNullException(nameof(control));
        control.IniSection = section ?? throw new ArgumentNullException(nameof(section));

        // If there is no Location key, the control keeps the Location it already had.
        var locationstrmaybe = section.GetValueAsTextSingleOrDefault("Location", null);
        if (locationstrmaybe is not null) control.Location = Location.Parse(locationstrmaybe, new Location());

        control.AdvType = section.GetValueAsTextSingleOrDefault("advtype", null);
        control.EMSType = section.GetValueAsTextSingleOrDefault("emstype", null);
        control.Type = section.GetValueAsTextSingleOrDefault("type", null);
        if (control.AdvType is null && control.Type is not null)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(control.Type, "type is required, unless advtype specified");
        }

        if (control.AdvType is not null && control.Type is not null && control.Type != "AdvancedType")
        {
            throw new ArgumentOutOfRangeException(nameof(control.AdvType), "type and advtype are mutual exclusive");
        }
        if (control.EMSType is not null && control.Type is not null && control.Type != "EMSType")
        {
            throw new ArgumentOutOfRangeException(nameof(control.AdvType), "type and emstype are mutual exclusive");
        }
        if (control.EMSType is not null && control.AdvType is not null)
        {
            throw new ArgumentOutOfRangeException(nameof(control.AdvType), "advtype and emstype are mutual exclusive");
        }
        // advtype alone is not enough, because a type=AdvancedType key must also be present.
        // EMSControl's Type getter returns a constant, so this never throws for it.
        if (string.IsNullOrWhiteSpace(control.Type))
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(control.Type, "type is required");
        }

        control.DisplayElement = DisplayElement.ParseFontAndEffects<DisplayElement>(DisplayElement.Default, section);

        // Matches any key that begins with Text followed by digits. Values are appended in section
        // order, not in numeric order, and each has one pair of surrounding quotes stripped.
        var regex = new Regex("^Text(\\d+)");
        section.GetItemNameAndValues().Where(item => regex.IsMatch(item.keyName)).ToList()
                .ForEach(item => control.DisplayElement.Text.Add(RemoveQuotes(item.keyValue)));
        return control;
    }

    public virtual IReadOnlyList<string> GetSectionReferencedFilePaths()
    {
        return IniSection.GetSectionReferencedFilePaths();
    }

    /// <summary>
    /// Gathers the parsed display font's face plus the face of each Font= or prefixed line such as
    /// "Message1-Font=…". Lines that Font.TryParse rejects are skipped, and duplicates are removed.
    /// </summary>
    public virtual List<string> GetFontFamilies(params Func<string, bool>[] omitfuncs)
    {
        var link = new List<string>();
        if (DisplayElement?.Font?.Face is not null) link.Add(DisplayElement.Font.Face);
        // Group 1 captures everything after "Font=", whether or not a word-and-hyphen prefix comes
        // before it.
        var regex = new Regex("^(?:\\w+\\-)?Font=(.*)$");
        var fontlines = new List<string>();
        if (IniSection is not null)
        {
            fontlines.AddRange(
                IniSection.GetSectionLineItems(omitfuncs)
                .Select(x => new { match = regex.Matches(x), value = x })
                .Where(X => X.match.Count == 1).Where(x => x.match[0].Groups.Count == 2)
                .Select(x => x.match[0].Groups[1].Value).Distinct().ToList()
            );
        }
        foreach (var fontline in fontlines)
        {
            if (Font.TryParse(fontline, out var font))
            {
                link.Add(font.Face);
            }
        }
        return [.. link.Distinct()];
    }

    /// <summary>
    /// Strips quotes only when both ends are quotes and the length is at least 2, so "\"\"" becomes
    /// an empty string and a lone quote is returned unchanged. Null input throws, because Length is
    /// read.
    /// </summary>
    public static string RemoveQuotes(string input)
    {
        if (input.Length > 1 && input.StartsWith("\"") && input.EndsWith("\""))
        {
            var pglink = (string)input.Clone();
            return pglink[1..(pglink.Length - 1)];
        }
        return input;
    }

    /// <summary>
    /// Reads DisplayElement and Location directly, so both must be set, as ParseControlBase does.
    /// </summary>
    public virtual ControlDTO AsDTO()
    {
        return new ControlDTO()
        {
            AdvType = AdvType,
            EMSType = EMSType,
            BaseElement = DisplayElement.AsDTO(),
            Location = Location.AsDTO(),
            Type = Type,
            Bounds = Bounds.AsDTO(),
            CarNumber = CarNumber,
            Locked = Locked,
            Name = Name,
            Visible = Visible,
            SectionName = SectionName,
        };
    }
    /// <summary>
    /// Always throws; controls are only built by parsing sections.
    /// </summary>
    public static Control CreateFromDTO(ControlDTO value)
    {
        throw new NotSupportedException("We have not reason to create controls from a DTO Too complex");
    }
    /// <summary>
    /// Subclasses can override this; the base version returns the same DTO as AsDTO.
    /// </summary>
    public virtual ControlDTO AsVirtualDTO()
    {
        return AsDTO();
    }

    /// <summary>
    /// Helper reader of common elements for Message ECS and Floor ECS
    /// </summary>
    protected static List<DE> ReadDisplayElementLines<DE>(IniSection section, string prefix, Func<int, DE> builderfunc) where DE : DisplayElement
    {
        var link = new List<DE>();
        var lines = section.GetItemNameAndValues().Where(item => item.keyName.StartsWith(prefix)).ToList();
        // Captures the first run of digits after a non-digit prefix, and requires a non-digit plus
        // at least one more character after it. For example, "FScan3-Text1" gives 3, while
        // "FScan3" alone does not match.
        var groupbynumber_regex = new Regex("^\\D+(\\d+)\\D.+"); //MFScan3

        // int.Parse throws on a digit run too large for an int.
        var q0 = lines.Select(x => new { match = groupbynumber_regex.Matches(x.keyName), kv = x })
                .Where(X => X.match.Count == 1).Where(x => x.match[0].Groups.Count == 2)
                .Select(x => new { LineNumber = int.Parse(x.match[0].Groups[1].Value), x.kv }).ToList();
        // Each distinct number becomes exactly one display element, with the number passed to
        // builderfunc.
        foreach (var q1 in q0.GroupBy(a => a.LineNumber, a => a.kv))
        {
            //we have at least 1 line.
            //we do NOT have any guarantee of an order.
            var effectsmaybe = new FontEffects();
            // Only the first key ending in -Effects is used; with none, the group gets default
            // effects.
            var wepgosamethingtogetmatch = q1.Where(x => x.keyName.EndsWith("-Effects")).ToList();
            if (wepgosamethingtogetmatch.Any())
            {
                effectsmaybe = FontEffects.Parse(wepgosamethingtogetmatch.First().keyValue);
            }
            Font fontmaybe = null;
            var wepgosamethingtogetmatch2 = q1.Where(x => x.keyName.EndsWith("-Font")).ToList();
            if (wepgosamethingtogetmatch2.Any())
            {
                fontmaybe = Font.Parse(wepgosamethingtogetmatch2.First().keyValue);
            }
            else throw new ArgumentException("Font is required");

            //Message1-Font 
            //FScan2-Text1
            var regex2 = new Regex("^\\w+\\d+-Text(\\d+)");
            // Takes N from keys like "FScan2-Text3", so N is 3 here; these values are sorted by N
            // below because the group's order is not guaranteed.
            var q = q1.Select(x => new { kv = x, match = regex2.Matches(x.keyName) })
                .Where(X => X.match.Count == 1).Where(x => x.match[0].Groups.Count == 2)
                .Select(x => new { x.kv, LineNumber = int.Parse(x.match[0].Groups[1].Value) })
                .ToList();
            // The empty with copies the record, so setting Effects and Font does not change the
            // instance builderfunc returned, such as a shared Default.
            var elementnew = (DE)((DisplayElement)builderfunc(q1.Key) with { });
            elementnew.Effects = effectsmaybe;
            elementnew.Font = fontmaybe;
            var element = elementnew;

            // Passes the text values ordered by their TextN number, giving Text1 before Text2
            // regardless of their order in the section.
            element = DisplayElement.BuildFromRawTextValuesXMessageX_TestXLines(element, [.. q.OrderBy(x => x.LineNumber).Select(x => x.kv.keyValue)]);
            link.Add(element);
        }
        return link;
    }
}
