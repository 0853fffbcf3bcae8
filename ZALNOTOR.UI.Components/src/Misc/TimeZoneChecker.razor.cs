/*
 * Checks a caller-given set of ENETs for devices that disagree on time zone. It loads all ENETs
 * and all devices once, keyed by UUID, then collects the time zone id of each device under each
 * requested ENET. An ENET is reported only when its devices use more than one distinct id. ENETs
 * or devices that cannot be found are logged and skipped.
 */
using ZenroRo.Core.Tools;
using ZenroRo.Core.Tools.Collections;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using ZenroRo.Elite.TotalClient.Abstractions.ENETv2;
using ZenroRo.FluentUI.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using System.Threading;

namespace ZALNOTOR.UI.Components.Components.Misc;

public partial class TimeZoneChecker : DataFetcherComponent<ValueList<TimeZoneChecker.TZCheckerModel>>
{
    [Inject] public IENETServiceV2 enetService { get; set; }
    
    [Inject] public IDeviceServiceV2 deviceService { get; set; }
    
    [Inject] private ILogger<TimeZoneChecker> logger { get; set; }
    
    /// <summary>
    /// With the empty default, the loop does nothing and an empty list is returned.
    /// </summary>
    [Parameter] public string[] EnetUUIDs { get; set; } = [];
    
    public record TZCheckerModel
    {
        public ENETDTOV2 problemEnet;
        /// <summary>
        /// Each pair holds a time zone id and the number of the ENET's known devices using it.
        /// </summary>
        public List<(string timezoneId, int count)> timezoneCountPairs;
    }

    [Parameter] public RenderFragment<TZCheckerModel> ChildContent { get; set; }

    protected override async Task<ValueList<TZCheckerModel>?> GetDataBackgroundAsync(CancellationToken cancellationToken)
    {
        var violations = new List<TZCheckerModel>();
        // Get all the ENETs
        var allEnets = (await enetService.GetENETsAsync(cancellationToken)).ToDictionary(e => e.ENETUUID);
        var allDevices = (await deviceService.GetDevicesAsync(cancellationToken)).ToDictionary(d => d.DeviceUUID);

        // A UUID listed twice is checked twice and can yield two identical violations.
        foreach (var enetUUID in EnetUUIDs)
        {
            var timezones = new List<string>();
            if (allEnets.TryGetValue(enetUUID, out var enet))
            {
                foreach (var deviceMini in enet.DeviceMiniDTOs)
                {
                    if (allDevices.TryGetValue(deviceMini.DeviceUUID, out var device))
                    {
                        timezones.Add(device.TimeZone.Id);
                    }
                    else
                    {
                        logger.LogError($"ENET {enetUUID} references unknown device {deviceMini.DeviceUUID}. Cannot validate time zone");
                    }
                }

                // For example, zones A, A and B give 2 distinct ids, so pairs (A,2) and (B,1) are
                // stored. ENETs with zero or one known device never qualify.
                if (timezones.Distinct().Count() > 1)
                {
                    violations.Add(new TZCheckerModel
                    {
                        problemEnet = enet,
                        timezoneCountPairs = timezones.GroupBy(i => i).Select(g => (g.Key, g.Count())).ToList()
                    });
                }
            }
            else
            {
                logger.LogError($"Unknown ENET {enetUUID}. Cannot validate time zone");
            }
        }

        return violations;
    }
}
