using ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;

namespace ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;

/// <summary>
/// One period of a scheduled message as the editor shows it. Null dates mean an open bound and null
/// times the whole day; times carry only their time of day.
/// </summary>
public record SchedulePeriodDTOV2
{
    public DayOfWeek[] DaysOfWeek { get; init; } = [];

    /// <summary>
    /// How long the message shows, in seconds.
    /// </summary>
    public int Duration { get; init; }

    public DateTime? StartDate { get; init; }

    public DateTime? EndDate { get; init; }

    public DateTime? StartTime { get; init; }

    public DateTime? EndTime { get; init; }

    public bool Up { get; init; }

    public bool Down { get; init; }

    /// <summary>
    /// The same period in the design file's form: weekdays as <see cref="ScheduleDays"/> bits
    /// (Sunday = 1 ... Saturday = 64), the duration as a span, dates and times without the other part.
    /// </summary>
    public SchedulePeriodDTO AsDesignerDTO() => new()
    {
        Days = (ScheduleDays)DaysOfWeek.Distinct().Aggregate(0, (days, day) => days | (1 << (int)day)),
        Duration = TimeSpan.FromSeconds(Duration),
        StartDate = StartDate is null ? null : DateOnly.FromDateTime(StartDate.Value),
        EndDate = EndDate is null ? null : DateOnly.FromDateTime(EndDate.Value),
        StartTime = StartTime is null ? null : TimeOnly.FromDateTime(StartTime.Value),
        EndTime = EndTime is null ? null : TimeOnly.FromDateTime(EndTime.Value),
        ValidDirections = ValidDirectionsExtensions.FromUpDown(Up, Down),
    };
}
