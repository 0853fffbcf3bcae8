/*
 * Read-only view of one schedule: days, duration, optional date and time bounds, recurrence and
 * valid directions; AsDTO turns it into an array of schedule period DTOs.
 */
using ZenroRo.Core.Tools.Collections;
using ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;

namespace ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;

public interface ISimpleScheduleImmutable
{
    ValueListStructs<DayOfWeek> DaysOfWeek { get; }
    int Duration { get; }
    DateTime? EndDate { get; }
    DateTime? EndTime { get; }
    bool Recurring { get; }
    DateTime? StartDate { get; }
    DateTime? StartTime { get; }
    ValidDirections ValidDirections { get; }

    SchedulePeriodDTOV2[] AsDTO();
}
