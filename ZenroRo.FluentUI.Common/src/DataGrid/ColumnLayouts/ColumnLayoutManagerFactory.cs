/*
 * Builds column layout managers that share one storage service and logger factory. Each call makes
 * a fresh manager bound to the given storage key and seeds it from either attributed properties of
 * T or an explicit column array. The returned manager has not read stored state until
 * LoadStateAsync runs.
 */
using ZenroRo.FluentUI.Common.LocalStorage.Abstractions;
using Microsoft.Extensions.Logging;

namespace ZenroRo.FluentUI.Common.DataGrid.ColumnLayouts
{
    public class ColumnLayoutManagerFactory(ILocalStorageServiceV2 localStorageServiceV2, ILoggerFactory loggerFactory) : IColumnLayoutManagerFactory
    {
        public IColumnLayoutManager Create<T>(string key, Func<ColumnDTO, ColumnDTO> columnLayoutTransformation)
        {
            var factory = new ColumnLayoutManger(key, localStorageServiceV2, loggerFactory.CreateLogger<ColumnLayoutManger>());
            factory.InitializeFromType<T>(columnLayoutTransformation);
            return factory;
        }

        public IColumnLayoutManager Create(string key, ColumnDTO[] columns)
        {
            var factory = new ColumnLayoutManger(key, localStorageServiceV2, loggerFactory.CreateLogger<ColumnLayoutManger>());
            factory.InitializeFrom(columns);
            return factory;
        }
    }
}
