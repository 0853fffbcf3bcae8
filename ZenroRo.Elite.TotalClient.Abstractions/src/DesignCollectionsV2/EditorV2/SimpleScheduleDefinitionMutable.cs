namespace ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;

using ZenroRo.Core.Tools.Collections;
using ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;

/// <summary>
/// The model class for the SimpleScheduleEditor.
/// </summary>
public record SimpleScheduleDefinitionMutable : ISimpleScheduleImmutable
{
    #region Fields

    /// <summary>
    /// The valid direction for the schedule.
    /// </summary>
    private ValidDirections validDirections;

    /// <summary>
    /// The start time for the schedule either null or non null.
    /// </summary>
    private DateTime? startTime;

    /// <summary>
    /// The end time for the schedule either null or non null.
    /// </summary>
    private DateTime? endTime;

    /// <summary>
    /// The days of the week the schedule is valid on. Defaults to an empty set.
    /// </summary>
    private HashSet<DayOfWeek> daysOfWeek = new HashSet<DayOfWeek>();

    /// <summary>
    /// The duration of the schedule.
    /// </summary>
    private int duration;

    /// <summary>
    /// A flag for whether this is recurring or not.
    /// </summary>
    private bool recurring;

    /// <summary>
    /// A value in the case it is not recurring this holds the start date.
    /// Defaults return null.
    /// </summary>
    private DateTime? startDate;

    /// <summary>
    /// A value in the case it is not recurring this holds the end date.
    /// Defaults return null.
    /// </summary>
    private DateTime? endDate;
    #endregion Fields

    /// <summary>
    /// The property that directly proxies the field for valid directions (<seealso cref="ValidDirections"/>)
    /// </summary>
    public ValidDirections ValidDirections
    {
        get => this.validDirections;
        set => this.validDirections = value;
    }

    /// <summary>
    /// The property that directly proxies the field for start time (<seealso cref="StartTime"/>)
    /// </summary>
    public DateTime? StartTime
    {
        get => this.startTime;
        set => this.startTime = value;
    }

    /// <summary>
    /// The property that directly proxies the field for end time (<seealso cref="EndTime"/>)
    /// </summary>
    public DateTime? EndTime
    {
        get => this.endTime;
        set => this.endTime = value;
    }

    /// <summary>
    /// The property that directly proxies the field for days of week (<seealso cref="DaysOfWeek"/>)
    /// </summary>
    public HashSet<DayOfWeek> DaysOfWeek
    {
        get => this.daysOfWeek;
        set => this.daysOfWeek = value;
    }

    /// <summary>
    /// The property that directly proxies the field for duration (<seealso cref="Duration"/>)
    /// </summary>
    public int Duration
    {
        get => this.duration;
        set => this.duration = value;
    }

    /// <summary>
    /// The property that directly proxies the field for recurring (<seealso cref="Recurring"/>)
    /// </summary>
    public bool Recurring
    {
        get => this.recurring;
        set => this.recurring = value;
    }

    /// <summary>
    /// The property that directly proxies the field for Start Date (<seealso cref="StartDate"/>)
    /// </summary>
    public DateTime? StartDate
    {
        get => this.startDate;
        // Only the calendar date is kept, so a date carried over from a time picker compares by
        // day in the walks and in the interval arithmetic of AsDTOContinuous.
        set => this.startDate = TruncateTime(value);
    }


    /// <summary>
    /// The property that directly proxies the field for End Date (<seealso cref="EndDate"/>)
    /// </summary>
    public DateTime? EndDate
    {
        get => this.endDate;
        set => this.endDate = TruncateTime(value);
    }

    /// <summary>
    /// The array version of days of week.
    /// </summary>
    ValueListStructs<DayOfWeek> ISimpleScheduleImmutable.DaysOfWeek => this.DaysOfWeek.ToArray();

    /// <summary>
    /// Takes a DateTime and either passes on a null or truncates the Time portion.
    /// </summary>
    /// <param name="dateTime">A <see cref="DateTime"/> that may or may not be null.</param>
    /// <returns>Either null if there is no input or the date portion of the input.</returns>
    private static DateTime? TruncateTime(DateTime? dateTime)
    {
        if (dateTime == null)
        {
            return null;
        }

        return dateTime.Value.Date;
    }

    /// <summary>
    /// One way to make the object from DTO.
    /// </summary>
    /// <param name="dto">The DTO of which to make the mutable object.</param>
    /// <returns>The mutable record.</returns>
    public static SimpleScheduleDefinitionMutable FromDTO(SchedulePeriodDTOV2[] dto)
    {
        ArgumentNullException.ThrowIfNull(dto, nameof(dto));
        SimpleScheduleDefinitionMutable result;

        // The record count selects the shape: none gives a blank schedule, one is read as
        // recurring, two or three as the pieces of a continuous span that AsDTOContinuous emits,
        // and four or more fall back to reading only the first record as recurring.
        if (dto.Length == 0)
        {
            result = new SimpleScheduleDefinitionMutable();
        }
        else if(dto.Length == 1)
        {
            result = FromDTORecurring(dto);
        }
        else if(dto.Length is 2 or 3)
        {
            result = FromDTOContinuous(dto);
        }
        else
        {
            result = FromSingleDTO(dto[0]);
        }

        // Missing times are filled in only after the shape is decided, so the editor always shows
        // a start and an end time; AsDTO strips these same defaults back to null.
        result = result with
        {
            EndTime = CoalesceEndTimeTimeToElevenFiftyNinePm(result.EndTime),
            StartTime = CoalesceStartTimeToMidnight(result.StartTime),
        };

        return result;
    }

    /// <summary>
    /// Intended to be a recurring from a single DTO.
    /// </summary>
    /// <param name="dto">The dto to create from.</param>
    /// <returns>The recurring Inteded argument.</returns>
    private static SimpleScheduleDefinitionMutable FromDTORecurring(SchedulePeriodDTOV2[] dto)
    {
        ArgumentNullException.ThrowIfNull(dto, nameof(dto));
        // Guards against a caller passing a multi-record array, since only the first element would
        // be read.
        ArgumentOutOfRangeException.ThrowIfNotEqual(dto.Length, 1);

        return new SimpleScheduleDefinitionMutable
        {
            DaysOfWeek = [.. dto[0].DaysOfWeek],
            Duration = dto[0].Duration,
            EndDate = dto[0].EndDate,
            EndTime = dto[0].EndTime,
            StartDate = dto[0].StartDate,
            StartTime = dto[0].StartTime,
            Recurring = true,
            ValidDirections = ValidDirectionsExtensions.FromUpDown(dto[0].Up, dto[0].Down),
        };
    }

    /// <summary>
    /// Intended to be a continuous from a multiple DTO.
    /// </summary>
    /// <param name="dto">The dto to create from.</param>
    /// <returns>The recurring Inteded argument.</returns>
    private static SimpleScheduleDefinitionMutable FromDTOContinuous(SchedulePeriodDTOV2[] dto)
    {
        ArgumentNullException.ThrowIfNull(dto, nameof(dto));

        return new SimpleScheduleDefinitionMutable
        {
            DaysOfWeek = [.. dto[0].DaysOfWeek],
            Duration = dto[0].Duration,
            EndDate = dto.Last().EndDate,
            EndTime = dto.Last().EndTime,
            StartDate = dto[0].StartDate,
            StartTime = dto[0].StartTime,
            Recurring = false,
            ValidDirections = ValidDirectionsExtensions.FromUpDown(dto[0].Up, dto[0].Down),
        };
    }

    /// <summary>
    /// Intended to be a recurring from a single DTO.
    /// </summary>
    /// <param name="dto">The dto to create from.</param>
    /// <returns>The recurring Inteded argument.</returns>
    private static SimpleScheduleDefinitionMutable FromSingleDTO(SchedulePeriodDTOV2 dto)
    {
        ArgumentNullException.ThrowIfNull(dto, nameof(dto));

        return new SimpleScheduleDefinitionMutable
        {
            DaysOfWeek = [.. dto.DaysOfWeek],
            Duration = dto.Duration,
            EndDate = dto.EndDate,
            EndTime = dto.EndTime,
            StartDate = dto.StartDate,
            StartTime = dto.StartTime,
            Recurring = true,
            ValidDirections = ValidDirectionsExtensions.FromUpDown(dto.Up, dto.Down),
        };
    }

    /// <summary>
    /// As one potential way to make the mutable object into a DTO.
    /// </summary>
    /// <returns>The DTO to send to the server.</returns>
    public SchedulePeriodDTOV2[] AsDTO()
    {
        // Default times are turned back into null before sending, reversing the fill-in done in
        // FromDTO; a user-entered 00:00 start or 23:59 end is sent as null too.
        var altered = this with
        {
            EndTime = CoalesceEndTimeToNull(this.EndTime),
            StartTime = CoalesceStartTimeToNull(this.StartTime)
        };

        if (!altered.Recurring)
        {
            // The start date is moved first, and the backward walk then uses the moved start as
            // its lower limit, so the two walks cannot cross.
            altered = altered with
            {
                StartDate = WalkForwards(altered.DaysOfWeek, altered.StartDate, altered.EndDate)
            };

            altered = altered with
            {
                EndDate = WalkBackwards(altered.DaysOfWeek, altered.StartDate, altered.EndDate),
            };
        }

        // This tests the unaltered flag, which is equal to altered.Recurring because the copy
        // never changes it.
        if (this.Recurring is false)
        {
            return AsDTOContinuous(altered);
        }

        return AsDTORecurring(altered);
    }

    /// <summary>
    /// Walks back until as allowed by days of week setting.
    /// returns the original value if there is no useful work to do.
    /// Or if there is no value at all.
    /// </summary>
    /// <param name="DaysOfWeek">The list of valid days of week.</param>
    /// <param name="start">The start date.</param>
    /// <param name="end">Get that could be null, but should not be considered.</param>
    /// <returns>And end date.</returns>
    private static DateTime? WalkBackwards(HashSet<DayOfWeek> DaysOfWeek, DateTime? start, DateTime? end)
    {
        ArgumentNullException.ThrowIfNull(DaysOfWeek, nameof(DaysOfWeek));

        // A null end means an open span; there is nothing to trim.
        if (end is null)
        {
            return end;
        }

        // An empty day set is treated as every day allowed; without this check the loop would
        // never stop.
        if (DaysOfWeek.Any() is false)
        {
            return end;
        }

        ArgumentNullException.ThrowIfNull(end, nameof(end));
        var workingEnd = end.Value;

        while (DaysOfWeek.Contains(workingEnd.DayOfWeek) is false)
        {
            // If no allowed day is found before reaching the start, the original end is kept
            // rather than landing before the start. Example: start Monday, end Wednesday, only
            // Friday allowed, so Wednesday is returned unchanged.
            if (start is not null && workingEnd <= start.GetValueOrDefault())
            {
                return end;
            }

            workingEnd = workingEnd.AddDays(-1);
        }

        return workingEnd;
    }

    /// <summary>
    /// Walks forward until as allowed by days of week setting.
    /// </summary>
    /// <param name="DaysOfWeek">The list of valid days of week.</param>
    /// <param name="start">The start date.</param>
    /// <param name="end">Get that could be null, but should not be considered.</param>
    /// <returns>And end date.</returns>
    private static DateTime? WalkForwards(HashSet<DayOfWeek> DaysOfWeek, DateTime? start, DateTime? end)
    {
        ArgumentNullException.ThrowIfNull(DaysOfWeek, nameof(DaysOfWeek));

        if (start is null)
        {
            return start;
        }

        // An empty day set is treated as every day allowed; without this check the loop would
        // never stop.
        if (DaysOfWeek.Any() is false)
        {
            return start;
        }

        ArgumentNullException.ThrowIfNull(start, nameof(start));

        var workingStart = start.Value;

        while (DaysOfWeek.Contains(workingStart.DayOfWeek) is false)
        {
            // If no allowed day is found before reaching the end, the original start is kept so
            // that the start never passes the end.
            if (end is not null && workingStart >= end.GetValueOrDefault())
            {
                return start;
            }

            workingStart = workingStart.AddDays(1);
        }

        return workingStart;
    }

    /// <summary>
    /// Fires off the recurring variant.
    /// </summary>
    /// <param name="model"></param>
    /// <returns></returns>
    private static SchedulePeriodDTOV2[] AsDTORecurring(SimpleScheduleDefinitionMutable model)
    {
        ArgumentNullException.ThrowIfNull(model, nameof(model));

        var result = new SchedulePeriodDTOV2
        {
            DaysOfWeek = [.. model.DaysOfWeek],
            Duration = model.Duration,
            EndDate = model.EndDate,
            EndTime = model.EndTime,
            StartDate = model.StartDate,
            StartTime = model.StartTime,
            Down = model.ValidDirections.HasFlag(ValidDirections.Close),
            Up = model.ValidDirections.HasFlag(ValidDirections.Open),
        };

        return [result];
    }

    /// <summary>
    /// Generates a continuous version of the data.
    /// </summary>
    /// <param name="model"></param>
    /// <returns></returns>
    private static SchedulePeriodDTOV2[] AsDTOContinuous(SimpleScheduleDefinitionMutable model)
    {
        var result = new SchedulePeriodDTOV2
        {
            DaysOfWeek = [.. model.DaysOfWeek],
            Duration = model.Duration,
            EndDate = model.EndDate,
            EndTime = model.EndTime,
            StartDate = model.StartDate,
            StartTime = model.StartTime,
            Down = model.ValidDirections.HasFlag(ValidDirections.Close),
            Up = model.ValidDirections.HasFlag(ValidDirections.Open),
        };

        // With no dates the span is unbounded and its times are dropped, so one record covers it.
        if (model.StartDate is null && model.EndDate is null)
        {
            return [result with { StartTime = null, EndTime = null }];
        }

        // Open start: the first record runs up to the day before the end date, and the second
        // covers only the end day with its end time.
        if (model.StartDate is null && model.EndDate is not null)
        {
            var first = result with
            {
                StartDate = null,
                StartTime = null,
                EndDate = NullableDateTimeAddDay(model.endDate, -1),
                EndTime = null,
            };

            var second = result with
            {
                StartDate = model.endDate,
                StartTime = null,
            };
            return [first, second];
        }

        // Open end: the first record covers only the start day with its start time, and the second
        // runs with no end from the next day onward.
        if (model.StartDate is not null && model.EndDate is null)
        {
            var first = result with
            {
                EndDate = model.startDate,
                EndTime = null,
            };

            var second = result with
            {
                StartDate = NullableDateTimeAddDay(model.startDate, 1),
                StartTime = null,
                EndDate = null,
                EndTime = null,
            };
            return [first, second];
        }

        if (model.StartDate is not null && model.EndDate is not null)
        {
            TimeSpan? interval = model.EndDate - model.StartDate;
            // Days counts whole days between the truncated dates. Example: start the 1st and end
            // the 4th gives 3, which makes three records: the 1st, the 2nd to 3rd, and the 4th. A
            // negative count also falls to the default branch.
            switch (interval!.Value.Days)
            {
                case 0:
                    // Single day doesn't need special treatment.
                    return [result];
                case 1:
                    // There is no middle section. One on start one on end.
                    var twoOnlyFirst = result with
                    {
                        EndDate = result.StartDate,
                        EndTime = null,
                    };

                    var twoOnlySecond = result with
                    {
                        StartDate = result.EndDate,
                        StartTime = null,
                    };

                    return [twoOnlyFirst, twoOnlySecond];
                default:
                    var start = result with
                    {
                        EndDate = result.StartDate,
                        EndTime = null,
                    };

                    // The middle piece has no times, so the whole of each day between the two end
                    // days is covered.
                    var middle = result with
                    {
                        StartDate = NullableDateTimeAddDay(result.StartDate, 1),
                        StartTime = null,
                        EndDate = NullableDateTimeAddDay(result.EndDate, -1),
                        EndTime = null,
                    };

                    var end = result with
                    {
                        StartDate = result.EndDate,
                        StartTime = null,
                    };

                    return [start, middle, end];
            }
        }

        // Reached only if the four null checks above miss a case; with nullable dates all four
        // cases are handled.
        throw new InvalidOperationException($"Invalid Start and End Date combination s={result.StartDate} e={result.EndDate}");
    }

    /// <summary>
    /// Any value without a start time should be coerced to midnight.
    /// </summary>
    /// <param name="startTime">The start time to evaluate.</param>
    /// <returns>The passed in argument or the coerced value.</returns>
    private static DateTime? CoalesceStartTimeToMidnight(DateTime? startTime)
    {
        // DateTime.MinValue is used as the date because only the time of day is meaningful in
        // these fields.
        return startTime ?? DateTime.MinValue.Add(SimpleScheduleDefinitionMutable.Midnight);
    }

    /// <summary>
    /// Any value that is midnight should be coerced to null.
    /// </summary>
    /// <param name="startTime">The start time to evaluate.</param>
    /// <returns>The passed argument or null.</returns>
    private static DateTime? CoalesceStartTimeToNull(DateTime? startTime)
    {
        TimeSpan? time = startTime?.TimeOfDay;
        // Only the time of day is checked, so any date carrying 00:00 becomes null.
        if (time == SimpleScheduleDefinitionMutable.Midnight)
        {
            return null;
        }

        return startTime;
    }

    /// <summary>
    /// Any value without an end time should be coerced to 23:59.
    /// </summary>
    /// <param name="startTime">The end time to evaluate.</param>
    /// <returns>The passed in argument or the coerced value.</returns>
    private static DateTime? CoalesceEndTimeTimeToElevenFiftyNinePm(DateTime? startTime)
    {
        return startTime ?? DateTime.MinValue.Add(SimpleScheduleDefinitionMutable.ElevenFiftyNinePm);
    }

    /// <summary>
    /// Any value that is 23:59 should be coerced to null.
    /// </summary>
    /// <param name="startTime">The end time to evaluate.</param>
    /// <returns>The passed argument or null.</returns>
    private static DateTime? CoalesceEndTimeToNull(DateTime? startTime)
    {
        TimeSpan? time = startTime?.TimeOfDay;
        // The match is exact to the tick, so 23:59 with any seconds is kept as it is.
        if (time == SimpleScheduleDefinitionMutable.ElevenFiftyNinePm)
        {
            return null;
        }

        return startTime;
    }

    /// <summary>
    /// Handles adding days to a nullable date.
    /// </summary>
    /// <param name="dateTime">A Nullable that may or may not have a value.</param>
    /// <param name="days">The amount of days to add.</param>
    /// <returns>A new DateTime that is nullable.</returns>
    private static DateTime? NullableDateTimeAddDay(DateTime? dateTime, int days)
    {
        if (dateTime is null)
        {
            return dateTime;
        }

        return dateTime.Value.AddDays(days);
    }

    /// <summary>
    /// Represents midnight.
    /// </summary>
    public static readonly TimeSpan Midnight = new TimeSpan(hours: 0, minutes: 0, seconds: 0);

    /// <summary>
    /// Hours and minutes for 23:59.
    /// </summary>
    public static readonly TimeSpan ElevenFiftyNinePm = new TimeSpan(hours: 23, minutes: 59, seconds: 0);
}
