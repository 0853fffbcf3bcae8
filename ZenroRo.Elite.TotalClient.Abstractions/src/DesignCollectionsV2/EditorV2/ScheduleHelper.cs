using System;

namespace ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;

/// <summary>
/// Both bounds are computed from the local date on every access, so they move each day and compare
/// equal only within the same day.
/// </summary>
public static class ScheduleHelper
{
    /// <summary>
    /// The oldest date a design can have, in the number of days from today.
    /// </summary>
    public static DateTime OldestValid { get { var result = DateTime.Today; result = result.AddDays(-7300); return result.Date; } }
    /// <summary>
    /// The date  into the future a design can have, in the number of days from today.
    /// </summary>
    public static DateTime FuturestValid { get { var result = DateTime.Today; result = result.AddDays(7300); return result.Date; } }
}
