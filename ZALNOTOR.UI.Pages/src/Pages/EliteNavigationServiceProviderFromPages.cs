/*
 * Implements IEliteNavigationService by turning ids, areas and filters into URL strings for pages,
 * API endpoints and the background job dashboards, without calling any service. Many routes are
 * composed from shared helpers: device and filtered list URLs start from GetAreaList or
 * GetAreaDetails and then gain query parameters through QueryHelpers.AddQueryString. The only
 * state is the two fixed dashboard prefixes. Most results start with "/", but a few (screenshots,
 * rendered text, help, the update hardware page) are relative and resolve against the current base
 * address.
 */
using ZenroRo.Drawing.Abstractions;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using ZenroRo.Elite.TotalClient.Abstractions.Jobs;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using Microsoft.AspNetCore.WebUtilities;
using System.Web;

namespace ZALNOTOR.UI.Pages.Pages
{
    public class EliteNavigationServiceProviderFromPages : IEliteNavigationService
    {
        #region Media Paths

        /// <summary>
        /// mediaUUID is URL-encoded so characters such as '/' or spaces stay inside a single path
        /// segment.
        /// </summary>
        public string GetDesignCollectionMedia(string mediaUUID)
        {
            var encodedMediaUUID = HttpUtility.UrlEncode(mediaUUID);

            var uri = $"/api/display/design/media/{encodedMediaUUID}";

            return uri;
        }

        /// <summary>
        /// Only mediaUUID is encoded here; encodedDesignKey is inserted exactly as given.
        /// </summary>
        public string GetDesignMediaEdit(string encodedDesignKey, string mediaUUID)
        {
            var encodedMediaUUID = HttpUtility.UrlEncode(mediaUUID);

            var uri = $"/api/display/design/edit/media/{encodedMediaUUID}/{encodedDesignKey}";

            return uri;
        }

        #endregion

        #region Common Areas

        /// <summary>
        /// The area routes insert area and uuid unescaped, e.g. GetAreaDetails("Displays", "abc")
        /// returns "/ECM/Displays/Details/abc".
        /// </summary>
        public string GetAreaOverview(string area)
        {
            var uri = $"/ECM/{area}/Overview";

            return uri;
        }

        public string GetAreaList(string area)
        {
            var uri = $"/ECM/{area}/List";

            return uri;
        }

        public string GetAreaHistoryList(string area)
        {
            var uri = $"/ECM/{area}/HistoryList";

            return uri;
        }

        public string GetAreaDetails(string area, string uuid)
        {
            var uri = $"/ECM/{area}/Details/{uuid}";

            return uri;
        }

        public string GetDeviceLogDetails(string deviceUUID, string logUUID)
        {
            var uri = $"/ECM/Displays/Details/{deviceUUID}/Log/{logUUID}/";

            return uri;
        }

        public string GetAreaEdit(string area, string uuid)
        {
            var uri = $"/ECM/{area}/Edit/{uuid}";

            return uri;
        }

        /// <summary>
        /// The doubled braces produce a literal "{uuid}", so GetAreaDetailsRoute("Displays")
        /// returns the template "/ECM/Displays/Details/{uuid}" rather than a concrete address.
        /// </summary>
        public string GetAreaDetailsRoute(string area)
        {
            var uri = $"/ECM/{area}/Details/{{uuid}}";

            return uri;
        }

        #endregion

        /// <summary>
        /// Segments are appended only when non-empty, ip before ports; ports given without ip
        /// yields "/ECM/ScanReports/ManualScan/{ports}", the same shape as an ip-only URL.
        /// </summary>
        public string GetUriManualScan(string ip = null, string ports = null)
        {
            var result = "/ECM/ScanReports/ManualScan";
            if (!string.IsNullOrEmpty(ip)) result += $"/{ip}";
            if (!string.IsNullOrEmpty(ports)) result += $"/{ports}";

            return result;
        }

        /// <summary>
        /// The forreadonly flag in both dashboard methods picks between these two prefixes: the
        /// monitor one for read-only access, the admin one otherwise.
        /// </summary>
        readonly string rohangfire = "/backgroundjobmonitor";
        readonly string rwhangfire = "/backgroundjobadmin";

        public string GetHangfireDashboard(bool forreadonly)
        {
            var result = forreadonly ? rohangfire : rwhangfire;

            return result + "/";
        }

        /// <summary>
        /// A null status returns the dashboard root with a trailing slash. ServerGenerated maps to
        /// the recurring jobs page. Any other status is written by its enum name, giving
        /// "{prefix}/jobs/{name}".
        /// </summary>
        public string GetHangfireDetails(bool forreadonly, JobStatuses? jobStat)
        {
            var hangfire = forreadonly ? rohangfire : rwhangfire;

            if (jobStat.HasValue)
            {
                if (jobStat == JobStatuses.ServerGenerated)
                {
                    var result2 = $"{hangfire}/recurring";
                    return result2;
                }
                else
                {
                    var result1 = $"{hangfire}/jobs/{jobStat}";
                    return result1;
                }
            }

            var result = hangfire + "/";
            return result;
        }
        #region Docs
        public string GetUriWhatsNew() => $"/ECM/Docs/WhatsNew";

        public string GetUriElitePlusInfo() => $"/ECM/Docs/ElitePlusInfo";

        public string GetUriSupportInfo() => $"/ECM/Docs/SupportInfo";
        #endregion
        public string GetUriHome()
        {
            return $"/";
        }

        public string GetUriUpdateHW()
        {
            return $"/ECM/UpdateHardware/";
        }

        /// <summary>
        /// Unlike most routes here, there is no leading slash, so the result resolves against the
        /// current base address.
        /// </summary>
        public string GetURLScreenshot(string screenshotUUID)
        {
            var uri = $"api/display/device/screenshot/{screenshotUUID}";

            return uri;
        }

        public string GetDeviceDetails(string deviceUUID)
        {
            return GetAreaDetails("Displays", deviceUUID);
        }

        /// <summary>
        /// Each status adds its own devicestatus parameter; AddQueryString picks "?" or "&amp;".
        /// Two statuses A and B give "/ECM/Displays/List?devicestatus=A&amp;devicestatus=B", and
        /// none gives the plain list URL.
        /// </summary>
        public string GetDeviceList(params DeviceStatusV2[] deviceStatuses)
        {
            var uri = GetAreaList("Displays");
            foreach (var stat in deviceStatuses)
            {
                uri = QueryHelpers.AddQueryString(uri, "devicestatus", stat.ToString());
            }

            return uri;
        }

        public string GetPublishedCollectionList(CollectionStatusV2 collectionStatus) =>
            QueryHelpers.AddQueryString(GetAreaList("DesignLibraries"), "publishedDesignsFilter", collectionStatus.ToString());

        /// <summary>
        /// A null array and null elements are skipped; every other element adds paramName with its
        /// ToString value, so repeated values repeat the parameter.
        /// </summary>
        public string GetAreaListFilter<T>(string area, string paramName, params T[] filter)
        {
            var uri = GetAreaList(area);

            if (filter is not null)
                foreach (var stat in filter)
                {
                    if (stat is not null)
                        uri = QueryHelpers.AddQueryString(uri, paramName, stat.ToString());
                }

            return uri;
        }

        public string GetUpdateHardwarePage()
        {
            return $"ECM/UpdateHardware";
        }

        /// <summary>
        /// documentName is appended unencoded, and the path has no leading slash.
        /// </summary>
        public string GetHelpDocument(string documentName)
        {
            return "Help?topic=" + documentName;
        }

        public string GetQuickSetupWizard()
        {
            return $"/QuickSetup";
        }
        #region Rendered Text
        public string GetRenderedText(
            string DesignCollectionUUID
            , string FontFamily
            , string Text
            , int FontSize
            , TextDrawingAlignment TextDrawingAlignment
            , FontDrawingStyle FontDrawingStyle
            , int Width
            , int Height
            , ColorARBG NormalColor
            , ColorARBG HighlightColor
            , ColorARBG ShadowColor
            , TextEffectStyle NormalTextEffectStyle = TextEffectStyle.None
            , TextEffectStyle HighlightTextEffectStyle = TextEffectStyle.SolidOpaque
            , TextEffectStyle ShadowTextEffectStyle = TextEffectStyle.SolidOpaque
            , int NormalOffsetX = 0
            , int NormalOffsetY = 0
            , int HighlightOffsetX = 0
            , int HighlightOffsetY = 0
            , int ShadowOffsetX = 0
            , int ShadowOffsetY = 0
        )
        {
            // Only Text is escaped with EscapeDataString; FontFamily and DesignCollectionUUID go
            // in raw. Enums are sent as their integer values, colors as eight hex digits, and
            // every offset is always included, even at its default of 0.
            var URI = $"api/display/render/text?" +
                $"Text={System.Uri.EscapeDataString(Text)}" +
                $"&width={Width}&height={Height}" +
                $"&FontFamily={FontFamily}" +
                $"&FontSize={FontSize}" +
                $"&FontDrawingStyle={(int)FontDrawingStyle}" +
                $"&DesignCollectionUUID={DesignCollectionUUID}" +
                $"&TextDrawingAlignment={(int)TextDrawingAlignment}" +
                $"&NormalColor={colorARGBToString(NormalColor)}" +
                $"&NormalTextEffectStyle={(int)NormalTextEffectStyle}" +
                $"&NormalOffsetX={NormalOffsetX}&NormalOffsetY={NormalOffsetY}" +
                $"&HighlightColor={colorARGBToString(HighlightColor)}" +
                $"&HighlightTextEffectStyle={(int)HighlightTextEffectStyle}" +
                $"&HighlightOffsetX={HighlightOffsetX}&HighlightOffsetY={HighlightOffsetY}" +
                $"&ShadowColor={colorARGBToString(ShadowColor)}" +
                $"&ShadowTextEffectStyle={(int)ShadowTextEffectStyle}" +
                $"&ShadowOffsetX={ShadowOffsetX}&ShadowOffsetY={ShadowOffsetY}";

            return URI;
        }


        /// <summary>
        /// Each channel is written as two uppercase hex digits in A, R, G, B order, e.g. A=255,
        /// R=0, G=128, B=16 gives "FF008010".
        /// </summary>
        private string colorARGBToString(ColorARBG color)
            => $"{color.A:X2}{color.R:X2}{color.G:X2}{color.B:X2}";
        #endregion
        /// <summary>
        /// The two message-list URLs are the control edit URL plus a MessageType value of Scheduled
        /// or Floor.
        /// </summary>
        public string GetControlScheduleMessagesList(string designControlEncodedKey) =>
$"/ECM/DesignLibraries/Edit/Control/{designControlEncodedKey}?MessageType=Scheduled";

        public string GetControlFloorLandingMessageList(string designControlEncodedKey) =>
$"/ECM/DesignLibraries/Edit/Control/{designControlEncodedKey}?MessageType=Floor";

        public string GetControlEditURL(string designControlEncodedKey) =>
$"/ECM/DesignLibraries/Edit/Control/{designControlEncodedKey}";

        public string GetControlScheduleMessageDetail(string designControlMessageEncodedKey) =>
            $"/ECM/Slides/Details/{designControlMessageEncodedKey}";

        public string GetControlScheduleMessageEditCEPaint(string designControlMessageEncodedKey) =>
            $"/ECM/Slides/Edit/{designControlMessageEncodedKey}";

        public string GetDesignBackgroundImageCEPaint(string designEncodedKey) =>
$"/ECM/DesignLibraries/Edit/Background/{designEncodedKey}";

        public string GetControlFloorMessageEditCEPaint(string designControlMessageEncodedKey) =>
            $"/ECM/FloorSlides/Edit/{designControlMessageEncodedKey}";

        /// <summary>
        /// A null array gives the URL with no query. Otherwise each id becomes "device=id" joined
        /// by "&amp;", e.g. ["a","b"] gives "?device=a&amp;device=b", while an empty array leaves a
        /// bare trailing "?". The ids are not encoded.
        /// </summary>
        public string GetDesignPublish(string designCollectionUUID, string[] deviceUUIDs = null)
        {
            if (deviceUUIDs == null)
                return $"/ECM/DesignLibraries/Details/Publish/{designCollectionUUID}";

            string devices = string.Join("&", deviceUUIDs.Select(uuid => "device=" + uuid));

            return $"/ECM/DesignLibraries/Details/Publish/{designCollectionUUID}?{devices}";
        }

        /// <summary>
        /// This and the following device-list methods build the same device= query but have no null
        /// check, so a null array makes Select throw ArgumentNullException.
        /// </summary>
        public string GetDesignPublishJobList(string designCollectionUUID, string[] deviceUUIDs)
        {
            string devices = string.Join("&", deviceUUIDs.Select(uuid => "device=" + uuid));
            return $"/ECM/DesignLibraries/Details/Publish/JobList/{designCollectionUUID}?{devices}";
        }

        public string GetDesignImportJobList(string[] deviceUUIDs)
        {
            string devices = string.Join("&", deviceUUIDs.Select(uuid => "device=" + uuid));
            return $"/ECM/DesignLibraries/Import?{devices}";
        }

        /// <summary>
        /// The import page for the one display; the import finds the library by the design's hash.
        /// </summary>
        public string GetDeviceImportCollectionFiles(string deviceUUID, string designCollectionUUID) => GetDesignImportJobList([deviceUUID]);

        /// <summary>
        /// The query follows a trailing slash, giving "/ECM/UpdateHardwareJob/?device=...".
        /// </summary>
        public string GetUpdateHardwareJobPage(string[] deviceUUIDs)
        {
            string devices = string.Join("&", deviceUUIDs.Select(uuid => "device=" + uuid));
            return $"/ECM/UpdateHardwareJob/?{devices}";
        }
    }
}
