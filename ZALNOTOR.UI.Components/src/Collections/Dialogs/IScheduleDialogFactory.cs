using ZALNOTOR.UI.Components.Components.Common;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.UI.Components.Components.Collections.Dialogs;

/// <summary>
/// Opens the dialogs that add and edit the schedules of a scheduled message.
/// </summary>
public interface IScheduleDialogFactory : ICreateEditDialogFactory<SchedulePeriodDTOV2[], SchedulePeriodDTOV2[]>
{
}
