/*
 * Prunes stored device screenshots at most once per interval. For each device it keeps the newest
 * ScreenShotsToKeep rows and deletes the older rows along with their image files in the screenshot
 * staging folder. It then deletes any staging file, other than .txt files, whose name matches no
 * remaining row. Both helpers scan the staging folder and match files by their name without
 * extension. Instance state made of a semaphore and a next-run timestamp keeps runs serial and
 * throttled.
 */
using ZenroRo.Elite.TotalClient.CommonV2;
using ZenroRo.Elite.TotalClient.Abstractions.PersistenceServicesV2;
using Microsoft.EntityFrameworkCore;
using ZenroRo.Elite.TotalClient.DAL.DeviceModel;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using ZenroRo.Elite.Concrete.PersistenceServicesV2;
using System.Linq;
using System.Threading.Tasks;
using System;
using System.Linq.Expressions;
using System.Threading;
using System.IO;
using System.Collections.Generic;

namespace ZenroRo.Elite.TotalClient.DeviceV2
{
    internal class PruneDeviceScreenShot : IPruner
    {
        public PruneDeviceScreenShot(
            ILogger logger,
            IPersistenceService persistenceService,
            IOptions<PersistenceServiceOptions> persistenceServiceOptions
            )
        {
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.persistenceService = persistenceService ?? throw new ArgumentNullException(nameof(persistenceService));
            
            // The configured value replaces the field initializer of 100, so the per-device limit
            // comes from options.
            this.NextPruneDeviceScreenShot_limit = persistenceServiceOptions.Value.ScreenShotsToKeep;

        }
        public ILogger logger { get; }

        private readonly IPersistenceService persistenceService;

        private readonly int NextPruneDeviceScreenShot_limit = 100;

        private readonly TimeSpan NextPruneDeviceScreenShot_fequency = TimeSpan.FromHours(1);
        private readonly SemaphoreSlim PruneDeviceScreenShot_semaphore = new(1);
        /// <summary>
        /// MinValue makes the first call run immediately.
        /// </summary>
        private DateTime NextPruneDeviceScreenShotUTC = DateTime.MinValue;
        public async Task PruneAsync(DeviceModelContext db, CancellationToken cancellationToken)
        {
            // Only one prune runs at a time per instance; callers that were waiting usually return
            // at the time check once they get in.
            await PruneDeviceScreenShot_semaphore.WaitAsync(cancellationToken);
            try
            {
                if (DateTime.UtcNow < NextPruneDeviceScreenShotUTC)
                    return;
                // The next run time is set before any work, so a run that throws still waits a
                // full interval before it runs again.
                NextPruneDeviceScreenShotUTC = DateTime.UtcNow.Add(NextPruneDeviceScreenShot_fequency);

                string[] targets;

                // Loads just four columns for every screenshot, so the grouping below happens in
                // memory.
                var list = await db.DeviceScreenShots.Select(x => new
                {
                    x.DesignCollectionUUID,
                    x.DeviceUUID,
                    x.DeviceScreenShotUUID,
                    x.UpdatedUTC
                }).ToListAsync();

                // Each device's rows are ordered newest first and the first limit rows are
                // skipped. With limit 100 and 103 rows, the 3 oldest ids become targets. Devices
                // at or under the limit add nothing.
                targets = list.GroupBy(x => x.DeviceUUID)
                    .Where(x => x.Count() > NextPruneDeviceScreenShot_limit)
                    .Select(x => new
                    {
                        data = x.OrderByDescending(a => a.UpdatedUTC).Skip(NextPruneDeviceScreenShot_limit)
                    })
                    .SelectMany(x => x.data.Select(a => a.DeviceScreenShotUUID)).ToArray();

                // Takes the oldest and newest screenshot id of each design collection; Distinct
                // collapses them to one when a collection has a single row.
                var cleanUpList = list.GroupBy(x => x.DesignCollectionUUID)
                   .Select(x => new
                   {
                       data = x.OrderBy(a => a.UpdatedUTC)
                           .Take(1)
                           .Concat(
                              x.OrderByDescending(b => b.UpdatedUTC)
                              .Take(1))
                           .Distinct()
                           .ToList()
                   })
                   .SelectMany(x => x.data.Select(a => a.DeviceScreenShotUUID)).ToArray();

                // Targets that are neither the oldest nor the newest of their design collection.
                string[] cleanUpTargets = targets.Except(cleanUpList).ToArray();

                DeleteList(cleanUpTargets);
                DeleteList(targets);

                // Bulk delete in one statement, with targets translated into an IN list; an empty
                // array deletes nothing.
                var removed = await db.DeviceScreenShots.Where(x => targets.Contains(x.DeviceScreenShotUUID)).ExecuteDeleteAsync(cancellationToken);
                if (removed > 0)
                {
                    logger.LogDebug($"Pruned {removed} DeviceScreenShots");
                }

                // Ids still in the table after the delete; staging files not named after one of
                // these count as orphaned.
                string[] screenshotNames = await db.DeviceScreenShots.Select(x => x.DeviceScreenShotUUID).ToArrayAsync();
                string[] dir = DeleteItemNotInList(screenshotNames);
                foreach (var item in dir)
                {
                    logger.LogDebug("Removed " + item + " DeviceScreenShots");
                }
            }
            finally
            {
                PruneDeviceScreenShot_semaphore.Release();
            }
        }
        /// <summary>
        /// Deletes staging files whose name without extension is one of the given ids; a file that
        /// fails to delete is logged and skipped, so the rest are still attempted.
        /// </summary>
        private void DeleteList(string[] uuids)
        {
            var map = uuids.ToHashSet();
            var dirs = Directory.GetFiles(persistenceService.GetScreenShotStagingPath());
            var targetDirs = dirs.Where(x => map.Contains(Path.GetFileNameWithoutExtension(x))).ToArray();

            foreach (var dir in targetDirs)
            {
                try
                {
                    File.Delete(dir);
                }
                catch (Exception exe)
                {
                    logger.LogWarning(exe, $"Unable to delete screenshot {dir} safely");
                }
            }
        }
        /// <summary>
        /// The inverse of DeleteList: it deletes staging files whose name matches none of the given
        /// ids, spares .txt files, and returns only the paths actually deleted so PruneAsync can
        /// log them.
        /// </summary>
        private string[] DeleteItemNotInList(string[] uuids)
        {
            List<string> res = new List<string>();
            var map = uuids.ToHashSet();
            var dirs = Directory.GetFiles(persistenceService.GetScreenShotStagingPath());
            var targetDirs = dirs.Where(x => !map.Contains(Path.GetFileNameWithoutExtension(x)) &&
                                                    Path.GetExtension(x) != ".txt")
                .ToArray();

            foreach (var dir in targetDirs)
            {
                try
                {
                    File.Delete(dir);
                    res.Add(dir);
                }
                catch (Exception exe)
                {
                    logger.LogWarning(exe, $"Unable to delete screenshot {dir} safely");
                }
            }
            return res.ToArray();
        }
    }
}
