/*
 * Extends a message with the schedule that governs when it runs.
 */
namespace ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;

public record ScheduledMessageDTOV2 : MessageDTOV2
{
    public ScheduleAggregateDTO RunningSchedule { get; init; } = null!;
}
