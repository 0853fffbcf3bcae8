/*
 * Read-only arrow control: one media path for each arrow state, plus where the direction comes
 * from.
 */
namespace ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;

public interface IArrowControlRO : IControlRO
{
    MediaPathDTO Both { get; }
    MediaPathDTO Down { get; }
    MediaPathDTO None { get; }
    ArrowSource Source { get; }
    MediaPathDTO Up { get; }
}
