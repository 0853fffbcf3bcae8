/*
 * Defines an empty class whose single protected method does nothing.
 */
namespace ZenroRo.FluentUI.Common.Concrete;

public class _Imports
{
    protected void Execute()
    {
    }
}
