/*
 * Control that shows time and date on two lines, each line with its own format string.
 */
namespace ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;

public interface ITimeDateDisplayControlRO : IControlRO
{
    string FirstLineFormat { get; }
    string SecondLineFormat { get; }
}
