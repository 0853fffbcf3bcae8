/*
 * Reads a message control from an INI section and writes it back out, with floor messages,
 * scheduled messages and their time periods. Parse fills the base control first, then builds floor
 * messages keyed by floor ordinal and scheduled messages whose periods are grouped by ordinal.
 * When the control writes its section, the original lines are kept except those under the three
 * message keys, and those are rebuilt from the lists. The same lists also supply media
 * placeholders for referenced files, font faces, and the DTO.
 */
using ZenroRo.Core.Tools.Collections;
using ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZenroRo.ElitePI.DesignerV2.Controls;

public class MessageControl : Control
{
    private const string TIME_PERIODS_KEY = "TPeriods";
    private const string TIME_MESSAGE_KEY = "TMessage";
    private const string FLOOR_MESSAGE_KEY = "FMessage";
    public override string Type => ControlTypes.Message;
    public List<ScheduledMessage> ScheduledMessages { get; set; } = [];
    public List<FloorMessage> FloorMessages { get; set; } = [];

    internal static MessageControl Parse(IniSection section, MessageControl control, Floor[] floors)
    {
        ParseControlBase(section, control);


        // ReadDisplayElementLines is given a factory for each key. If no floor has that ordinal,
        // FloorNameCar0 falls back to an empty string.
        var floormessages = ReadDisplayElementLines(section, FLOOR_MESSAGE_KEY, key => FloorMessage.Default with
        {
            FloorNameCar0 = floors.Where(x => x.Ordinal == key).Select(x => x.Name).FirstOrDefault() ?? "",
            FloorOrdinal = key
        });

        control.FloorMessages = floormessages;

        // Any item whose name begins with TPeriods is parsed, whether it uses a regular or an
        // overflow number.
        var timeperioditems = section.GetItemNameAndValues().Where(item => item.Name.StartsWith(TIME_PERIODS_KEY)).ToList();

        var periods = timeperioditems.Select(item => SchedulePeriod.Parse(item.Value, new SchedulePeriod())).ToList();

        // Periods are matched to messages by the Ordinal parsed from each value, not by the number
        // in the TPeriods key. This lets overflow lines numbered from 605 rejoin their message.
        var schedulemessages = ReadDisplayElementLines(section, TIME_MESSAGE_KEY, key => ScheduledMessage.Default with
        {
            Periods = [.. periods.Where(x => x.Ordinal == key).Select(x => x.Instance)]
        });
        control.ScheduledMessages = schedulemessages;

        return control;
    }

    private List<string> BuildFloorMessagesIniSectionLines()
    {
        var results = new List<string>();

        foreach (var message in FloorMessages.Select((x, i) => new { x, i }))
        {
            // Each line is prefixed with the floor ordinal, e.g. a suffix line "Text=Hi" for
            // ordinal 3 becomes "FMessage3-Text=Hi".
            results.AddRange(message.x.BuildMessageIniSectionLinesSuffixandValueOnly().Select(x => $"{FLOOR_MESSAGE_KEY}{message.x.FloorOrdinal}-{x}"));
        }

        return results;
    }

    /// <summary>
    /// Only this many scheduled messages are written, and any later ones are left out of the
    /// output.
    /// </summary>
    const int BASIC_PERIODSLINE_COUNT = 151;

    private List<string> BuildScheduleMessagesIniSectionLines()
    {
        var results = new List<string>();
        var periodslines = new List<string>();
        var periodslinesoverflow = new List<string>();

        // A running counter shared by all messages, so overflow periods are numbered 605, 606 and
        // so on, in message order.
        int periodslinesoverflow_ordinal = 605;

        foreach (var message in ScheduledMessages.Take(BASIC_PERIODSLINE_COUNT).Select((x, i) => new { x, i }))
        {
            // Message ordinals are 1-based, e.g. the first message gives "TMessage1-…" lines.
            var textordinal = message.i + 1;
            results.AddRange(message.x.BuildMessageIniSectionLinesSuffixandValueOnly().Select(x => $"{TIME_MESSAGE_KEY}{textordinal}-{x}"));
            // Up to four periods get fixed slots at ordinal*4+j, e.g. message 1 uses TPeriods4 to
            // TPeriods7 and message 2 uses TPeriods8 to TPeriods11. The message ordinal is passed
            // into each value.
            periodslines.AddRange(message.x.Periods.Take(4).Select((x, j) => $"{TIME_PERIODS_KEY}{textordinal * 4 + j}={x.ToString(textordinal)}"));
            // AddRange enumerates right away, so the captured counter goes up in the same order
            // that lines are added.
            periodslinesoverflow.AddRange(message.x.Periods.Skip(4).Select((x, j) => $"{TIME_PERIODS_KEY}{periodslinesoverflow_ordinal++}={x.ToString(textordinal)}"));
        }
        // Output order is all message text lines, then fixed period lines, then overflow period
        // lines.
        results.AddRange(periodslines);
        results.AddRange(periodslinesoverflow);
        return results;
    }

    public override List<string> GetSectionLineItems(Func<string, bool>[] omitfuncs)
    {
        var results = new List<string>();
        // Without this extra predicate, the base lines would repeat the message and period entries
        // that are rebuilt below.
        var omitFuncsForList = omitfuncs.Union(new Func<string, bool>[] { item => item.StartsWith(FLOOR_MESSAGE_KEY) || item.StartsWith(TIME_MESSAGE_KEY) || item.StartsWith(TIME_PERIODS_KEY) }).ToArray();

        var linesfromsection = base.GetSectionLineItems(omitFuncsForList).ToList();
        results.AddRange(linesfromsection);
        results.AddRange(BuildFloorMessagesIniSectionLines());
        results.AddRange(BuildScheduleMessagesIniSectionLines());
        return results;
    }


    public override List<string> GetSectionReferencedFilePaths()
    {
        var result = new List<string>();
        if (IniSection != null)
        {
            result.AddRange(
                IniSection.GetSectionReferencedFilePathsWithFilter(x => !x.StartsWith(TIME_MESSAGE_KEY) && !x.StartsWith(FLOOR_MESSAGE_KEY)));
        }
        // Placeholders are added before filtering, so only those that NamesFile accepts end up in
        // the result.
        result.AddRange(ScheduledMessages.Where(x => x.Media != null).Select(x => x.Media.Placeholder));
        result.AddRange(FloorMessages.Where(x => x.Media != null).Select(x => x.Media.Placeholder));
        return result.Where(IniSection.NamesFile).ToList();
    }

    public override List<string> GetFontFamilies(Func<string, bool>[] omitfuncs)
    {
        var basefamilies = base.GetFontFamilies(omitfuncs);

        // Faces are taken from scheduled messages only, and Union removes any duplicates of the
        // base faces.
        var messagemessagesfamilies = ScheduledMessages.Where(x => x.Font != null).Select(x => x.Font.Face).Distinct().ToList();

        return basefamilies.Union(messagemessagesfamilies).ToList();
    }

    public new virtual MessageControlDTO AsDTO()
    {
        return MessageControlDTO.CreateFrom(base.AsDTO()) with
        {
            ScheduledMessages = [.. ScheduledMessages.Select(x => x.AsDTO())],
        };
    }

    public new static MessageControlDTO CreateFromDTO(ControlDTO value)
    {
        throw new NotSupportedException("We have not reason to create controls from a DTO Too complex");
    }

    /// <summary>
    /// AsDTO hides the base method rather than overriding it, so this override makes calls through
    /// a Control reference return the MessageControlDTO.
    /// </summary>
    public override ControlDTO AsVirtualDTO()
    {
        return AsDTO();
    }
}
