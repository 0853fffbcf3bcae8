/*
 * Declares one async operation that works on a DeviceModelContext and can be cancelled.
 */
using ZenroRo.Elite.TotalClient.DAL.DeviceModel;
using System.Threading;
using System.Threading.Tasks;

namespace ZenroRo.Elite.TotalClient.CommonV2
{
    interface IPruner
    {
        Task PruneAsync(DeviceModelContext db, CancellationToken cancellationToken);
    }
}
