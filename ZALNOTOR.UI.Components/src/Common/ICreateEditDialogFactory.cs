/*
 * Generic contract for dialogs that create a T or edit one found by a U, each returning a
 * CEDialogResult<T>.
 */
using ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;

namespace ZALNOTOR.UI.Components.Components.Common
{
    public interface ICreateEditDialogFactory<T, U>
    {
        Task<CEDialogResult<T>> OpenAddDialogAsync(CancellationToken cancellationToken);
        Task<CEDialogResult<T>> OpenEditDialogAsync(U UUID, CancellationToken cancellationToken);
    }
}
