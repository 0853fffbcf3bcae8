namespace ZALNOTOR.UI.Pages.Components;

/// <summary>
/// Entry type of the ECM pages assembly: the host routes to the pages of the assembly that holds it,
/// and each page names its browser tab through <see cref="PageTitle(string)"/>.
/// </summary>
public static class UIApp
{
    /// <summary>
    /// The text shown as the browser tab's title for a page.
    /// </summary>
    public static string PageTitle(string title) => $"{title} - ECM";
}
