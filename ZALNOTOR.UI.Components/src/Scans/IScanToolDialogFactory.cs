/*
 * Opens the scan tool dialog, and the returned task carries no result.
 */
namespace ZALNOTOR.UI.Components.Components.Scans
{
    public interface IScanToolDialogFactory
    {
        Task OpenScanToolDialogAsync(CancellationToken cancellationToken);
    }
}
