using ZenroRo.Core.Tools;
using ZenroRo.Core.Tools.AsyncEvent;
using ZenroRo.Core.Tools.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ZenroRo.NetworkDiscovery.Abstractions
{
	/// <summary>
	/// Combines a query of the current discoveries with an async event that delivers new ones in
	/// batches.
	/// </summary>
	public interface INetworkDiscoveryService : ISimpleRefreshEvent
	{
		/// <summary>
		/// Event to notify listeners of discoveries
		/// </summary>
		public event AsyncEventHandler<DiscoveryPublishedEventArgDTO[]> DiscoveryPublished;

		/// <summary>
		/// Get current queue of discovered nodes
		/// </summary>
		/// <returns>List of discovered nodes</returns>
		public Task<ValueList<DiscoveryDTO>> GetDiscoveredAsync(CancellationToken cancellationToken = default);
	}
}
