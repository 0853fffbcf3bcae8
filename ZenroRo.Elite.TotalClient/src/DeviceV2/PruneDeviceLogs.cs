/*
 * Loads every device log's key and timestamp into memory, groups them by device, and bulk-deletes
 * entries older than each device's newest allowed set; a semaphore serializes calls so only one
 * caller checks and advances the next-prune time.
 */
using ZenroRo.Elite.Concrete.PersistenceServicesV2;
using ZenroRo.Elite.TotalClient.CommonV2;
using ZenroRo.Elite.TotalClient.DAL.DeviceModel;

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace ZenroRo.Elite.TotalClient.DeviceV2;

// Keeps only the newest NextPrune_limit log entries per device, pruning at
// most once an hour.
class PruneDeviceLogs(
		ILogger logger,
		IOptions<PersistenceServiceOptions> options) : IPruner {

	readonly TimeSpan NextPrune_fequency = TimeSpan.FromHours(1);
	readonly int NextPrune_limit = options.Value.DeviceLogsToKeep;

	readonly SemaphoreSlim Prune_semaphore = new(1);
	/// <summary>
	/// MinValue makes the first call prune at once.
	/// </summary>
	DateTime NextPruneUTC = DateTime.MinValue;

	public async Task PruneAsync(DAL.DeviceModel.DeviceModelContext db, CancellationToken cancellationToken) {
		await Prune_semaphore.WaitAsync(cancellationToken);
		try {
			if (DateTime.UtcNow >= NextPruneUTC) {
				// Advanced before any querying, so a failed query or delete still waits a full
				// hour before retrying.
				NextPruneUTC = DateTime.UtcNow.Add(NextPrune_fequency);

				var rows = await db.DeviceLogs
					.Select(x => new { x.DeviceUUID, x.LogUUID, x.LogWhenUTC })
					.ToListAsync();

				// With a limit of 100, a device holding 130 entries keeps its newest 100 and
				// yields the 30 oldest LogUUIDs; devices at or under the limit yield none.
				var tragets = rows
					.GroupBy(x => x.DeviceUUID)
					.Where(x => x.Count() > NextPrune_limit)
					.Select(x => new { x.Key, data = x.OrderByDescending(a => a.LogWhenUTC).Skip(NextPrune_limit).ToList() })
					.SelectMany(x => x.data.Select(a => a.LogUUID))
					.ToArray();

				var deleted = await db.DeviceLogs
					.Where(x => tragets.Contains(x.LogUUID))
					.ExecuteDeleteAsync(cancellationToken);

				if (deleted > 0) {
					logger.LogDebug($"🧹 Cleaned {deleted} DeviceLogs");
				}
			}
		} finally {
			Prune_semaphore.Release();
		}
	}
}
