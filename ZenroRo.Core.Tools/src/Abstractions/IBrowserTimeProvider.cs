namespace ZenroRo.Core.Tools.Abstractions;

/// <summary>
/// Provides browser timezone information and handles time zone changes in a WebAssembly application.
/// </summary>
/// <remarks>
/// This interface abstracts timezone access and updates, allowing the application to work with local time
/// based on the user's browser settings. It handles the asynchronous nature of Javascript interop in Blazor WASM.
/// </remarks>
public interface IBrowserTimeProvider
{
    /// <summary>
    /// Gets whether the browser's timezone has been set.
    /// </summary>
    /// <value>
    /// <c>true</c> if the browser timezone has been set; <c>false</c> otherwise.
    /// </value>
    public bool IsLocalTimeZoneSet { get; }

    /// <summary>
    /// Gets the current timezone from the browser.
    /// </summary>
    /// <value>
    /// A <see cref="TimeZoneInfo"/> object representing the browser's local timezone.
    /// </value>
    public TimeZoneInfo LocalTimeZone { get; }

    /// <summary>
    /// Occurs when the browser's timezone changes.
    /// </summary>
    /// <remarks>
    /// This event is raised when <see cref="SetBrowserTimeZone"/> is called with a new timezone value.
    /// </remarks>
    event EventHandler? LocalTimeZoneChanged;

    /// <summary>
    /// Sets the new time zone value received from the browser.
    /// </summary>
    /// <param name="timeZone">The time zone as well-known name</param>
    void SetBrowserTimeZone(string timeZone);
}
