/*
 * Helpers that turn a schedule's periods into calendar dates, day-of-week sets and a short English
 * summary. A ScheduleAggregateDTO pairs a schedule definition with an array of periods. Most
 * helpers first run the periods through CoalesceToRealDatesAndTimes, which swaps open-ended dates
 * for ScheduleHelper's outer bounds so min, max and comparisons always have real values.
 * GetFilteredDateRange builds on GetUnfilteredDateRange, then keeps only dates that some period
 * covers on a matching weekday.
 */
using ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Security.AccessControl;

using static System.Net.Mime.MediaTypeNames;

namespace ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;

/// <summary>
/// This contains the specification of this schedule, and the periods in which the schedule will be paying attention.
/// </summary>
public record ScheduleAggregateDTO
{
    public ISimpleScheduleImmutable SimpleSchedule { get; init; }
    public SchedulePeriodDTOV2[] SchedulePeriods { get; init; }

    /// <param name="simpleScheduleDefinitionMutable"></param>
    /// <param name="schedulePeriods"></param>
    public ScheduleAggregateDTO(SimpleScheduleDefinitionMutable simpleScheduleDefinitionMutable, SchedulePeriodDTOV2[] schedulePeriods)
    {
        // The mutable definition is stored through its immutable interface view; both arguments
        // reject null, so later helpers can enumerate SchedulePeriods without checks.
        SimpleSchedule = simpleScheduleDefinitionMutable ?? throw new ArgumentNullException(nameof(simpleScheduleDefinitionMutable));
        SchedulePeriods = schedulePeriods ?? throw new ArgumentNullException(nameof(schedulePeriods));
    }
}

/// <summary>
/// Extensions helpers for the schedules
/// </summary>
public static class ScheduleAggregateDTOExtensions
{
    public static DateTime[] GetUnfilteredDateRange(this ScheduleAggregateDTO scheduleAggregateDTO)
    {
        // After coalescing, an open-ended period stretches from ScheduleHelper.OldestValid to
        // FuturestValid, so the range can run to thousands of days.
        var periods = CoalesceToRealDatesAndTimes(scheduleAggregateDTO.SchedulePeriods);
        if (!periods.Any()) { return Array.Empty<DateTime>(); }
        // The "!" and ".Value" cannot fail here, because coalescing has filled every null date.
        var startDate = periods.Select(x => x.StartDate).Min()!.Value;
        var endDate = periods.Select(x => x.EndDate).Max()!.Value;
        List<DateTime> dates = new();
        // Every day between the earliest start and the latest end is included, even gaps: periods
        // 1–3 Mar and 5–6 Mar give six dates, including 4 Mar. Each date keeps the start date's
        // time of day.
        for (DateTime date = startDate; date <= endDate; date = date.AddDays(1))
        { dates.Add(date); }
        return dates.ToArray();
    }
    /// <summary>
    /// This will plot the date range start and end dates, and assert filter it for
    /// a) if it has at least one message period running on it, and
    /// b) if the daysofweek during which the messages are scheduled include the candidate date's day of week.
    /// </summary>
    /// <param name="scheduleAggregateDTO"></param>
    /// <returns></returns>
    public static DateTime[] GetFilteredDateRange(this ScheduleAggregateDTO scheduleAggregateDTO)
        => GetUnfilteredDateRange(scheduleAggregateDTO)
            .Where(date => IsDateValid(scheduleAggregateDTO, date))
            .ToArray();
        

    private static bool IsDateValid(this ScheduleAggregateDTO scheduleAggregateDTO, DateTime dateTime)
    {
        // A date passes when at least one coalesced period covers it.
        return CoalesceToRealDatesAndTimes(scheduleAggregateDTO.SchedulePeriods)
            .Any(x=>IsPeriodValidForDate(x,dateTime));
    }
    private static bool IsPeriodValidForDate(this SchedulePeriodDTOV2 period, DateTime dateTime)
    {
        if (period.DaysOfWeek.Contains(dateTime.DayOfWeek))
        {
            // Both bounds are inclusive. After coalescing, the null branches are not reached from
            // IsDateValid.
            if(period.StartDate==null || period.StartDate <= dateTime)
            {
                if (period.EndDate != null && period.EndDate < dateTime) { return false; }
                return true;
            }
        }
        return false;
    }

    private static SchedulePeriodDTOV2[] CoalesceToRealDatesAndTimes(SchedulePeriodDTOV2[] schedulePeriodDTOV2s)
    {
        // Start and end times fall back to DateTime.MinValue and DateTime.MaxValue, so they bound
        // nothing.
        return schedulePeriodDTOV2s.Select(period=>period with
        {
            StartDate = period.StartDate ?? ScheduleHelper.OldestValid,
            EndDate = period.EndDate ?? ScheduleHelper.FuturestValid,
            StartTime = period.StartTime ?? DateTime.MinValue,
            EndTime = period.EndTime ?? DateTime.MaxValue
        }).ToArray();
    }

    public static DayOfWeek[] GetAllScheduledDaysOfWeek(this ScheduleAggregateDTO scheduleAggregateDTO)
    {
        // Uses the raw periods and keeps each weekday once, in first-seen order.
        return scheduleAggregateDTO.SchedulePeriods.SelectMany(x=>x.DaysOfWeek).Distinct().ToArray();
    }
    public static string PeriodsToHumanDescription(this ScheduleAggregateDTO scheduleAggregateDTO)
    {
        string result = "";
        var periods = CoalesceToRealDatesAndTimes(scheduleAggregateDTO.SchedulePeriods);
        if(!periods.Any()) { return "No schedule periods"; }
        DateTime? startDate = periods.Select(x => x.StartDate).Min();
        DateTime? endDate = periods.Select(x => x.EndDate).Max();
        //description
        if (startDate == ScheduleHelper.OldestValid && endDate == ScheduleHelper.FuturestValid)
        {
            result += "Runs indefinitely. ";
        }
        else if (endDate < DateTime.UtcNow.Subtract(TimeSpan.FromDays(1)))
        {
            return "No future scheduled periods";
        }
        else if (startDate == ScheduleHelper.OldestValid)
        {
            result += $"Ends on {endDate:D}. ";
        }
        else if (endDate == ScheduleHelper.FuturestValid)
        {
            result += $"Starts on {startDate:D}. ";
        }
        else
        {
            result += $"Starts on {startDate:D} and ends on {endDate:D}. ";
        }
        // The average duration is taken over all periods: durations of 30 and 60 give "Duration 45
        // secs."
        result += $"Duration {periods.Select(x => x.Duration).Average():N0} secs. ";
        return result;
    }
}
