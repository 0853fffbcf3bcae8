/*
 * Time-and-date control record made from the common control fields plus two required line formats.
 * CreateFrom turns a general ControlDTO into this kind by copying its shared properties.
 */
using System;

namespace ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;

public record TimeDateDisplayControlDTO: ControlDTO, ITimeDateDisplayControlRO
{
    public required string FirstLineFormat { get; init; }
    public required string SecondLineFormat { get; init; }

    /// <summary>
    /// Copies all eleven control properties from baseobj one by one. Both formats start as empty
    /// strings, because they are required and a base control carries none. A null baseobj throws
    /// when its first property is read.
    /// </summary>
    public static TimeDateDisplayControlDTO CreateFrom(ControlDTO baseobj)
    {
        return new TimeDateDisplayControlDTO
        {
            AdvType = baseobj.AdvType,
            BaseElement = baseobj.BaseElement,
            Bounds = baseobj.Bounds,
            CarNumber = baseobj.CarNumber,
            EMSType = baseobj.EMSType,
            Location = baseobj.Location,
            Locked = baseobj.Locked,
            Name = baseobj.Name,
            SectionName = baseobj.SectionName,
            Type = baseobj.Type,
            Visible = baseobj.Visible,
            FirstLineFormat = "",
            SecondLineFormat = "",
        };
    }
}
