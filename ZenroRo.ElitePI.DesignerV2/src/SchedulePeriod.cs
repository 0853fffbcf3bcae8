/*
 * Holds one time window for a scheduled message: a date range, a daily time range, a set of days,
 * a duration in seconds and the allowed directions. It converts the window to and from a DTO and
 * to and from a comma-separated text form. The wide default window from GetValidSchedule stands
 * for "any date" and "any time". AsDTO writes null for ranges that match it, and CreateFromDTO
 * fills nulls back in from it. The record members are written by hand over private fields, so
 * equality, hashing, printing and with-copies all cover the same seven fields.
 */
using ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace ZenroRo.ElitePI.DesignerV2
{
      public record SchedulePeriod
      {
            DateTime _startDate;
            DateTime _endDate;
            TimeSpan _startTime;
            TimeSpan _endTime;
            ScheduleDays _days;
            int _duration;
            ValidDirections _validDirections;




            /// <summary>
            /// Duration is kept as whole seconds and becomes a TimeSpan. The two dates are written
            /// together or are both null, according to IsDateSpecified, and the two times follow
            /// IsTimeSpecified in the same way.
            /// </summary>
            public Abstractions.DesignElements.SchedulePeriodDTO AsDTO()
            {
                  SchedulePeriodDTO? result = new SchedulePeriodDTO
                  {
                        Days = Days,
                        Duration = TimeSpan.FromSeconds(Duration),
                        EndDate = IsDateSpecified() ? DateOnly.FromDateTime(EndDate.Date) : null,
                        EndTime = IsTimeSpecified() ? TimeOnly.FromTimeSpan(EndTime) : null,
                        StartDate = IsDateSpecified() ? DateOnly.FromDateTime(StartDate.Date) : null,
                        StartTime = IsTimeSpecified() ? TimeOnly.FromTimeSpan(StartTime) : null,
                        ValidDirections = ValidDirections
                  };
                  return result;
            }
            /// <summary>
            /// Nulls in the DTO fall back to the default window, so a period saved as "any date"
            /// reads back as the default range around the current year. The int cast drops
            /// fractional seconds, so 15.9 seconds becomes 15.
            /// </summary>
            public static SchedulePeriod CreateFromDTO(SchedulePeriodDTO schedulePeriodDTO)
            {
                  var result = GetValidSchedule();

                  return new SchedulePeriod()
                  {
                        Days = schedulePeriodDTO.Days,
                        Duration = (int)schedulePeriodDTO.Duration.TotalSeconds,
                        EndDate = Coalesce(schedulePeriodDTO.EndDate, result.EndDate),
                        EndTime = Coalesce(schedulePeriodDTO.EndTime, result.EndTime),
                        StartDate = Coalesce(schedulePeriodDTO.StartDate, result.StartDate),
                        StartTime = Coalesce(schedulePeriodDTO.StartTime, result.StartTime),
                        ValidDirections = schedulePeriodDTO.ValidDirections
                  };
            }
            /// <summary>
            /// Half-width in years of the default date window; IsDateSpecified also uses it to
            /// recognise that window.
            /// </summary>
            static readonly int _yearsdefaultdistance = 20;
            static TimeSpan Coalesce(TimeOnly? timeOnly, TimeSpan timeSpan) => (timeOnly == null) ? timeSpan : timeOnly.Value.ToTimeSpan();
            static DateTime Coalesce(DateOnly? dateOnly, DateTime dateTime) => (dateOnly == null) ? dateTime : dateOnly.Value.ToDateTime(TimeOnly.MinValue);
            /// <summary>
            /// Builds the sentinel period: every day, 15 seconds, 00:00 to 23:59, from the first
            /// day of the year 20 years back to the last day of the year 20 years ahead, based on
            /// the local clock.
            /// </summary>
            public static SchedulePeriod GetValidSchedule()
            {
                  SchedulePeriod schedule = new SchedulePeriod()
                  {
                        Days = ScheduleDays.ScheduleDays_Everyday,
                        Duration = 15,
                        EndDate = new DateTime(DateTime.Now.Year + _yearsdefaultdistance, 12, 31),
                        StartDate = new DateTime(DateTime.Now.Year - _yearsdefaultdistance, 01, 01),
                        EndTime = new TimeSpan(23, 59, 0),
                        StartTime = new TimeSpan(0, 0, 0),
                        ValidDirections = ValidDirections.ValidDirection_NS | ValidDirections.ValidDirection_NW,
                  };
                  return schedule;
            }

            public bool IsDateSpecified()
            {
                  bool dateIsValid = true;

                  // A range counts as unspecified only if it spans more than 20*2*365*0.9 = 13140
                  // days and also contains the current UTC time. The default window covers about
                  // 41 years, roughly 14975 days, so it qualifies. A 30-year range, about 10957
                  // days, does not.
                  if ((EndDate.Subtract(StartDate).TotalDays > (_yearsdefaultdistance * 2) * 365 * 0.9) && StartDate < DateTime.UtcNow && DateTime.UtcNow < EndDate)
                        dateIsValid = false;
                  return dateIsValid;
            }
            public bool IsTimeSpecified()
            {
                  var daterange = GetValidSchedule();
                  // The times count as specified unless the pair is exactly 00:00 and 23:59, so a
                  // window from 00:00 to 23:58 is specified.
                  return (StartTime != daterange.StartTime || EndTime != daterange.EndTime);
            }
            /// <summary>
            /// Resets only the date pair to the sentinel, so AsDTO will then write null dates.
            /// </summary>
            public void SetAnyDate()
            {
                  var dateindefinitely = GetValidSchedule();
                  StartDate = dateindefinitely.StartDate;
                  EndDate = dateindefinitely.EndDate;
            }
            /// <summary>
            /// Resets only the time pair to the sentinel, so AsDTO will then write null times.
            /// </summary>
            public void SetAnyTime()
            {
                  var dateindefinitely = GetValidSchedule();
                  StartTime = dateindefinitely.StartTime;
                  EndTime = dateindefinitely.EndTime;
            }
            public DateTime StartDate { get => _startDate; set => _startDate = value; }
            public DateTime EndDate { get => _endDate; set => _endDate = value; }
            public TimeSpan StartTime { get => _startTime; set => _startTime = value; }
            public TimeSpan EndTime { get => _endTime; set => _endTime = value; }
            public ScheduleDays Days { get => _days; set => _days = value; }
            public int Duration { get => _duration; set => _duration = value; }
            public ValidDirections ValidDirections { get => _validDirections; set => _validDirections = value; }

            public override string ToString() => ToString(0);

            /// <summary>
            /// Writes eight comma-separated fields: start date, start time, end date, end time,
            /// Days as an int, Duration, message number and ValidDirections as an int. Dates use
            /// MM/dd/yyyy and times use hh:mm in the invariant culture, so a start time of 8 hours
            /// 30 minutes prints as 08:30. ToString() passes 0 as the message number.
            /// </summary>
            public string ToString(int messageNumber) => string.Format(CultureInfo.InvariantCulture, "{0:MM/dd/yyyy},{1:hh':'mm},{2:MM/dd/yyyy},{3:hh':'mm},{4},{5},{6},{7}", StartDate, StartTime, EndDate, EndTime, (int)Days, Duration, messageNumber, (int)ValidDirections);
            /// <summary>
            /// Reads the same eight-field layout as ToString(int) into the instance supplied and
            /// returns it with the message number. Any other field count throws
            /// ArgumentOutOfRangeException, and a field in the wrong format throws from int.Parse
            /// or ParseExact.
            /// </summary>
            public static (SchedulePeriod Instance, int Ordinal) Parse(string stringdata, SchedulePeriod item)
            {
                  string[] items = stringdata.Split(",");
                  if (items.Length != 8)
                  {
                        throw new ArgumentOutOfRangeException(nameof(stringdata), stringdata, $"requires 8 elements recieved: {items.Length} in string '{items}' ");
                  }

                  // Fields are applied from the last to the first. The message number is only
                  // returned and is not stored on the period.
                  var messagenumber = 1;
                  if (items.Length > 7)
                        item.ValidDirections = (ValidDirections)int.Parse(items[7]);
                  if (items.Length > 6)
                        messagenumber = int.Parse(items[6]);
                  if (items.Length > 5)
                        item.Duration = int.Parse(items[5]);
                  if (items.Length > 4)
                        item.Days = (ScheduleDays)int.Parse(items[4]);
                  if (items.Length > 3)
                        item.EndTime = TimeSpan.ParseExact(items[3], "hh':'mm", CultureInfo.InvariantCulture);
                  // Dates are also accepted with dashes, so the slash form and the dash form read
                  // back as the same value.
                  if (items.Length > 2)
                        item.EndDate = DateTime.ParseExact(items[2], ["MM/dd/yyyy", "MM-dd-yyyy"], CultureInfo.InvariantCulture, DateTimeStyles.None);
                  if (items.Length > 1)
                        item.StartTime = TimeSpan.ParseExact(items[1], "hh':'mm", CultureInfo.InvariantCulture);
                  if (items.Length > 0)
                        item.StartDate = DateTime.ParseExact(items[0], ["MM/dd/yyyy", "MM-dd-yyyy"], CultureInfo.InvariantCulture, DateTimeStyles.None);

                  return (item, messagenumber);

            }

            /// <summary>
            /// Prints the seven backing values in the order they are declared, for the record's
            /// generated ToString.
            /// </summary>
            protected virtual bool PrintMembers(StringBuilder builder)
            {
                  builder.Append("StartDate = ");
                  builder.Append(StartDate.ToString());
                  builder.Append(", EndDate = ");
                  builder.Append(EndDate.ToString());
                  builder.Append(", StartTime = ");
                  builder.Append(StartTime.ToString());
                  builder.Append(", EndTime = ");
                  builder.Append(EndTime.ToString());
                  builder.Append(", Days = ");
                  builder.Append(Days.ToString());
                  builder.Append(", Duration = ");
                  builder.Append(Duration.ToString());
                  builder.Append(", ValidDirections = ");
                  builder.Append(ValidDirections.ToString());
                  return true;
            }

            public override int GetHashCode()
            {
                  // Folds the runtime type and all seven fields together with the -1521134295
                  // multiplier, in the same order Equals compares them, so equal periods hash
                  // alike.
                  return (((((((((((((EqualityComparer<Type>.Default.GetHashCode(EqualityContract) * -1521134295) + EqualityComparer<DateTime>.Default.GetHashCode(_startDate)) * -1521134295) + EqualityComparer<DateTime>.Default.GetHashCode(_endDate)) * -1521134295) + EqualityComparer<TimeSpan>.Default.GetHashCode(_startTime)) * -1521134295) + EqualityComparer<TimeSpan>.Default.GetHashCode(_endTime)) * -1521134295) + EqualityComparer<ScheduleDays>.Default.GetHashCode(_days)) * -1521134295) + EqualityComparer<int>.Default.GetHashCode(_duration)) * -1521134295) + EqualityComparer<ValidDirections>.Default.GetHashCode(_validDirections);
            }

            /// <summary>
            /// Requiring the same EqualityContract means a derived record never equals a plain
            /// SchedulePeriod, even when all the fields match.
            /// </summary>
            public virtual bool Equals(SchedulePeriod? other)
            {
                  return ((object)this == other) || (((object?)other != null) && (EqualityContract == other.EqualityContract) && EqualityComparer<DateTime>.Default.Equals(_startDate, other._startDate) && EqualityComparer<DateTime>.Default.Equals(_endDate, other._endDate) && EqualityComparer<TimeSpan>.Default.Equals(_startTime, other._startTime) && EqualityComparer<TimeSpan>.Default.Equals(_endTime, other._endTime) && EqualityComparer<ScheduleDays>.Default.Equals(_days, other._days) && EqualityComparer<int>.Default.Equals(_duration, other._duration) && EqualityComparer<ValidDirections>.Default.Equals(_validDirections, other._validDirections));
            }
            /// <summary>
            /// With expressions call this copy constructor; it copies every field, so the copy
            /// compares equal to the original.
            /// </summary>
            protected SchedulePeriod(SchedulePeriod original)
            {
                  _startDate = original._startDate;
                  _endDate = original._endDate;
                  _startTime = original._startTime;
                  _endTime = original._endTime;
                  _days = original._days;
                  _duration = original._duration;
                  _validDirections = original._validDirections;
            }

            public SchedulePeriod()
            {
            }

      }
}
