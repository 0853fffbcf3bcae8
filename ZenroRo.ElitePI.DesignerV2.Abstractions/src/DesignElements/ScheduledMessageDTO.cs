/*
 * Display element record that adds a list of schedule periods. CreateFrom turns a plain
 * DisplayElementDTO into this subtype with no periods.
 */
using ZenroRo.Core.Tools.Collections;
using System.Diagnostics.CodeAnalysis;

namespace ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;

public record ScheduledMessageDTO : DisplayElementDTO, IScheduledMessageRO
{
    /// <summary>
    /// Readonly, yet the init accessor of Periods may still assign it during object initialization.
    /// </summary>
    private readonly ValueList<SchedulePeriodDTO> _periods;

    public ScheduledMessageDTO() { _periods = new ValueList<SchedulePeriodDTO>(); }


    [SetsRequiredMembers]
    protected ScheduledMessageDTO(ScheduledMessageDTO original): base(original) {

        // Takes the original's Periods value instead of building a new list.
        _periods = original.Periods;

    }
    protected override System.Type EqualityContract => typeof(ScheduledMessageDTO);

    public ValueList<SchedulePeriodDTO> Periods { get => _periods; init=>_periods=value; }

    /// <summary>
    /// The parameterless constructor runs first, so Periods stays an empty list; only the five
    /// listed display members are copied.
    /// </summary>
    public static ScheduledMessageDTO CreateFrom(DisplayElementDTO displayElementDTO) => new ScheduledMessageDTO
    {
        DisplayElementType = displayElementDTO.DisplayElementType,
        Effects = displayElementDTO.Effects,
        Font = displayElementDTO.Font,
        Media = displayElementDTO.Media,
        Text = displayElementDTO.Text
    };
}
