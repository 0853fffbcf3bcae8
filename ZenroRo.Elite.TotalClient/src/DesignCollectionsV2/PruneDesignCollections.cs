/*
 * Removes staging directories that no longer match any design collection in the database.
 * PruneAsync reads every collection UUID while holding a single-entry lock, then
 * DeleteItemNotInList compares that set against the subdirectories of the persistence service's
 * staging path and recursively deletes the rest, logging each removal.
 */
using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;
using ZenroRo.Elite.TotalClient.Abstractions.PersistenceServicesV2;
using ZenroRo.Elite.TotalClient.CommonV2;
using ZenroRo.Elite.TotalClient.DAL.DeviceModel;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ZenroRo.Elite.TotalClient.DesignCollectionsV2
{
    internal class PruneDesignCollections: IPruner
    {
        readonly IPersistenceService persistenceService;
        readonly TimeSpan NextPrune_fequency = TimeSpan.FromHours(1);
        /// <summary>
        /// An initial count of 1 lets only one prune run at a time, so concurrent callers wait
        /// here.
        /// </summary>
        readonly SemaphoreSlim Prune_semaphore = new(1);
        readonly DateTime NextPruneUTC = DateTime.MinValue;
        public PruneDesignCollections(Microsoft.Extensions.Logging.ILogger logger, IPersistenceService persistenceService)
        {
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.persistenceService = persistenceService ?? throw new ArgumentNullException(nameof(persistenceService));
        }
        public Microsoft.Extensions.Logging.ILogger logger { get; }
        public async Task PruneAsync(DeviceModelContext db, CancellationToken cancellationToken)
        {
            // If cancellation throws here, the try block is never entered, so no release is owed.
            await Prune_semaphore.WaitAsync(cancellationToken);
            try
            {
                if (DateTime.UtcNow >= NextPruneUTC)
                {
                    var uuids = await db.DesignCollections.Select(x => x.DesignCollectionUUID).ToArrayAsync();


                    
                    var dellist = DeleteItemNotInList(uuids);
                    foreach (var item in dellist)
                    {
                        logger?.LogDebug($"Removed Orphaned {item} Design Library");
                    }
                }
            }
            finally
            {
                Prune_semaphore.Release();
            }

        }

        /// <summary>
        /// Returns the full paths of the directories actually deleted; a failed delete is logged
        /// and left out of the result.
        /// </summary>
        string[] DeleteItemNotInList(string[] uuids)
        {
            var deletedUuids = new List<string>();
            var map = uuids.ToHashSet();
            var path = persistenceService.GetCollectionStagingPath();
            var d1 = Directory.GetDirectories(path);
            // Matching uses the name without its extension, so with uuids {"abc"} the directories
            // "abc" and "abc.old" stay, "def" is deleted, and "notes.txt" is kept by the extension
            // check.
            var options = d1.Where(x => map.Contains(Path.GetFileNameWithoutExtension(x)) == false &&
            Path.GetExtension(x) != ".txt").ToArray();
            foreach (var item in options)
            {
                try
                {
                    // The recursive delete also removes everything inside the directory.
                    Directory.Delete(item, true);
                    deletedUuids.Add(item);
                }
                catch(Exception exc)
                {
                    logger?.LogWarning(exc,$"Unable to delete {item} saftly");
                }
            }
            return deletedUuids.ToArray();

        }
    }
}
