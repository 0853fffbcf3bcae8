/*
 * Parses a floor display control: the base fields first, then FScan-numbered keys grouped into
 * FloorMessage entries. Each entry is seeded with its ordinal and the name of the floor with that
 * ordinal, or an empty name if none matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZenroRo.ElitePI.DesignerV2.Controls;

public class FloorControl : Control
{
    public override string Type => "TFloorDisplay";
    public List<FloorMessage> FloorMessages { get; set; } = [];
    const string MESSAGE_KEY = "FScan";

    internal static FloorControl Parse(IniSection section, FloorControl control, Floor[] floors)
    {
        ParseControlBase(section, control);
        var q = ReadDisplayElementLines<FloorMessage>(section, MESSAGE_KEY,
            key => FloorMessage.Default with
            {
                FloorNameCar0 = floors.Where(x => x.Ordinal == key).Select(x => x.Name).FirstOrDefault() ?? "",
                FloorOrdinal = key
            });

        control.FloorMessages = q;
        return control;
    }
}
