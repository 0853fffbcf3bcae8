/*
 * Immutable record for one ENET entry. It holds identity, IP and physical addresses, owner, name,
 * code, notes, colour, ports in use, UTC add and update times, and mini DTO lists of linked
 * devices, subscriptions, groups and design collections. Values are set at creation or copied with
 * `with`.
 */
using ZenroRo.Core.Tools.Collections;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2;
using ZenroRo.Elite.TotalClient.Abstractions.GroupsV2;
using ZenroRo.Elite.TotalClient.Abstractions.SubscriptionsV2;

namespace ZenroRo.Elite.TotalClient.Abstractions.ENETv2
{
	public record ENETDTOV2
	{
		public string? ENETUUID { get; init; }
		public string? ENETIPAddress { get; init; }
		public ValueList<string> ENETPhysicalAddresses { get; init; } = new ();
		/// <summary>
		/// Falls back to "MANUAL" when no owner is given at creation.
		/// </summary>
		public string ENETOwner { get; init; } = "MANUAL";
		public string? ENETName { get; init; }
		public string? ENETCode { get; init; }
		public string? ENETNotes { get; init; } = String.Empty;
		/// <summary>
		/// Defaults to black in hex form when no colour is given.
		/// </summary>
		public string? ENETColor { get; init; } = "#000000";
		/// <summary>
		/// Unlike the other list properties, this has no initializer, so it keeps its type's
		/// default unless set at creation.
		/// </summary>
		public ValueList<ushort> PortsInUse { get; init; }
		public DateTime AddedUTC { get; init; }
		public DateTime UpdatedUTC { get; init; }
		public ValueList<DisplayDeviceMiniDTOV2> DeviceMiniDTOs { get; init; } = new ();
		public ValueList<SubscriptionMiniDTOV2> SubscriptionMiniDTOs { get; init; } = new ();
		public ValueList<DeviceGroupMiniDTOV2> DeviceGroupMiniDTOs { get; init; } = new ();
		public ValueList<DesignCollectionMiniDTOV2> DesignCollectionMiniDTOs { get; init; } = new ();
	}
}
