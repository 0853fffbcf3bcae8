/*
 * Read-only schedule period: day flags, a duration, optional start and end dates and times, and
 * valid directions.
 */
namespace ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;

public interface ISchedulePeriodRO
{
    ScheduleDays Days { get; }
    TimeSpan Duration { get; }
    DateOnly? EndDate { get; }
    TimeOnly? EndTime { get; }
    DateOnly? StartDate { get; }
    TimeOnly? StartTime { get; }
    ValidDirections ValidDirections { get; }
}
