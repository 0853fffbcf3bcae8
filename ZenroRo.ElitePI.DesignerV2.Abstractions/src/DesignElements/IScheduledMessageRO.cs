/*
 * Read-only display element that is shown during a list of schedule periods.
 */
using ZenroRo.Core.Tools.Collections;

namespace ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;

public interface IScheduledMessageRO : IDisplayElementRO
{
    ValueList<SchedulePeriodDTO> Periods { get; }
}
