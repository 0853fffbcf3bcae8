/*
 * Registers the services this UI needs: scoped dialog factories, version reporting and version
 * checking, cache and global state, the static asset fetcher and navigation services. The
 * version-checking options bind from the "VersionCheckingService" configuration section. One
 * EliteNavigationServiceProviderFromPages singleton is exposed under five navigation interfaces,
 * and each of them forwards to that same instance. The method returns the collection so calls can
 * be chained.
 */
using System.Reflection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using ZALNOTOR.UI.Pages;
using ZALNOTOR.UI.Components;
using ZALNOTOR.UI.Components.Components.Networks.Dialogs;
using ZALNOTOR.UI.Components.Components.Devices.Dialogs;
using ZALNOTOR.UI.Components.Components.ElitePlus.Dialogs;
using ZALNOTOR.UI.Components.Components.Users.Dialogs;
using ZALNOTOR.UI.Components.Components.Scans;
using ZALNOTOR.UI.Components.Components.Misc.Dialogs;
using ZALNOTOR.UI.Components.Components.ENETs.Dialogs;
using ZALNOTOR.UI.Components.Components.Collections.Dialogs;
using ZALNOTOR.UI.Components.Information;
using ZenroRo.Core.Tools.Versions;
using ZenroRo.Core.Tools.Abstractions.Versions;
using ZALNOTOR.UI.Pages.Pages;
using ZALNOTOR.UI.Pages.Shared;

namespace ZALNOTOR.UI.Pages.Information;

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddECMServerServices(this IServiceCollection services, IConfiguration configuration)
	{
		// Both arguments are checked before any registration, so a null argument throws without
		// leaving the collection half-populated.
		ArgumentNullException.ThrowIfNull(services);
		ArgumentNullException.ThrowIfNull(configuration);

		services.AddScoped<INetworkDialogFactory, NetworkDialogFactory>();
        services.AddScoped<IDeviceDialogFactory, DeviceDialogFactory>();
        services.AddScoped<IDeviceGroupDialogFactory, DeviceGroupDialogFactory>();
        services.AddScoped<ISubscriptionDialogFactory, SubscriptionDialogFactory>();
        services.AddScoped<IUserDialogFactory, UserDialogFactory>();
        services.AddScoped<IScanToolDialogFactory, ScanToolDialogFactory>();
        services.AddScoped<IDesignPickerDialogFactory, DesignPickerDialogFactory>();
        services.AddScoped<IENETDialogFactory, ENETDialogFactory>();
        services.AddScoped<IScheduleDialogFactory, ScheduleDialogFactory>();
        services.AddScoped<IFloorDialogFactory, FloorDialogFactory>();
        services.AddScoped<IEditTextOverlayDialogFactory, EditTextOverlayDialogFactory>();
        services.AddScoped<ICollectionEditDialogFactory, CollectionEditDialogFactory>();

        services.AddScoped<IMessageDialogFactory, MessageDialogFactory>();

		// The lambda runs in this assembly, so GetExecutingAssembly reports this library's
		// assembly, not the host application's entry assembly.
		services.AddScoped<IAppVersionService>(x => new AppVersionService(Assembly.GetExecutingAssembly()));

		// GetSection returns an empty section rather than null when the key is absent. A missing
		// section therefore binds default option values instead of failing at the next check.
		var options = configuration?.GetSection("VersionCheckingService");
		ArgumentNullException.ThrowIfNull(options);

		services.Configure<VersionCheckingService.Options>(options);
		services.AddScoped<IVersionCheckingService, VersionCheckingService>();
        services.AddScoped<CacheStorageAccessor>();
        services.AddScoped<CEGlobalState>();

        // The typed-client registration is transient and gets its HttpClient from the factory, and
        // it picks the server fetcher rather than the cache-backed HttpBasedStaticAssetService.
        services.AddHttpClient<IStaticAssetService, ServerStaticAssetService>();
        services.AddScoped<ECMNavProvider>();
		services.AddSingleton<EliteNavigationServiceProviderFromPages>();
		// Each interface registration resolves the concrete singleton, so all five interfaces
		// share one instance per root provider rather than creating separate ones.
		services.AddSingleton<ZenroRo.Elite.TotalClient.Abstractions.Navigation.IEliteNavigationService>(x => x.GetRequiredService<EliteNavigationServiceProviderFromPages>());
		services.AddSingleton<ZenroRo.Elite.TotalClient.Abstractions.Navigation.IAreaNavigationService>(x => x.GetRequiredService<EliteNavigationServiceProviderFromPages>());
		services.AddSingleton<ZenroRo.Elite.TotalClient.Abstractions.Navigation.IUserGuideNavigationService>(x => x.GetRequiredService<EliteNavigationServiceProviderFromPages>());
       
		services.AddSingleton<ZenroRo.Elite.TotalClient.Abstractions.Navigation.IMediaNavigationService>(x => x.GetRequiredService<EliteNavigationServiceProviderFromPages>());
		services.AddSingleton<ZenroRo.Elite.TotalClient.Abstractions.Navigation.IBackendNavigationService>(x => x.GetRequiredService<EliteNavigationServiceProviderFromPages>());

		return services;
	}
}
