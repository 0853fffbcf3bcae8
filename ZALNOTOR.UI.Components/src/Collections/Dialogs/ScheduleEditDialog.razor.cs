/*
 * Turns the incoming array of schedule periods into a mutable model that is bound to an
 * EditContext, and checks cross-field rules whenever validation is requested or a field changes.
 * Saving takes one of two paths. In simple mode it validates the model and converts it back to
 * DTOs. In advanced mode it validates and reads the result from the child advanced component.
 * Either way it then closes the dialog with that result. A separate wrapper class holds editable
 * copies of one period's values, packs its two direction flags into one integer, and writes them
 * back as a new record.
 */
namespace ZALNOTOR.UI.Components.Components.Collections.Dialogs;

using System.ComponentModel.DataAnnotations;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using ZALNOTOR.UI.Components.Components.Collections.Dialogs.Schedules;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;

public partial class ScheduleEditDialog : IDialogContentComponent<SchedulePeriodDTOV2[]>
{
  private EditContext? editContext;
  /// <summary>
  /// SaveAsync dereferences this with ! whenever Advanced is true, so it must be set before saving
  /// in that mode.
  /// </summary>
  private ScheduleEditDialogAdvancedComponent? scheduleEditDialogAdvancedComponent;

  /// <summary>
  /// Chooses the save path: when true, editContext and model are bypassed and validation and the
  /// result come from the advanced component.
  /// </summary>
  private Boolean Advanced = false;

  private SimpleScheduleDefinitionMutable? model;
  private ValidationMessageStore validationMessageStore;

  /// <summary> Gets or sets the dialog parameters. </summary>
  [Parameter]
  public SchedulePeriodDTOV2[]? Content { get; set; }

  /// <summary> Gets or sets the content of the dialog. </summary>
  [CascadingParameter]
  public FluentDialog? Dialog { get; set; }

  /// <inheritdoc/>
  protected override async Task OnInitializedAsync()
  {
    // The caller must supply Content; a null array throws before any model is built.
    ArgumentNullException.ThrowIfNull(this.Content);

    this.model = SimpleScheduleDefinitionMutable.FromDTO(this.Content);

    ArgumentNullException.ThrowIfNull(this.model);

    this.editContext = new EditContext(this.model!);
    this.validationMessageStore = new ValidationMessageStore(this.editContext);
    // Because of this subscription, editContext.Validate() in SaveAsync runs the custom rules
    // below.
    this.editContext.OnValidationRequested += this.ValidationRequested;
    this.editContext.OnFieldChanged += this.FieldChanged;

    await base.OnInitializedAsync();
  }

  private void ValidationRequested(Object? sender,
                                  ValidationRequestedEventArgs args)
  {
    // Clearing first keeps messages from an earlier run from lingering after the user corrects a
    // field.
    this.validationMessageStore.Clear();

    var simpleScheduleDefinitionMutable = this.model!;

    if (simpleScheduleDefinitionMutable.StartDate is not null &&
        simpleScheduleDefinitionMutable.EndDate is not null)
    {
      if (simpleScheduleDefinitionMutable.StartDate > simpleScheduleDefinitionMutable.EndDate)
      {
        this.validationMessageStore.Add(() => simpleScheduleDefinitionMutable.StartDate,
                                        "Start Date must be before End Date.");
      }

      if (simpleScheduleDefinitionMutable.StartTime is not null &&
          simpleScheduleDefinitionMutable.EndTime is not null)
      {
        // Days counts whole days, so a start and end on the same date give 0 and enable the time
        // check below.
        var dayDiff = simpleScheduleDefinitionMutable.EndDate - simpleScheduleDefinitionMutable.StartDate;
        var days = dayDiff!.Value.Days;

        // Recurring periods are skipped here because they are checked by the next block regardless
        // of dates. Example: 10:00 to 09:00 on one date is rejected, but if the end date is a day
        // later, days is 1 and the overnight span passes.
        if (!simpleScheduleDefinitionMutable.Recurring && simpleScheduleDefinitionMutable.StartTime > simpleScheduleDefinitionMutable.EndTime && days == 0)
        {
          this.validationMessageStore.Add(() => simpleScheduleDefinitionMutable.StartTime,
                                          "Start Time must be before End Time when the dates are the same.");
        }
      }
    }

    // For recurring periods the times are compared on their own, so a start later than the end is
    // rejected even when no dates are set.
    if (simpleScheduleDefinitionMutable.StartTime is not null &&
        simpleScheduleDefinitionMutable.EndTime is not null &&
        simpleScheduleDefinitionMutable.Recurring)
    {
      if (simpleScheduleDefinitionMutable.StartTime > simpleScheduleDefinitionMutable.EndTime)
      {
        this.validationMessageStore.Add(() => simpleScheduleDefinitionMutable.StartTime,
                                        "Start Time must be before End Time for recurring events.");
      }
    }

    // Zero and negative durations are both rejected.
    if (simpleScheduleDefinitionMutable.Duration < 1)
    {
      this.validationMessageStore.Add(() => simpleScheduleDefinitionMutable.Duration,
                                      "Duration must be 1 or more.");
    }
  }

  /// <summary>
  /// Rerunning every rule on each edit keeps the messages current without waiting for a submit.
  /// </summary>
  private void FieldChanged(Object? sender, FieldChangedEventArgs args)
  {
    this.ValidationRequested(sender,
                             new ValidationRequestedEventArgs());
  }


  private async Task SaveAsync()
  {
    if (!this.Advanced)
    {
      // An invalid model returns early, leaving the dialog open and Content unchanged.
      var isValid = this.editContext!.Validate();

      if (!isValid)
      {
        return;
      }

      this.Content = this.model!.AsDTO();
    }
    else
    {
      var isValid = this.scheduleEditDialogAdvancedComponent!.EditContext.Validate();

      if (!isValid)
      {
        return;
      }

      this.Content = this.scheduleEditDialogAdvancedComponent!.GetResult();
    }

    // The Content assigned by either branch becomes the dialog's result.
    await this.Dialog!.CloseAsync(this.Content);
  }

  private async Task CancelAsync()
  {
    await this.Dialog!.CancelAsync();
  }
}

/// <summary>
/// Call InitWrapper to load the edit fields from OGSchedulePeriodPTR, then call UpdateDTO to
/// replace SchedulePeriodPTR. OGSchedulePeriodPTR itself is never modified.
/// </summary>
public class SchedulePeriodEditorWrapper
{
  public List<DayOfWeek> selectedDays { get; set; } = new List<DayOfWeek>();

  public List<DateTime> SelectedRange { get; set; } = new List<DateTime>();

  public SchedulePeriodDTOV2 OGSchedulePeriodPTR { get; set; }

  public SchedulePeriodDTOV2 SchedulePeriodPTR { get; set; }

  public DateTime? NewStartTime;

  public DateTime? NewEndTime;

  public DateTime? NewStartDate;

  public DateTime? NewEndDate;

  public Int32 NewDuration;

  /// <summary>
  /// Bit 0 holds Down and bit 1 holds Up, so a value of 2 means Up only and 3 means both.
  /// </summary>
  public Int32 NewDirections;

  public void UpdateDTO()
  {
    // Builds a new record from SchedulePeriodPTR, not from the original, so SchedulePeriodPTR must
    // already be non-null.
    this.SchedulePeriodPTR = this.SchedulePeriodPTR with
    {
      DaysOfWeek = this.selectedDays.ToArray(),
      Duration = this.NewDuration,
      EndDate = this.NewEndDate,
      EndTime = this.NewEndTime,
      StartDate = this.NewStartDate,
      StartTime = this.NewStartTime,
      Down = Convert.ToBoolean(this.NewDirections & (1 << 0)),
      Up = Convert.ToBoolean(this.NewDirections & (1 << 1))
    };
  }

  public void InitWrapper()
  {
    this.NewStartDate = this.OGSchedulePeriodPTR.StartDate;
    this.NewEndDate = this.OGSchedulePeriodPTR.EndDate;
    this.NewStartTime = this.OGSchedulePeriodPTR.StartTime;
    this.NewEndTime = this.OGSchedulePeriodPTR.EndTime;
    this.NewDuration = this.OGSchedulePeriodPTR.Duration;
    // Example: Up true and Down false give 1<<1 | 0 = 2.
    this.NewDirections = Convert.ToUInt16(this.OGSchedulePeriodPTR.Up) << 1 | Convert.ToUInt16(this.OGSchedulePeriodPTR.Down);

    // Copying into a new list lets edits to selectedDays leave the original DaysOfWeek array
    // untouched.
    this.selectedDays = new List<DayOfWeek>(this.OGSchedulePeriodPTR.DaysOfWeek);

    if (!this.OGSchedulePeriodPTR.StartTime.HasValue)
    {
      this.NewStartTime = null;
    }

    if (!this.OGSchedulePeriodPTR.EndTime.HasValue)
    {
      this.NewEndTime = null;
    }
  }
}
