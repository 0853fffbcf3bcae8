/*
 * Declares the settable switch a breadcrumb item exposes to render with or without a link.
 */
namespace ZALNOTOR.UI.Pages.Components.Breadcrumbs;

internal interface IECMBreadcrumbItem
{
    bool DisableNavigation { get; set; }
}
