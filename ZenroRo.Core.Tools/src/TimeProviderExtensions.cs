/*
 * Converts UTC instants into the browser's time zone taken from IBrowserTimeProvider. Results are
 * labelled Local even though that zone may differ from the machine's.
 */
namespace ZenroRo.Core.Tools;
using System;
using ZenroRo.Core.Tools.Abstractions;

public static class TimeProviderExtensions {
    public static DateTime UTCToLocalDateTime(this IBrowserTimeProvider browserTimeProvider, DateTime dateTime) {
        // Relabels without shifting, so any Kind is read as UTC; ConvertTimeFromUtc would throw on
        // a Local kind.
        dateTime = dateTime.ToUtcKind();
        return DateTime.SpecifyKind(TimeZoneInfo.ConvertTimeFromUtc(dateTime, browserTimeProvider.LocalTimeZone), DateTimeKind.Local);
    }

    public static DateTime ToLocalDateTime(this IBrowserTimeProvider browserTimeProvider, DateTimeOffset dateTime) =>
        DateTime.SpecifyKind(TimeZoneInfo.ConvertTimeFromUtc(dateTime.UtcDateTime, browserTimeProvider.LocalTimeZone), DateTimeKind.Local);

    private static DateTime ToUtcKind(this DateTime dateTime) =>
        DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
}
