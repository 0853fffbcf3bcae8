using ZALNOTOR.UI.Components.Components.Common;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;
using Microsoft.FluentUI.AspNetCore.Components;
using System;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace ZALNOTOR.UI.Components.Components.Collections.Dialogs;

/// <summary>
/// Opens the dialogs that add and edit floor messages.
/// </summary>
public interface IFloorDialogFactory : ICreateEditDialogFactory<FloorMessageEditDialog.FloorMessageContent, string>
{
}
