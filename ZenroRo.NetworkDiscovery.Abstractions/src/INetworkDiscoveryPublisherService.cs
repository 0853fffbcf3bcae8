/*
 * Contract for publishing one discovered device record per call, asynchronously, with cancellation
 * support.
 */
using ZenroRo.Core.Tools;
using System.Threading;
using System.Threading.Tasks;

namespace ZenroRo.NetworkDiscovery.Abstractions
{
	public interface INetworkDiscoveryPublisherService
	{
		public Task PublishDiscoveredAsync(DiscoveryDTO tlvWrapper, CancellationToken cancellationToken);
	}
}
