/*
 * Update side of a scheduled message, which sets its periods as an array.
 */
namespace ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;

public interface IScheduledMessageUpdate : IDisplayElementUpdate
{
    SchedulePeriodDTO[] Periods { set; }
}
