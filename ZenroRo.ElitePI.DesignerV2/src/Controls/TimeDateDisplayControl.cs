/*
 * Reads and writes a time/date control whose extra settings are two line format strings. Parse
 * reads both formats, with null when they are absent, and then parses the base control. When the
 * section is written, original lines starting with either key are dropped and rebuilt from the
 * properties.
 */
using ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;
using ZenroRo.ElitePI.DesignerV2.Controls;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZenroRo.ElitePI.DesignerV2.Controls;

public class TimeDateDisplayControl : Control
{
    private const string FIRSTLINEFORMAT = "FirstLineFormat";
    private const string SECONDLINEFORMAT = "SecondLineFormat";

    public override string Type => ControlTypes.TimeDate;

    public string FirstLineFormat {  get; set; }
    public string SecondLineFormat { get; set; }

    internal static TimeDateDisplayControl Parse(IniSection section, TimeDateDisplayControl control)
    {
        // The formats are stored on the instance passed in, so a null control cannot be filled.
        if (control == null)
        {
            throw new ArgumentNullException(nameof(control));
        }

        control.FirstLineFormat = section.GetValueAsTextSingleOrDefault(FIRSTLINEFORMAT, null);
        control.SecondLineFormat = section.GetValueAsTextSingleOrDefault(SECONDLINEFORMAT, null);

        ParseControlBase(section, control);
        return control;
    }

    private List<string> BuildScheduleMessagesIniSectionLines()
    {
        // A null format writes an empty value, e.g. "FirstLineFormat=", because string
        // concatenation treats null as empty.
        return [
            "FirstLineFormat=" +  FirstLineFormat,
            "SecondLineFormat=" + SecondLineFormat,
        ];
    }

    public override List<string> GetSectionLineItems(Func<string, bool>[] omitfuncs)
    {
        var results = new List<string>();
        // StartsWith matches prefixes, so any key beginning with either name is also dropped from
        // the base lines.
        var omitFuncsForList = omitfuncs.Union(new Func<string, bool>[] { item => item.StartsWith(FIRSTLINEFORMAT) || item.StartsWith(SECONDLINEFORMAT) }).ToArray();
        var linesfromsection = base.GetSectionLineItems(omitFuncsForList).ToList();
        results.AddRange(linesfromsection);
        results.AddRange(BuildScheduleMessagesIniSectionLines());
        return results;
    }

    public new virtual TimeDateDisplayControlDTO AsDTO()
    {
        return TimeDateDisplayControlDTO.CreateFrom(base.AsDTO()) with
        {
            FirstLineFormat = FirstLineFormat,
            SecondLineFormat = SecondLineFormat,
        };
    }

    public new static TimeDateDisplayControlDTO CreateFromDTO(ControlDTO value)
    {
        throw new NotSupportedException("We have not reason to create controls from a DTO Too complex");
    }

    /// <summary>
    /// AsDTO is hidden rather than overridden, so this override makes calls through a Control
    /// reference return the time/date DTO.
    /// </summary>
    public override ControlDTO AsVirtualDTO()
    {
        return AsDTO();
    }
}
