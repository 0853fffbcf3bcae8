/*
 * Manages device groups held in a DeviceModelContext: it creates, reads, updates and removes
 * groups, works out each group's effective subscription, and lists the devices in each group. Each
 * public operation opens its own short-lived context from the factory, saves, and then re-reads
 * the group through GetOneOrDefault to build the returned DTO. Saves that wrote rows raise
 * throttled change events. Each throttler merges the arrays raised within one second into one flat
 * batch, and both events also raise the parameterless SomethingChanged event. FlushAsync sends
 * pending batches at once, and Dispose releases both throttlers.
 */
using ZenroRo.Core.Tools.AsyncEvent;
using ZenroRo.Core.Tools.AsyncEventWithThrottle;
using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;
using ZenroRo.Elite.TotalClient.Abstractions.GroupsV2;
using ZenroRo.Elite.TotalClient.Abstractions.SubscriptionsV2;
using ZenroRo.Elite.TotalClient.CommonV2;
using ZenroRo.Elite.TotalClient.DAL.DeviceModel;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace ZenroRo.Elite.TotalClient.GroupsV2;

/// <summary>
/// Device Groups Service
/// </summary>
internal class DeviceGroupServiceV2 : IDeviceGroupServiceV2, ISimpleRefreshEvent, IDeviceGroupEventPublisherServiceV2, IDisposable
{
	/// <summary>
	/// Collects group change arrays and delivers them in batches; the merge function and the
	/// one-second window are set in the constructor.
	/// </summary>
	private readonly AsyncEventHandlerWithThrottle<DeviceGroupChangedEventArgDTO[], DeviceGroupChangedEventArgDTO[]> asyncEventHandlerDeviceGroupChanged;
	private readonly AsyncEventHandlerWithThrottle<DeviceGroupMembershipChangedEventArgDTO[], DeviceGroupMembershipChangedEventArgDTO[]> asyncEventHandlerDeviceGroupMembershipChanged;
	private readonly IServiceProvider serviceProvider;
	private readonly ILogger logger;
	private readonly IDbContextFactory<DeviceModelContext> dbFactory;
	private readonly ISubscriptionServiceV2 subscriptionServiceV2;

	/// <inheritdoc/>
	public event AsyncEventHandler<DeviceGroupChangedEventArgDTO[]> DeviceGroupChanged
	{
		// Handlers attach to the throttler rather than to a plain delegate, so they receive merged
		// batches instead of one call per raise.
		add => this.asyncEventHandlerDeviceGroupChanged.Event += value;
		remove => this.asyncEventHandlerDeviceGroupChanged.Event -= value;
	}

	/// <inheritdoc/>
	public event AsyncEventHandler<DeviceGroupMembershipChangedEventArgDTO[]> DeviceGroupMembershipChanged
	{
		add => this.asyncEventHandlerDeviceGroupMembershipChanged.Event += value;
		remove => this.asyncEventHandlerDeviceGroupMembershipChanged.Event -= value;
	}

	/// <summary>
	/// Both dependencies are resolved here with GetRequiredService, so a missing registration makes
	/// construction throw instead of the first database call.
	/// </summary>
	public DeviceGroupServiceV2(ILogger<DeviceGroupServiceV2> logger, IServiceProvider serviceProvider)
	{
		this.serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
		this.logger = logger;
		this.dbFactory = serviceProvider.GetRequiredService<IDbContextFactory<DeviceModelContext>>();
		this.subscriptionServiceV2 = serviceProvider.GetRequiredService<ISubscriptionServiceV2>();

		// The merge function concatenates every array collected in the window, keeping order and
		// duplicates: raises of [A] and then [B, C] within one second reach handlers as a single
		// [A, B, C].
		this.asyncEventHandlerDeviceGroupChanged = new AsyncEventHandlerWithThrottle<DeviceGroupChangedEventArgDTO[], DeviceGroupChangedEventArgDTO[]>(
			(DeviceGroupChangedEventArgDTO[][] args) => args.SelectMany(y => y.Select(x => x)).ToArray(),
			TimeSpan.FromSeconds(1));

		this.asyncEventHandlerDeviceGroupMembershipChanged = new AsyncEventHandlerWithThrottle<DeviceGroupMembershipChangedEventArgDTO[], DeviceGroupMembershipChangedEventArgDTO[]>(
			(DeviceGroupMembershipChangedEventArgDTO[][] args) => args.SelectMany(y => y.Select(x => x)).ToArray(),
			TimeSpan.FromSeconds(1));

		// Each delivered batch raises SomethingChanged once; the sender is passed on and the batch
		// contents are dropped in favour of EventArgs.Empty.
		DeviceGroupChanged += (a, b) => this.SomethingChanged.InvokeAsync(a, EventArgs.Empty);
		DeviceGroupMembershipChanged += (a, b) => this.SomethingChanged.InvokeAsync(a, EventArgs.Empty);
	}

	public event AsyncEventHandler? SomethingChanged;

	private bool disposedValue;

	/// <summary>
	/// disposedValue makes later calls do nothing, so the throttlers are disposed at most once.
	/// </summary>
	protected virtual void Dispose(bool disposing)
	{
		if (!this.disposedValue)
		{
			if (disposing)
			{
				this.asyncEventHandlerDeviceGroupChanged?.Dispose();
				this.asyncEventHandlerDeviceGroupMembershipChanged?.Dispose();
			}

			this.disposedValue = true;
		}
	}

	public void Dispose()
	{
		this.Dispose(disposing: true);
		GC.SuppressFinalize(this);
	}

	/// <summary>
	/// Both throttlers are flushed together, so pending batches for both events are delivered
	/// before the returned task completes.
	/// </summary>
	public async Task FlushAsync(CancellationToken none)
	{
		await Task.WhenAll(
			this.asyncEventHandlerDeviceGroupChanged.FlushAsync(),
			this.asyncEventHandlerDeviceGroupMembershipChanged.FlushAsync());
	}

	/// <summary>
	/// Wraps one UUID in a one-element array so that it joins the same batch as array raises.
	/// </summary>
	public void OnDeviceGroupChanged(string DeviceGroupUUID, CrudOperations crud)
	{
		this.asyncEventHandlerDeviceGroupChanged.Raise(new[] { new DeviceGroupChangedEventArgDTO(DeviceGroupUUID, crud) });
	}

	public void OnDeviceGroupMembershipChanged(DeviceGroupMembershipChangedEventArgDTO[] items)
	{
		this.asyncEventHandlerDeviceGroupMembershipChanged.Raise(items);
	}

	public void OnDeviceGroupChanged(DeviceGroupChangedEventArgDTO[] items, bool WithParentUpdate)
	{
		this.asyncEventHandlerDeviceGroupChanged.Raise(items);
	}

	/// <summary>
	/// The new key is a fresh GUID string, and the caller's action fills the fields before the
	/// first save, so the group is written in one insert. The result is read back in the same
	/// context, so it carries the resolved subscription source and an empty device list. The event
	/// is raised with CrudOperations.Update, and only when the save wrote rows.
	/// </summary>
	public async Task<DeviceGroupDTOV2> CreateDeviceGroupAsync(Action<IDeviceGroupUpdateV2> updateaction, CancellationToken cancellationToken)
	{
		int savechangescount = 0;
		DeviceGroupDTOV2 result;

		using (DeviceModelContext db = this.dbFactory.CreateDbContext())
		{
			var dbentity = db.DeviceGroups.Add(new DeviceGroupDALV2()
			{
				DeviceGroupUUID = Guid.NewGuid().ToString(),
			});

			// If the action throws, nothing has been saved yet, and the entity is dropped when the
			// context is disposed.
			ApplyUpdateFunction.UpdateWith(dbentity.Entity, updateaction);
			savechangescount = await db.SaveChangesAsync(cancellationToken);
			result = await GetOneOrDefault(db, dbentity.Entity.DeviceGroupUUID, cancellationToken);
		}

		if (savechangescount > 0)
		{
			this.OnDeviceGroupChanged(result.DeviceGroupUUID, CrudOperations.Update);
		}

		return result;
	}


	/// <summary>
	/// Returns null when no group has the key. Otherwise it runs two more queries: the UUIDs of the
	/// member devices and the subscription map filtered to this single group. That map holds at
	/// most this one key, so FirstOrDefault().Value is its entry, or null when the map is empty.
	/// </summary>
	private async Task<DeviceGroupDTOV2?> GetOneOrDefault(DeviceModelContext db, string devicegroupUUID, CancellationToken cancellationToken)
	{
		var item = await db.DeviceGroups.FindAsync([devicegroupUUID], cancellationToken: cancellationToken);
		if (item is null)
		{
			return null;
		}

		var devices = await db.DisplayDevices
			.Where(x => x.DeviceGroupUUID == devicegroupUUID)
			.Select(x => x.DeviceUUID)
			.ToArrayAsync(cancellationToken);

		var subscriptionsourceobject = (await GetDeviceGroupSubscriptionSourceObjectDTOV2MapAsync(db, x => x.DeviceGroupUUID == devicegroupUUID, cancellationToken)).FirstOrDefault().Value;

		return new DeviceGroupDTOV2()
		{
			SubscriptionSource = subscriptionsourceobject,
			SubscriptionUUID = item.SubscriptionUUID,
			DeviceGroupUUID = item.DeviceGroupUUID,
			DeviceGroupName = item.DeviceGroupName,
			DeviceGroupCode = item.DeviceGroupCode,
			DeviceGroupNotes = item.DeviceGroupNotes,
			DeviceGroupColor = item.DeviceGroupColor,
			AddedUTC = item.AddedUTC,
			UpdatedUTC = item.UpdatedUTC,
			DeviceGroupIsDefault = item.DeviceGroupIsDefault,
			Devices = devices,
		};
	}

	/// <summary>
	/// Moves members to the default group. GetDefaultDeviceGroupAsync may first create that group,
	/// and it does so in a separate context before the removal runs.
	/// </summary>
	public async Task RemoveDeviceGroupsAsync(string[] devicegroupUUID, CancellationToken cancellationToken)
	{
		var defaultgroup = await GetDefaultDeviceGroupAsync(cancellationToken);
		await RemoveDeviceGroupsAsync(devicegroupUUID, defaultgroup.DeviceGroupUUID, cancellationToken);
	}

	/// <summary>
	/// Member devices are re-pointed and groups deleted in one SaveChanges, so both changes go
	/// through the same save. Example: input [G1, G1, D] with retarget D gives [G1]; the devices of
	/// G1 move to D, G1 is deleted, and D remains.
	/// </summary>
	public async Task RemoveDeviceGroupsAsync(string[] devicegroupUUID, string membersretarget_devicegroupUUID, CancellationToken cancellationToken)
	{
		string[] removedUUIDs = [];
		int savechangescount = 0;

		using (DeviceModelContext db = this.dbFactory.CreateDbContext())
		{
			string[] temp = devicegroupUUID.Distinct().Where(x => x != membersretarget_devicegroupUUID).ToArray();
			// Only devices whose group is in the requested set move to the retarget group;
			// duplicates in the input were collapsed above so each UUID is matched once, and the
			// retarget group itself is kept so its members and the moved devices stay valid.
			var members = await db.DisplayDevices.Where(x => temp.Any(y => y == x.DeviceGroupUUID)).ToArrayAsync(cancellationToken);
			foreach (var item in members)
			{
				item.DeviceGroupUUID = membersretarget_devicegroupUUID;
			}

			// Only groups that exist are loaded, so a requested UUID with no row is skipped
			// without error and gets no delete event.
			var items = await db.DeviceGroups.Where(x => temp.Any(y => y == x.DeviceGroupUUID)).ToArrayAsync(cancellationToken);
			removedUUIDs = items.Select(x => x.DeviceGroupUUID).ToArray();
			db.DeviceGroups.RemoveRange(items);
			savechangescount = await db.SaveChangesAsync(cancellationToken);
		}

		// The count includes moved devices as well as deleted groups. If only devices moved,
		// because their group UUIDs had no group row, the delete batch raised here is empty.
		if (savechangescount > 0)
		{
			this.OnDeviceGroupChanged(removedUUIDs.Select(x => new DeviceGroupChangedEventArgDTO(x, CrudOperations.Delete)).ToArray(), WithParentUpdate: false);
		}
	}

	/// <summary>
	/// Unlike GetOneOrDefault, a missing group throws EntityNotFoundException here instead of
	/// returning null.
	/// </summary>
	public async Task<DeviceGroupDTOV2> GetDeviceGroupAsync(string devicegroupUUID, CancellationToken cancellationToken)
	{
		using (DeviceModelContext db = this.dbFactory.CreateDbContext())
		{
			return await GetOneOrDefault(db, devicegroupUUID, cancellationToken) ?? throw new EntityNotFoundException<DeviceGroupDALV2>(devicegroupUUID);
		}
	}

	public async Task<DeviceGroupDTOV2> GetDefaultDeviceGroupAsync(CancellationToken cancellationToken)
	{
		using (DeviceModelContext db = this.dbFactory.CreateDbContext())
		{
			// This service itself is passed to the helper along with the context and logger; the
			// DTO is then read through the same context.
			DeviceGroupDALV2 temp = await EntityModelHelpers.GetOrCreateDefaultGroup(db, logger, this, cancellationToken);
			return await GetOneOrDefault(db, temp.DeviceGroupUUID, cancellationToken);
		}
	}

	/// <summary>
	/// Builds a map from group UUID to effective subscription. It throws ArgumentNullException
	/// whenever no system default subscription exists, even if every group matched has its own
	/// subscription. Name and code are projected through the Subscription navigation in the
	/// database query.
	/// </summary>
	private async Task<IDictionary<string, SubscriptionSourceObjectDTOV2>> GetDeviceGroupSubscriptionSourceObjectDTOV2MapAsync(DeviceModelContext db, Expression<Func<DeviceGroupDALV2, bool>> predicate, CancellationToken cancellationToken)
	{
		var systemdefaultsubscription = await this.subscriptionServiceV2.GetDefaultSubscriptionOrDefaultAsync(cancellationToken);
		ArgumentNullException.ThrowIfNull(systemdefaultsubscription, nameof(systemdefaultsubscription));

		var temp = await db.DeviceGroups
				.Where(predicate)
				.Select(x => new
				{
					x.SubscriptionUUID,
					x.DeviceGroupUUID,
					x.Subscription.SubscriptionName,
					x.Subscription.SubscriptionCode
				})
				.ToArrayAsync(cancellationToken);

		// Example: a group with SubscriptionUUID "S1" gets S1's name and code, its own
		// DeviceGroupUUID, IsInheritedFromDeviceGroup true and IsDefault false. A group with a
		// null SubscriptionUUID falls back to the system default's name, code and UUID, with a
		// null DeviceGroupUUID and IsDefault true. The device fields are always false or null
		// here.
		var devicegroupsources = temp.Select(x => new
		{
			x.DeviceGroupUUID,
			result = new SubscriptionSourceObjectDTOV2()
			{
				SubscriptionName = x.SubscriptionName ?? systemdefaultsubscription.SubscriptionName,
				SubscriptionCode = x.SubscriptionCode ?? systemdefaultsubscription.SubscriptionCode,
				SubscriptionUUID = (x.SubscriptionUUID ?? systemdefaultsubscription.SubscriptionUUID),
				DeviceGroupUUID = !string.IsNullOrWhiteSpace(x.SubscriptionUUID) ? x.DeviceGroupUUID : null,
				SubscriptionIsInheritedFromDeviceGroup = !string.IsNullOrWhiteSpace(x.SubscriptionUUID),
				SubscriptionIsDefault = string.IsNullOrWhiteSpace(x.SubscriptionUUID),
				SubscriptionIsInheritedFromDevice = false,
				DeviceUUID = null
			}
		}).ToArray();

		// Keys are the group UUIDs used as the FindAsync key elsewhere, so each group has one
		// entry.
		var map = devicegroupsources.ToDictionary(x => x.DeviceGroupUUID, x => x.result);
		return map;
	}

	/// <summary>
	/// Throws EntityNotFoundException before running the action if the group is missing. The action
	/// edits the tracked entity, the save writes it, and the event is raised only when rows were
	/// written; the returned DTO is re-read in the same context.
	/// </summary>
	public async Task<DeviceGroupDTOV2> UpdateDeviceGroupAsync(string devicegroupUUID, Action<IDeviceGroupUpdateV2> updateaction, CancellationToken cancellationToken)
	{
		int savechangescount = 0;
		DeviceGroupDTOV2? result;

		using (DeviceModelContext db = this.dbFactory.CreateDbContext())
		{
			var dbentity = await db.DeviceGroups.FindAsync([devicegroupUUID], cancellationToken: cancellationToken);
			if (dbentity is null)
			{
				throw new EntityNotFoundException<DeviceGroupDALV2>(devicegroupUUID);
			}

			ApplyUpdateFunction.UpdateWith(dbentity, updateaction);

			savechangescount = await db.SaveChangesAsync(cancellationToken);
			result = await GetOneOrDefault(db, dbentity.DeviceGroupUUID, cancellationToken);
		}

		if (savechangescount > 0)
		{
			this.OnDeviceGroupChanged(result.DeviceGroupUUID, CrudOperations.Update);
		}

		return result;
	}

	/// <summary>
	/// Loads every group and every device into memory and groups devices by group UUID. The lookup
	/// yields an empty sequence for a group with no devices, so Devices becomes an empty array.
	/// </summary>
	public async Task<DeviceGroupDTOV2[]> GetDeviceGroupsAsync(CancellationToken cancellationToken)
	{
		using (DeviceModelContext db = this.dbFactory.CreateDbContext())
		{
			var item = await db.DeviceGroups.ToArrayAsync(cancellationToken);
			var members = await db.DisplayDevices.ToArrayAsync(cancellationToken);
			var t = members.ToLookup(x => x.DeviceGroupUUID, x => x.DeviceUUID);

			var subscriptionsourceobjects = await GetDeviceGroupSubscriptionSourceObjectDTOV2MapAsync(db, x => true, cancellationToken);

			var dictionary = subscriptionsourceobjects;

			return item.Select(c => new DeviceGroupDTOV2()
			{
				SubscriptionSource = dictionary[c.DeviceGroupUUID],
				SubscriptionUUID = c.SubscriptionUUID,
				DeviceGroupUUID = c.DeviceGroupUUID,
				DeviceGroupName = c.DeviceGroupName,
				DeviceGroupCode = c.DeviceGroupCode,
				DeviceGroupNotes = c.DeviceGroupNotes,
				DeviceGroupColor = c.DeviceGroupColor,
				AddedUTC = c.AddedUTC,
				UpdatedUTC = c.UpdatedUTC,
				DeviceGroupIsDefault = c.DeviceGroupIsDefault,
				Devices = t[c.DeviceGroupUUID].ToArray(),
			}).ToArray();
		}
	}

	/// <summary>
	/// Write-only adapter: each setter of the update interface writes straight to the wrapped
	/// entity, and properties the action leaves unset keep their current values. The private
	/// constructor means instances come only from UpdateWith.
	/// </summary>
	public class ApplyUpdateFunction : IDeviceGroupUpdateV2
	{
		private readonly DeviceGroupDALV2 targetitem;

		private ApplyUpdateFunction(DeviceGroupDALV2 item)
		{
			this.targetitem = item;
		}

		/// <summary>
		/// Returns the same entity instance that was passed in, after the action has run on it.
		/// </summary>
		public static DeviceGroupDALV2 UpdateWith(DeviceGroupDALV2 item, Action<IDeviceGroupUpdateV2> action)
		{
			ApplyUpdateFunction functions = new ApplyUpdateFunction(item);
			action.Invoke(functions);
			return functions.targetitem;
		}

		public string DeviceGroupName { set => this.targetitem.DeviceGroupName = value; }
		public string DeviceGroupCode { set => this.targetitem.DeviceGroupCode = value; }
		public string DeviceGroupNotes { set => this.targetitem.DeviceGroupNotes = value; }
		public string DeviceGroupColor { set => this.targetitem.DeviceGroupColor = value; }
		public string SubscriptionUUID { set => this.targetitem.SubscriptionUUID = value; }
	}
}
