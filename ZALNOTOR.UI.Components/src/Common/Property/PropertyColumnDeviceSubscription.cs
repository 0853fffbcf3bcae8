/*
 * Provides a data grid column that shows a row's subscription code as a secure link to that
 * subscription's detail area. Next to the link is an attach icon whose tooltip says whether the
 * subscription comes from the device or the device group. The Property and SubscriptionSource
 * expressions are compiled whenever parameters are set, and the compiled delegates are invoked for
 * each row in CellContent. The injected navigation service supplies the link target.
 */
using ZALNOTOR.UI.Components.Components.Common.Label;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using ZenroRo.Elite.TotalClient.Abstractions.SubscriptionsV2;
using ZenroRo.FluentUI.Common;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components;
using System.Linq.Expressions;
using Microsoft.AspNetCore.WebUtilities;
using Icons = Microsoft.FluentUI.AspNetCore.Components.Icons;

namespace ZALNOTOR.UI.Components.Components.Common.Property
{
    public class PropertyColumnDeviceSubscription<TGridItem> : PropertyColumn<TGridItem, string>
    {
        /// <summary>
        /// Both delegates are assigned in OnParametersSetAsync, which must therefore run before any
        /// cell is rendered.
        /// </summary>
        private Func<TGridItem, string> compiledPropertyExpression = null!;
        private Func<TGridItem, SubscriptionSourceObjectDTOV2> compiledSubscriptionExpression = null!;

        [Inject]
        IEliteNavigationService EliteNavigationService { get; set; } = null!;

        [Parameter]
        public required Expression<Func<TGridItem, SubscriptionSourceObjectDTOV2>> SubscriptionSource { get; set; } = null!;

        protected override Task OnParametersSetAsync()
        {
            compiledPropertyExpression = Property.Compile();
            compiledSubscriptionExpression = SubscriptionSource.Compile();

            return base.OnParametersSetAsync();
        }

        protected override void CellContent(RenderTreeBuilder builder, TGridItem item)
        {
            // Get the property value and it's associated subscription
            // object from the expression.
            var propertyValue = compiledPropertyExpression.Invoke(item);

            var temp = compiledSubscriptionExpression.Invoke(item);

            // The link text comes from the subscription object, not from the Property value.
            var display = temp.SubscriptionCode;
            var iconTitle = string.Empty;

            // The attach icon is the default. A subscription that is neither default nor inherited
            // keeps it, with an empty tooltip.
            var icon = new Icons.Regular.Size12.Attach() as Icon;

            // If the subscription is the default one, do not display any icon.
            // Otherwise, display the icon along with tooltip information about the source.
            if (temp.SubscriptionIsDefault)
                icon = null;
            else if (temp.SubscriptionIsInheritedFromDevice)
            {
                iconTitle = "This subscription is set at the device level.";
            }
            else if (temp.SubscriptionIsInheritedFromDeviceGroup)
            {
                iconTitle = "This subscription is set at the group level.";
            }

            // Since we're mixing Blazor component rendering builder with the
            // classic RenderTreeBuilder interface, we need to manage the sequence
            // counter for the components manually.
            var sequence = 0;

            RenderFragment anchorText = (b) => b.AddContent(sequence++, display);

            RenderFragment anchor = (b) =>
             {
                 b.OpenComponent<FluentSecureAnchor>(0);
                 // The link is built from the area name "EPlusSubs" and the row's
                 // SubscriptionUUID.
                 b.AddAttribute(sequence++, "Href", EliteNavigationService.GetAreaDetails("EPlusSubs", temp.SubscriptionUUID));
                 b.AddAttribute(sequence++, "Policy", "Read access for subscription screens");
                 // The code text is nested as the anchor's child content.
                 b.AddAttribute(sequence++, "ChildContent", anchorText);
                 b.AddAttribute(sequence++, "Appearance", Appearance.Hypertext);
                 b.CloseComponent();
             };

            RenderFragment subInfo = (b) =>
            {
                // A default subscription leaves icon null, so this fragment adds nothing.
                if (icon is not null)
                {
                    b.OpenComponent<FluentIcon<Icon>>(sequence++);
                    b.AddAttribute(sequence++, "Value", icon);
                    b.AddAttribute(sequence++, "Style", "margin-left: 5px");
                    b.AddAttribute(sequence++, "title", iconTitle);
                    b.CloseComponent();
                }
            };

            builder.OpenElement(sequence++, "div");
            builder.AddAttribute(sequence++, "style", "display: flex");

            // Each fragment is invoked during this build, inside its own region, and takes its
            // numbers from the shared counter.
            builder.AddContent(sequence++, anchor);
            builder.AddContent(sequence++, subInfo);

            builder.CloseElement();
        }
    }

}
