/*
 * Carries every tracked task's progress as an array, empty by default.
 */
namespace ZenroRo.Core.Tools.BackgroundProgress
{
    public record BackgroundProgressDTO
    {
        public BackgroundTaskProgressDTO[] BackgroundProgresses { get; init; } = [];
    }
}
