/*
 * Immutable record describing one schedule period: days, duration, optional start and end dates
 * and times, and valid directions. It is exposed through ISchedulePeriodRO.
 */
namespace ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;

public record SchedulePeriodDTO : ISchedulePeriodRO
{
    /// <summary>
    /// Copies every property, so `with` expressions clone all seven values before applying changes.
    /// </summary>
    protected SchedulePeriodDTO(SchedulePeriodDTO original) {
        Days = original.Days;
        Duration = original.Duration;
        EndDate = original.EndDate;
        EndTime = original.EndTime;
        StartDate = original.StartDate;
        StartTime = original.StartTime;
        ValidDirections = original.ValidDirections;

    }
    public SchedulePeriodDTO() { }

    public ScheduleDays Days { get; init; }
    public TimeSpan Duration { get; init; }
    public DateOnly? EndDate { get; init; }
    public TimeOnly? EndTime { get; init; }
    public DateOnly? StartDate { get; init; }
    public TimeOnly? StartTime { get; init; }
    public ValidDirections ValidDirections { get; init; }
}
