using ZenroRo.Core.Tools.Collections;

namespace ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;

/// <summary>
/// Abstraction of a display control that shows a message based on a schedule
/// </summary>
public interface IMessageControlRO : IControlRO
{
    /// <summary>
    /// Each entry carries its own periods, so one control can hold several messages under different
    /// schedules.
    /// </summary>
    ValueList<ScheduledMessageDTO> ScheduledMessages { get; }
}
