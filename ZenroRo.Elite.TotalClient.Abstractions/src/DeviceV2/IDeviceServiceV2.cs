/*
 * Declares the device service: creating, updating, listing, fetching and removing display devices,
 * reading their screenshots and logs, and pushing log entries. It raises DevicesChanged with an
 * array of change records and also carries the ISimpleRefreshEvent members. Further queries list
 * the devices needing news, weather or stock data, count devices by version feature, build a
 * device graph, and return the time zones either as an array or as a dictionary keyed by string.
 */
using ZenroRo.Core.Tools.AsyncEvent;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;

namespace ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;

public interface IDeviceServiceV2 : ISimpleRefreshEvent
{
    event AsyncEventHandler<DeviceChangedEventArgDTO[]> DevicesChanged;
    Task<DeviceDTOV2> CreateDeviceAsync(Action<IDeviceUpdateV2> updateaction, CancellationToken cancellationToken = default);
    Task<DeviceDTOV2> UpdateDeviceAsync(string DeviceUUID, Action<IDeviceUpdateV2> updateaction, CancellationToken cancellationToken = default);
    Task<DeviceDTOV2[]> GetDevicesAsync(CancellationToken cancellationToken = default);
    Task<DeviceVersionFeatureCountDTOV2> GetDeviceVersionFeatureCounts(CancellationToken cancellationToken = default);
    Task RemoveDevicesAsync(string[] DeviceUUID, CancellationToken cancellationToken = default);
    Task<DeviceDTOV2> GetDeviceAsync(string DisplayDeviceUUID, CancellationToken cancellationToken = default);
    Task<Data.DevicesNeedingNewsDTOV2[]> GetDevicesNeedingNewsAsync(CancellationToken cancellationToken = default);
    Task<Data.DevicesNeedingWeatherDTOV2[]> GetDevicesNeedingWeatherAsync(CancellationToken cancellationToken = default);
    Task<Data.DevicesNeedingStocksDTOV2[]> GetDevicesNeedingStocksAsync(CancellationToken shutdownToken = default);
    Task<GetScreenShotResponseWithStream> GetScreenShotAsync(string uuid, CancellationToken ct = default);
    Task<DeviceLogEntryDTOV2[]> GetDeviceLogsAsync(string DisplayDeviceUUID, CancellationToken cancellationToken = default);
    /// <summary>
    /// The exception and notes may be null and the ILogger is optional; the level is a
    /// Microsoft.Extensions.Logging LogLevel.
    /// </summary>
    Task PushDeviceLogAsync(Exception? exception, string LogMessage, LogLevel logLevel, string DeviceUUID, string? notes, ILogger? logger = null, CancellationToken cancellationToken = default);
    /// <summary>
    /// The filter here is a function over object, not over a device DTO as in IGraphService.
    /// </summary>
    Task<Graph.Graph> GetDefaultGraphAsync(Func<object, bool> value, Graph.GraphContainment graphContainment, CancellationToken token = default);
    Task<CommonV2.TimeZoneDTO[]> GetEliteTimeZonesAsync(CancellationToken cancellationToken = default);
    Task<IReadOnlyDictionary<string, CommonV2.TimeZoneDTO>> GetEliteTimeZonesDictionaryAsync(CancellationToken cancellationToken = default);
}
