namespace ZALNOTOR.UI.Host;

/// <summary>
/// Represents options for configuring application behavior.
/// </summary>
public record TelemetryOptions
{
    /// <summary>
    /// Gets or sets a value for configuring Microsoft Clarity.
    /// </summary>
    /// <value>
    /// The Microsoft Clarity options.
    /// </value>
    public MsClarityOptions MsClarity { get; set; } = new();

    /// <summary>
    /// Gets or sets a value for configuring Google Analytics.
    /// </summary>
    /// <value>
    /// The Google Analytics options.
    /// </value>
    public GoogleAnalyticsOptions GoogleAnalytics { get; set; } = new();

    /// <summary>
    /// Gets or sets a value for configuring Microsoft Azure AppInsights.
    /// </summary>
    /// <value>
    /// The Microsoft Azure AppInsights options.
    /// </value>
    public MsAzureAppInsightsOptions MsAzureAppInsights { get; set; } = new();

    /// <summary>
    /// Represents options for configuring Microsoft Azure AppInsights.
    /// </summary>
    public record MsAzureAppInsightsOptions
    {
        /// <summary>
        /// Gets or sets a value indicating whether Microsoft Azure AppInsights is enabled.
        /// </summary>
        /// <value>
        /// If <c>true</c>, Microsoft Azure AppInsights is enabled. Otherwise, if <c>false</c>, Microsoft Azure AppInsights is disabled.
        /// </value>
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets or sets the connection string for connecting to the Microsoft Azure AppInsights service.
        /// </summary>
        /// <value>
        /// The connection string.
        /// </value>
        public string ConnectionString { get; set; } = string.Empty;
    }

    /// <summary>
    /// Represents options for configuring Microsoft Clarity.
    /// </summary>
    public record MsClarityOptions
    {
        /// <summary>
        /// Gets or sets a value indicating whether Microsoft Clarity is enabled.
        /// </summary>
        /// <value>
        /// If <c>true</c>, Microsoft Clarity is enabled. Otherwise, if <c>false</c>, Microsoft Clarity is disabled.
        /// </value>
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets or sets the key used for Microsoft Clarity.
        /// </summary>
        /// <value>
        /// The Microsoft Clarity key.
        /// </value>
        public string Key { get; set; } = string.Empty;
    }

    /// <summary>
    /// Represents options for configuring Google Analytics.
    /// </summary>
    public record GoogleAnalyticsOptions
    {
        /// <summary>
        /// Gets or sets a value indicating whether Google Analytics is enabled.
        /// </summary>
        /// <value>
        /// If <c>true</c>, Google Analytics is enabled. Otherwise, if <c>false</c>, Google Analytics is disabled.
        /// </value>
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets or sets the key used for Google Analytics.
        /// </summary>
        /// <value>
        /// The Google Analytics key.
        /// </value>
        public string Key { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets a value for configuring Google Analytic Debug.
        /// </summary>
        /// <value>
        /// If <c>true</c>, Google Analytic Debug is enabled. Otherwise, if <c>false</c>, Google Analytic Debug is disabled.
        /// </value>
        public bool Debug { get; set; }
    }
}
