/*
 * Presents a schedule's periods as editable models for an advanced edit dialog and returns them as
 * DTOs again. Incoming Items are copied into ModelDef records only when the array differs from the
 * last one received, so a re-render with the same array keeps in-progress edits. An EditContext
 * over the models reruns the same cross-field validation both on submit and on every field change.
 * Periods are added up to a limit of four and deleted after a confirmation dialog. GetResult
 * converts the current models back into DTOs.
 */
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;

using static ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements.ValidDirectionsExtensions;

namespace ZALNOTOR.UI.Components.Components.Collections.Dialogs.Schedules;

public partial class ScheduleEditDialogAdvancedComponent : ComponentBase
{
  [Parameter]
  public SchedulePeriodDTOV2[]? Items { get; set; }

  [Inject] private IDialogService DialogService { get; set; }

  public EditContext EditContext { get; private set; }

  private SchedulePeriodDTOV2[] LastItems { get; set; } = [];

  protected List<ModelDef> Model { get; set; } = [];

  /// <summary>
  /// Id of the last tab the user selected that is not the add-button tab; the add handler navigates
  /// here. It starts as GetTabId(1), which is "tab-2".
  /// </summary>
  private string lastvalidtab = string.Empty;

  private FluentTabs? fluentTabs;

  private ValidationMessageStore? validationMessageStore;

  private FluentTab? tabwithaddbutton;

  public SchedulePeriodDTOV2[] GetResult()
  {
    // Builds a new array with one DTO per period, in tab order.
    return [.. Model.Select(x => x.AsDTO())];
  }

  protected override void OnInitialized()
  {
    lastvalidtab = GetTabId(1);

    EditContext = new EditContext(Model);
    validationMessageStore = new ValidationMessageStore(EditContext);

    HookUpEditContextEvents();

    base.OnInitialized();
  }

  private void HookUpEditContextEvents()
  {
    EditContext.OnValidationRequested += ValidationRequested;
    EditContext.OnFieldChanged += FieldChanged;
  }

  private void ValidationRequested(object? sender, ValidationRequestedEventArgs args)
  {
    // Clears first so that messages from an earlier pass do not remain once the user has corrected
    // the value.
    validationMessageStore?.Clear();

    for (var i = 0; i < Model.Count; i++)
    {
      var item = Model[i];

      // A range is only checked when both ends are set. Equal values also fail, so a period
      // starting and ending at the same moment is rejected.
      if (item.StartDate != null && item.EndDate != null)
      {
        if (item.StartDate >= item.EndDate)
        {
          // The message names the period by its one-based position, so the first period is
          // reported as "Period 1".
          validationMessageStore?.Add(() => item.StartDate, $"Start Date must be before End Date. Period {i + 1}");
        }
      }

      if (item.StartTime != null && item.EndTime != null)
      {
        if (item.StartTime >= item.EndTime)
        {
          validationMessageStore?.Add(() => item.StartTime, $"Start Time must be before End Time. Period {i + 1}");
        }
      }

      if (item.Duration < 1)
      {
        validationMessageStore?.Add(() => item.Duration, $"Duration must be greater than 0 seconds. Period {i + 1}");
      }
    }
  }

  /// <summary>
  /// Any single field edit revalidates every period, because one date or time change can make its
  /// partner field valid or invalid.
  /// </summary>
  private void FieldChanged(object? sender, FieldChangedEventArgs args) =>
    ValidationRequested(sender, new ValidationRequestedEventArgs());

  private void OnTabChanged(FluentTab? tab)
  {
    if (tab != null && tab != tabwithaddbutton)
    {
      lastvalidtab = tab.Id;
    }
  }

  protected override void OnParametersSet()
  {
    // Rebuilding the models only when the incoming sequence differs keeps unsaved edits from being
    // replaced on each parameter update.
    if (!LastItems.SequenceEqual(Items!))
    {
      LastItems = Items!;
      Model = [.. Items!.Select(ModelDef.FromDTO)];
    }

    base.OnParametersSet();
  }

  private async void AddPeriodHandleClick(MouseEventArgs mouseEventArgs)
  {
    // Allows at most four periods; further clicks do nothing.
    if (Model.Count < 4)
    {
      Model.Add(new());
      await fluentTabs!.GoToTabAsync(lastvalidtab ?? GetTabId(Model.Count));
    }
  }

  private async Task DeletePeriodHandleClick(MouseEventArgs mouseEventArgs, int index)
  {
    if(index >= 0 && index < Model.Count)
    {
      var result = await DialogService.ShowConfirmationAsync("Remove Period from Schedule?", "Yes", "No", "Confirm");

      var dialogResult = await result.Result;

      // The period is removed only when the user confirms; choosing No or closing the dialog
      // leaves the model unchanged.
      if (!dialogResult.Cancelled)
      {
        Model.RemoveAt(index);
      }
    }
  }

  private string GetTabId(int index) => $"tab-{index + 1}";

  public record ModelDef
  {
    public HashSet<DayOfWeek> DaysOfWeek { get; init; } = [];

    public int Duration { get; set; }

    public DateTime? EndDate { get; set; }

    public DateTime? EndTime { get; set; }

    public DateTime? StartDate { get; set; }

    public DateTime? StartTime { get; set; }

    public ValidDirections ValidDirections { get; set; }

    public static ModelDef FromDTO(SchedulePeriodDTOV2 dto) => new()
    {
      DaysOfWeek = [.. dto.DaysOfWeek],
      Duration = dto.Duration,
      EndDate = dto.EndDate,
      EndTime = dto.EndTime,
      StartDate = dto.StartDate,
      StartTime = dto.StartTime,
      ValidDirections = ValidDirectionsExtensions.FromUpDown(dto.Up, dto.Down)
    };

    public SchedulePeriodDTOV2 AsDTO() => new()
    {
      DaysOfWeek = [.. DaysOfWeek],
      Duration = Duration,
      EndDate = EndDate,
      EndTime = EndTime,
      StartDate = StartDate,
      StartTime = StartTime,
      Down = ValidDirections.HasFlag(ValidDirections.Down),
      Up = ValidDirections.HasFlag(ValidDirections.Up)
    };
  }
}
