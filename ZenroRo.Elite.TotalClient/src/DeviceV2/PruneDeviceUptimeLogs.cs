/*
 * Trims device uptime logs so each device keeps only its newest configured number of rows, running
 * at most once per hour and one call at a time. It reads every log's device, id and timestamp into
 * memory, picks the surplus per device and deletes those rows in a single bulk statement.
 */
using ZenroRo.Elite.Concrete.PersistenceServicesV2;
using ZenroRo.Elite.TotalClient.DAL.DeviceModel;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace ZenroRo.Elite.TotalClient.DeviceV2;

internal class PruneDeviceUptimeLogs : CommonV2.IPruner
{
    /// <summary>
    /// The initial 100 is always replaced in the constructor by DeviceUptimeLogsToKeep.
    /// </summary>
    readonly int NextPrune_limit = 100;
    readonly TimeSpan NextPrune_fequency = TimeSpan.FromHours( 1 );

    /// <summary>
    /// Holds one slot, so concurrent callers wait instead of running overlapping deletes.
    /// </summary>
    readonly SemaphoreSlim Prune_semaphore = new ( 1 );

    /// <summary>
    /// MinValue makes the first call prune at once.
    /// </summary>
    DateTime NextPruneUTC = DateTime.MinValue;

    public PruneDeviceUptimeLogs( ILogger logger, IOptions<PersistenceServiceOptions> options )
    {
        this.logger = logger;
        NextPrune_limit = options.Value.DeviceUptimeLogsToKeep;
    }

    ILogger logger { get; }

    public async Task PruneAsync( DeviceModelContext db, CancellationToken cancellationToken )
    {
        await Prune_semaphore.WaitAsync( cancellationToken );
        try
        {
            if( DateTime.UtcNow < NextPruneUTC )
                return;

            // Set before querying, so a call that throws still waits the full hour before
            // retrying.
            NextPruneUTC = DateTime.UtcNow.Add( NextPrune_fequency );

            // With a limit of 100, a device with 130 logs sorted newest first skips 100, leaving
            // its 30 oldest as targets; devices at or under the limit are dropped.
            var grouped_DeviceUptimeLog =
                ( await db.DeviceUptimeLogs.Select( x => new { x.DeviceUUID, x.DeviceUptimeLogUUID, x.UpdatedUTC } ).ToListAsync() )
                .GroupBy( x => x.DeviceUUID )
                .Where(x => x.Count() > NextPrune_limit)
                .Select( x => new { key = x.Key, data = x.OrderByDescending( a => a.UpdatedUTC ).Skip( NextPrune_limit ).ToList() } );

            var tragets = grouped_DeviceUptimeLog.SelectMany( x => x.data.Select( a => a.DeviceUptimeLogUUID ) ).ToArray();
            var pruned = await db
                                .DeviceUptimeLogs
                                .Where( x => tragets.Contains( x.DeviceUptimeLogUUID ) )
                                .ExecuteDeleteAsync( cancellationToken );

            // With no targets the delete matches nothing, so pruned is 0 and nothing is logged.
            if( pruned > 0 )
                logger.LogDebug( $"Pruned {pruned} DeviceUptimeLogs" );
        }
        finally
        {
            _ = Prune_semaphore.Release();
        }
    }
}
