/*
 * Execute has an empty body, so the class does nothing at run time.
 */
#pragma warning disable 1591

namespace ZALNOTOR.ControlPanel.UI
{
    public class _Imports
    {
        protected void Execute()
        {
        }
    }
}
#pragma warning restore 1591
