using ZenroRo.Core.Tools.Abstractions;

namespace ZenroRo.Elite.TotalClient
{
    /// <summary>
    /// The clock of one browser session: system time, in the time zone the browser reported.
    /// Until the browser reports one, the server's zone is used.
    /// </summary>
    internal class BrowserTimeProvider : TimeProvider, IBrowserTimeProvider
    {
        private TimeZoneInfo? browserTimeZone;

        public event EventHandler? LocalTimeZoneChanged;

        public bool IsLocalTimeZoneSet => browserTimeZone is not null;

        public override TimeZoneInfo LocalTimeZone => browserTimeZone ?? base.LocalTimeZone;

        /// <summary>
        /// Takes an IANA or Windows zone id; an id this machine does not know is ignored.
        /// </summary>
        public void SetBrowserTimeZone(string timeZone)
        {
            if (!TimeZoneInfo.TryFindSystemTimeZoneById(timeZone, out var zone) || zone.Id == browserTimeZone?.Id)
            {
                return;
            }
            browserTimeZone = zone;
            LocalTimeZoneChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
