/*
 * Binds the "ECMUISettings" configuration section to the ECMUISettings options type and returns
 * the same builder for chaining.
 */
using Microsoft.Extensions.Hosting;
namespace Microsoft.Extensions.DependencyInjection;

public static class ECMUISettingsExtensions {
    public static TBuilder AddECMUISettings<TBuilder>(this TBuilder builder) where TBuilder : IHostApplicationBuilder {
        builder.Services.Configure<ZALNOTOR.UI.Components.ECMUISettings>(
            builder.Configuration.GetSection("ECMUISettings"));
        return builder;
    }
}
