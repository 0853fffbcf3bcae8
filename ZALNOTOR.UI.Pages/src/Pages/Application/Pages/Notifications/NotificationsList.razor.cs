/*
 * Notification list page that reads repeated typeFilter query values and turns them into
 * MessageTypes values. It gives those values to NotificationListView, beneath a page title and a
 * breadcrumb of Home, overview and list. ParseEnum runs inside BuildRenderTree, so the conversion
 * is repeated on every render of the page.
 */
using System;
using System.Linq;
using ZALNOTOR.UI.Components.Components.Notifications;
using ZALNOTOR.UI.Pages.Components;
using ZALNOTOR.UI.Pages.Components.Breadcrumbs;
using ZenroRo.Elite.TotalClient.Abstractions.NotificationV2;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.UI.Pages.Pages.Application.Pages.Notifications
{
    [Route("/ECM/Notifications/List")]
    [Authorize("Read")]
    public class NotificationsList : ComponentBase
    {
        /// <summary>
        /// Blazor collects every typeFilter key in the query string into this array, so
        /// ?typeFilter=A&amp;typeFilter=B gives two entries in that order; with no such key the
        /// property stays null.
        /// </summary>
        [SupplyParameterFromQuery(Name = "typeFilter")]
        public string[] typeFilterParameter { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, UIApp.PageTitle("Notifications List"))));
            builder.CloseComponent();

            builder.OpenElement(3, "div");
            builder.OpenComponent<FluentBreadcrumb>(4);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(crumbs =>
            {
                crumbs.OpenComponent<HomeBreadcrumbItem>(6);
                crumbs.CloseComponent();
                crumbs.OpenComponent<NotificationOverviewBreadcrumbItem>(7);
                crumbs.CloseComponent();
                crumbs.OpenComponent<NotificationListBreadcrumbItem>(8);
                crumbs.AddComponentParameter(9, "DisableNavigation", true);
                crumbs.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenComponent<NotificationListView>(10);
            builder.AddComponentParameter(11, "typeFilter", ParseEnum(typeFilterParameter));
            builder.CloseComponent();
        }

        /// <summary>
        /// Returns null for both a missing array and an empty one, so the list view sees null
        /// rather than an empty filter. Each string goes through Enum.Parse, which matches member
        /// names case-sensitively and also accepts numeric text. For a name that is not in
        /// MessageTypes it throws ArgumentException, which ends this render with that exception.
        /// </summary>
        private MessageTypes[] ParseEnum(string[] parameters)
        {
            if (parameters == null)
                return null;
            if (!parameters.Any())
                return null;
            else
                return parameters.Select( x => (MessageTypes)Enum.Parse(typeof(MessageTypes), x)).ToArray();
        }
    }
}
