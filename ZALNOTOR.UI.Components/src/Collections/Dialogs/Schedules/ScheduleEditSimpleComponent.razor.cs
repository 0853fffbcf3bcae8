/*
 * Edits a simple schedule definition in place and reports changes to the parent. Each field
 * handler writes the new value onto the shared Value object and then passes that same object to
 * ValueChanged. The date-selection path also notifies the cascaded EditContext, so validation sees
 * the start and end date fields change. The two preset actions ask for confirmation in a warning
 * dialog and then overwrite many fields of Value directly. The selected days of the week decide
 * which dates are disabled and which dates GetDateRange returns.
 */
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using Icons = Microsoft.FluentUI.AspNetCore.Components.Icons;

namespace ZALNOTOR.UI.Components.Components.Collections.Dialogs.Schedules;

public partial class ScheduleEditSimpleComponent : ComponentBase
{
    #region Properties, Indexers

    [Inject]
    private IDialogService DialogService { get; set; } = null!;

    [Parameter]
    public RenderFragment? LabelTemplate { get; set; }

    [Parameter]
    public required SimpleScheduleDefinitionMutable Value { get; set; }

    [Parameter]
    public EventCallback<SimpleScheduleDefinitionMutable> ValueChanged { get; set; }

    [CascadingParameter]
    public required EditContext EditContext { get; set; }

    /// <summary>
    /// Supplies the model expression used to build FieldIdentifiers for EditContext notifications;
    /// OnInitialized substitutes a throwaway instance when none is given.
    /// </summary>
    [Parameter]
    public required Func<SimpleScheduleDefinitionMutable> ForModel { get; set; }

    #endregion

    #region Methods

    private async Task OnStartDateValueChanged(DateTime? e)
    {
        Value.StartDate = e;
        await OnValueChangedAsync(new() { Value = Value });
    }

    private async Task OnEndDateValueChanged(DateTime? e)
    {
        Value.EndDate = e;
        await OnValueChangedAsync(new() { Value = Value });
    }

    private async Task OnEndTimeValueChanged(DateTime? e)
    {
        Value.EndTime = e;
        await OnValueChangedAsync(new() { Value = Value });
    }

    private async Task OnStartTimeValueChanged(DateTime? e)
    {
        Value.StartTime = e;
        await OnValueChangedAsync(new() { Value = Value });
    }

    private async Task OnDaysOfWeekValueChanged(IList<DayOfWeek> e)
    {
        // Clearing and refilling keeps the existing set instance rather than replacing it.
        Value.DaysOfWeek.Clear();
        Value.DaysOfWeek.UnionWith(e);
        await OnValueChangedAsync(new() { Value = Value });
    }

    private Task OnRecurringValueChangedString(string e)
    {
        // bool.Parse accepts only "True" or "False", ignoring case and surrounding whitespace, and
        // throws FormatException for any other text.
        bool temp = bool.Parse(e);
        return OnRecurringValueChanged(temp);
    }

    private async Task OnRecurringValueChanged(bool e)
    {
        Value.Recurring = e;
        await OnValueChangedAsync(new() { Value = Value });
    }

    private async Task OnValidDirectionsValueChangedAsync(ValidDirections e)
    {
        Value.ValidDirections = e;
        await OnValueChangedAsync(new() { Value = Value });
    }

    private async Task OnDurationValueChangedAsync(int e)
    {
        Value.Duration = e;
        await OnValueChangedAsync(new() { Value = Value });
    }

    private async Task OnValueChangedAsync(ChangeEventArgs e)
    {

        if (ValueChanged.HasDelegate)
        {
            // Every caller wraps Value itself in the event args, so this cast returns the same
            // object that was just mutated.
            await ValueChanged.InvokeAsync((SimpleScheduleDefinitionMutable)e.Value!);
        }
    }

    private bool HandleDisabledDateFunc(DateTime dateTime)
    {
        // Returns true, meaning disabled, when the date's weekday is not selected; with an empty
        // set, every date is disabled.
        return !Value.DaysOfWeek.Contains(dateTime.DayOfWeek);
    }

    private async Task OnAlwaysShowClickedAsync(MouseEventArgs mouseEventArgs)
    {
        IDialogReference? dialog = await DialogService.ShowWarningAsync("Always show will set the schedule to default.  All days and All Directions.");
        DialogResult? result = await dialog.Result;
        if (result.Cancelled)
        {
            return;
        }

        Value.ValidDirections = ValidDirections.Forward | ValidDirections.Reverse;
        Value.EndDate = default;
        // Times of day are stored as DateTime.MinValue plus a TimeSpan constant, so only the time
        // part carries meaning.
        Value.EndTime = DateTime.MinValue.Add(SimpleScheduleDefinitionMutable.ElevenFiftyNinePm);
        Value.StartDate = default;
        Value.StartTime = DateTime.MinValue.Add(SimpleScheduleDefinitionMutable.Midnight);
        Value.DaysOfWeek = Enum.GetValues<DayOfWeek>().ToHashSet();
        Value.Recurring = true;

        // Raises a shorter duration to 15 and leaves any larger duration unchanged.
        if (Value.Duration < 15)
        {
            Value.Duration = 15;
        }
    }

    private async Task OnAlwaysHideClickedAsync(MouseEventArgs mouseEventArgs)
    {
        IDialogReference? dialog = await DialogService.ShowWarningAsync("Hiding message will change the schedule to be in the past, remove the valid days, remove the valid directions.");
        DialogResult? result = await dialog.Result;
        if (result.Cancelled)
        {
            return;
        }

        // The value is 1 January of the year two before the current year, so it lies between 24
        // and 35 months in the past.
        DateTime thirteenMonthsAgo = new(DateTime.Now.Year - 2, 1, 1);

        Value.ValidDirections = ValidDirections.None;
        Value.EndDate = thirteenMonthsAgo;
        Value.EndTime = DateTime.MinValue.Add(SimpleScheduleDefinitionMutable.Midnight);

        Value.StartDate = thirteenMonthsAgo;
        Value.StartTime = DateTime.MinValue.Add(SimpleScheduleDefinitionMutable.Midnight);
        Value.DaysOfWeek = new();
        Value.Recurring = true;
    }

    protected override void OnInitialized()
    {
        // A missing label becomes a fragment that renders empty content, so the template is never
        // null when rendered.
        LabelTemplate ??= builder => builder.AddContent(0, "");
        if (ForModel == null)
        {
            SimpleScheduleDefinitionMutable dummy = new();
            ForModel = () => dummy;
        }

        base.OnInitialized();
    }

    private async Task OnSelectedDatesChanged(IEnumerable<DateTime> dateTimes)
    {
        // An empty selection gives null for both bounds; selecting the 3rd, 1st and 5th of a month
        // gives a start on the 1st and an end on the 5th.
        DateTime? min = dateTimes.Any() ? dateTimes.Min() : default;
        DateTime? max = dateTimes.Any() ? dateTimes.Max() : default;

        // start
        if (Value.StartDate != min)
        {
            // The date handler assigns the same value again and raises ValueChanged; the
            // EditContext is notified only after that completes.
            Value.StartDate = min;
            await OnStartDateValueChanged(min);
            // The identifier is built from ForModel so it names the field on the model that the
            // EditContext tracks.
            EditContext.NotifyFieldChanged(FieldIdentifier.Create(() => ForModel().StartDate));
        }

        // end
        if (max != Value.EndDate)
        {
            Value.EndDate = max;
            await OnEndDateValueChanged(max);
            EditContext.NotifyFieldChanged(FieldIdentifier.Create(() => ForModel().EndDate));
        }
    }

    private Icon GetClearIcon()
    {
        return new Icons.Regular.Size20.ArrowRotateCounterclockwise();
    }

    private List<DateTime> GetDateRange(DateTime? start, DateTime? end)
    {
        // Null bounds fall back to the ScheduleHelper limits, so an open-ended range walks the
        // whole span they allow.
        DateTime minDate = start ?? ScheduleHelper.OldestValid;
        DateTime maxDate = end ?? ScheduleHelper.FuturestValid;

        List<DateTime> listOfDateTime = new();

        // Steps one day at a time with both ends included, keeping only the dates whose weekday is
        // selected.
        for (DateTime date = minDate;
             date <= maxDate;
             date = date.AddDays(1))
        {
            if (HandleDisabledDateFunc(date))
            {
                continue;
            }

            listOfDateTime.Add(date);
        }

        return listOfDateTime;
    }

    #endregion
}
