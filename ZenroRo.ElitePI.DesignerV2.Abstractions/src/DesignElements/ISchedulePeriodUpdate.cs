/*
 * Write side of a schedule period, which takes an int duration, DateTime dates and TimeSpan times.
 */
namespace ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;

public interface ISchedulePeriodUpdate
{
    ScheduleDays Days { set; }
    int Duration { set; }
    DateTime? EndDate { set; }
    TimeSpan? EndTime { set; }
    DateTime? StartDate { set; }
    TimeSpan? StartTime { set; }
    ValidDirections ValidDirections { set; }
}
