/*
 * Home page code-behind that gathers dashboard counts and decides whether to show the setup
 * wizard. GetDataBackgroundAsync queries six services and packs the results into an immutable
 * Model. SetDataFetcherOptionsAsync gives the base fetcher a zeroed default, a refresh throttle,
 * and the change events that trigger a reload. The redirect account links are loaded separately,
 * each time parameters are set.
 */
using ZALNOTOR.UI.Components;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using ZenroRo.Elite.TotalClient.Abstractions.ENETv2;
using ZenroRo.Elite.TotalClient.Abstractions.GroupsV2;
using ZenroRo.Elite.TotalClient.Abstractions.Identity;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using ZenroRo.Elite.TotalClient.Abstractions.ScannerV2;
using ZenroRo.Elite.TotalClient.Abstractions.SubscriptionsV2;
using ZenroRo.FluentUI.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Options;

using ZALNOTOR.UI.Components.Components.Misc;

namespace ZALNOTOR.UI.Pages.Pages;

public partial class Home : DataFetcherComponent<Home.Model>
{
	// Updates every 15 seconds or when the global state, a device, group, subscription, scan, or collection changes
	#region Injected Properties
	[Inject]
	private IIdentityInformationService IdentityInformationService { get; set; } = default!;

	[Inject]
	private IEliteNavigationService eliteNavigationService { get; set; } = default!;

	[Inject]
	private IDeviceServiceV2 DeviceServiceV2 { get; set; } = default!;

	[Inject]
	private IDeviceGroupServiceV2 GroupServiceV2 { get; set; } = default!;

	[Inject]
	private ISubscriptionServiceV2 SubscriptionServiceV2 { get; set; } = default!;

	[Inject]
	private IScanningServiceV2 ScanningServiceV2 { get; set; } = default!;
	
	[Inject]
	private IDesignCollectionServiceV2 DesignCollectionServiceV2 { get; set; } = default!;

	[Inject]
	private IENETServiceV2 eNETServiceV2 { get; set; } = default!;

	[Inject]
	private CEGlobalState CEGlobalState { get; set; } = default!;

	[Inject]
	private IOptions<ECMUISettings> ECMUISettings { get; set; } = default!;
	#endregion

	#region Data Properties/Fetcher
	RedirAccountDTO? links;
	ENETDTOV2[] enets = [];
	bool? m_showWizard = false;
	/// <summary>
	/// The six service calls are awaited one after another, not in parallel. The ENET array is also
	/// kept in a field, not only counted.
	/// </summary>
	protected override async Task<Model> GetDataBackgroundAsync(CancellationToken cancellationToken)
	{
		DeviceDTOV2[] DevicesArray = await this.DeviceServiceV2.GetDevicesAsync(cancellationToken);
		Int32 tempDeviceCount = DevicesArray.Length;

		DeviceGroupDTOV2[] DeviceGroupsArray = await this.GroupServiceV2.GetDeviceGroupsAsync(cancellationToken);
		Int32 tempGroupCount = DeviceGroupsArray.Length;

		SubscriptionDTOV2[] SubscriptionsArray = await this.SubscriptionServiceV2.GetSubscriptionsAsync(cancellationToken);
		Int32 tempSubscriptionCount = SubscriptionsArray.Length;

		// Scan history is counted with Count rather than Length, so it is a collection type, not
		// an array.
		var ScanReportsArray = await this.ScanningServiceV2.GetScanJobHistoryAsync(cancellationToken);
		Int32 tempScanReportCount = ScanReportsArray.Count;

		DesignCollectionDTOV2[] DesignCollectionsArray = await this.DesignCollectionServiceV2.GetDesignCollectionsAsync(cancellationToken);
		Int32 tempCollectionCount = DesignCollectionsArray.Length;

		enets = await this.eNETServiceV2.GetENETsAsync(cancellationToken);
		Int32 enetCount = enets.Length;
		
		// The wizard shows when there are no devices, or when the newest device was added within
		// the last 15 days. For example, if the newest device was added 3 days ago, Compare
		// returns a positive value and the result is true. The zero check short-circuits, so
		// First() never runs on an empty array.
		m_showWizard = tempDeviceCount == 0 || (DateTime.Compare(DevicesArray.OrderByDescending(x => x.AddedUTC).First().AddedUTC, DateTime.Now.AddDays(-15)) > 0);
		return new Model { DeviceCount = tempDeviceCount, GroupCount = tempGroupCount, SubscriptionCount = tempSubscriptionCount, ScanReportCount = tempScanReportCount, CollectionCount = tempCollectionCount, ENETCount = enetCount, ShowWizard = m_showWizard.Value };
	}

	protected override Task<DataFetcherOptions> SetDataFetcherOptionsAsync(DataFetcherOptions options)
	{
		// Until the first fetch finishes, every count reads 0 and ShowWizard reads false.
		options.DefaultValue = new Model();
		options.AutomaticRefreshThrottleTimeSpan = TimeSpan.FromSeconds(15);
		// ENET service changes are not in this list.
		options.AutomaticRefreshEvents = [
			CreateRefreshEvent(CEGlobalState),
			CreateRefreshEvent(DeviceServiceV2),
			CreateRefreshEvent(GroupServiceV2),
			CreateRefreshEvent(SubscriptionServiceV2),
			CreateRefreshEvent(ScanningServiceV2),
			CreateRefreshEvent(DesignCollectionServiceV2)
			];
		return base.SetDataFetcherOptionsAsync(options);
	}

	/// <summary>
	/// The members are init-only, so each fetch returns a new Model instead of changing an old one.
	/// </summary>
	public record Model
	{
		public int DeviceCount { get; init; }
		public int GroupCount { get; init; }
		public int SubscriptionCount { get; init; }
		public int ScanReportCount { get; init; }
		public int CollectionCount { get; init; }
		public int ENETCount { get; init; }
		public bool ShowWizard { get; init; }
	}
	#endregion

	protected override async Task OnParametersSetAsync()
	{
		// The links are fetched before the base call runs.
		links = await this.IdentityInformationService.GetRedirAccountAsync();
		
		await base.OnParametersSetAsync();
	}
}
