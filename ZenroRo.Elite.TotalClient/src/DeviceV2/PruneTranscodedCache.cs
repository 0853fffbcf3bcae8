/*
 * Deletes all but the most recently accessed subdirectories of the transcoded-items staging
 * folder, at most once per hour. PruneAsync lets only one caller in at a time through a one-slot
 * semaphore. Inside it, PruneAsync checks and advances the next-run time, then runs DoWork. The
 * number of directories kept comes from the TranscodedItemsToKeep option. DoWork logs each
 * directory it cannot delete and moves on, so one locked item does not stop the rest.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using ZenroRo.Elite.TotalClient.Abstractions.PersistenceServicesV2;
using ZenroRo.Elite.Concrete.PersistenceServicesV2;
using ZenroRo.Elite.TotalClient.DAL.DeviceModel;
using ZenroRo.Elite.TotalClient.CommonV2;

namespace ZenroRo.Elite.TotalClient.DeviceV2
{
    internal class PruneTranscodedCache : IPruner
    {
        public ILogger logger { get; }
        private readonly IPersistenceService persistenceService;

        /// <summary>
        /// The default of 1 is always overwritten by the constructor with the configured
        /// TranscodedItemsToKeep value.
        /// </summary>
        private readonly int NextPrune_limit = 1;
        private readonly TimeSpan NextPrune_fequency = TimeSpan.FromHours(1);
        readonly SemaphoreSlim Prune_semaphore = new (1);
        /// <summary>
        /// Starting at MinValue makes the very first PruneAsync call run the work immediately.
        /// </summary>
        private DateTime NextPruneUTC = DateTime.MinValue;


        public PruneTranscodedCache(ILogger logger, IPersistenceService persistenceService, IOptions<PersistenceServiceOptions> persistenceServiceOptions)
        {
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.persistenceService = persistenceService ?? throw new ArgumentNullException(nameof(persistenceService));

            NextPrune_limit = persistenceServiceOptions.Value.TranscodedItemsToKeep;
        }


        public async Task PruneAsync(DeviceModelContext db, CancellationToken cancellationToken)
        {
            // Reading and advancing NextPruneUTC happen under the semaphore, so concurrent callers
            // cannot both pass the time check.
            await Prune_semaphore.WaitAsync(cancellationToken);
            try
            {
                var now = DateTime.UtcNow;

                // Returning here still releases the semaphore through the finally block.
                if (now < NextPruneUTC)
                    return;

                // The schedule is advanced before DoWork runs, so if DoWork throws, the next
                // attempt still waits a full hour.
                NextPruneUTC = now.Add(NextPrune_fequency);

                await DoWork();
            }
            finally
            {
                _ = Prune_semaphore.Release();
            }
        }


        Task DoWork()
        {
            var transcodedItemPath = persistenceService.GetTranscodedItemsStagingPath();

            if (!Directory.Exists(transcodedItemPath))
                return Task.CompletedTask;

            var itemPaths = Directory.GetDirectories(transcodedItemPath).Select(x => new DirectoryInfo(x));
            // Example: with 5 directories and a limit of 2, the two with the newest last-access
            // time are kept and the other three are deleted; a limit of 0 or less deletes every
            // directory.
            var items = itemPaths.OrderByDescending(x => x.LastAccessTimeUtc).Skip(NextPrune_limit).ToList();

            foreach (var item in items)
            {
                try
                {
                    // The recursive delete removes the directory and everything inside it.
                    Directory.Delete(item.FullName, true);
                }
                catch (Exception ex)
                {
                    logger.LogWarning(ex, "Unable to delete transcoded item {item.FullName} safely", item.FullName);
                }
            }

            return Task.CompletedTask;
        }
    }
}
