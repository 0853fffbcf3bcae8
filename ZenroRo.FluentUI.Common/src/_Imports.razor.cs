/*
 * Declares a class whose only member is an empty protected Execute method.
 */
namespace ZenroRo.FluentUI.Common
{
    public class _Imports
    {
        protected void Execute()
        {
        }
    }
}
