/*
 * Contracts for a column layout manager and for the factory that creates managers bound to a
 * storage key.
 */
namespace ZenroRo.FluentUI.Common.DataGrid.ColumnLayouts
{
    public interface IColumnLayoutManager : ISimpleRefreshEvent
    {
        bool IsLoading { get; }
        ColumnDTO[] GetColumns();
        void UpsertColumnLayouts(ColumnDTO[] columnDTO);
        void UpdateColumnOrder(ColumnDTO[] newOrder);

        void ResetToDefault();
        Task SaveStateAsync(CancellationToken cancellation);
        Task LoadStateAsync(CancellationToken cancellation);
    }
    /// <summary>
    /// Create&lt;T&gt; seeds columns from attributes on T; Create seeds them from a given array.
    /// </summary>
    public interface IColumnLayoutManagerFactory
    {
        IColumnLayoutManager Create(string key, ColumnDTO[] columns);
        IColumnLayoutManager Create<T>(string key, Func<ColumnDTO, ColumnDTO> columnLayoutTransformation);
    }

}
