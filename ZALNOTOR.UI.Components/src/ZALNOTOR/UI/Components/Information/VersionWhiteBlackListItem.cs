/*
 * Holds a version range from VersionMin to VersionMax, with a title and message, plus the
 * VersionCheckResult stored for it. The four required members must be set when the object is
 * created.
 */
namespace ZALNOTOR.UI.Components.Information
{
    public class VersionWhiteBlackListItem
    {
        public required Version VersionMax { get; set; }
        public required Version VersionMin { get; set; }
        public required string Message { get; set; }
        public required string Title { get; set; }
        public IVersionCheckingService.VersionCheckResult VersionCheckResult { get; set; }

        public override string ToString()
        {
            return $"VersionMax: {VersionMax}, VersionMin: {VersionMin}, Message: {Message}, Title {Title}, VersionCheckResult: {VersionCheckResult}";
        }
    }
}
