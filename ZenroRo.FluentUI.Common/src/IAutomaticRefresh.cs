/*
 * Contract for components with manual refresh and a switch for automatic refresh.
 */
namespace ZenroRo.FluentUI.Common
{
    public interface IAutomaticRefresh
    {
        bool IsEnableAutomaticRefresh { get; }
        Task ManualRefreshDataAsync();
        Task<bool> SetAutomaticRefreshAsync(bool value);
    }

}
