using ZALNOTOR.UI.Components.Components.Common;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.UI.Components.Components.Collections.Dialogs;

/// <summary>
/// Opens the dialog that edits the text overlay of a message.
/// </summary>
public interface IEditTextOverlayDialogFactory
{
    Task<CEDialogResult<IDesignControlMessageCompositeKey>> OpenEditDialogAsync(DisplayElementDialogDTO data, CancellationToken cancellationToken);
}
