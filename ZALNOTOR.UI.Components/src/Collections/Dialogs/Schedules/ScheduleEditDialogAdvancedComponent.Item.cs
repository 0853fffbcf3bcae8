/*
 * Per-instance state for this partial component: a unique identifier and four flags.
 */
namespace ZALNOTOR.UI.Components.Components.Collections.Dialogs.Schedules;

public partial class ScheduleEditDialogAdvancedComponentItem
{
	/// <summary>
	/// Generated once per instance, so each item differs.
	/// </summary>
	readonly string uuid = Guid.NewGuid().ToString();
	bool _visibleStartDate;
	bool _visibleEndDate;
	bool _visibleStartTime;
	bool _visibleEndTime;
}
