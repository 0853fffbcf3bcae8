/*
 * Renders a secure anchor that links to a subscription's detail area and labels it with the
 * subscription's name and code. On each parameter set, OnParametersSetAsync builds the label text,
 * sets Href through the navigation service, replaces ChildContent with a flex div wrapping a
 * FluentLabel, and then defers to the base class.
 */
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using ZenroRo.Elite.TotalClient.Abstractions.SubscriptionsV2;
using ZenroRo.FluentUI.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components;
using System.Runtime.InteropServices.JavaScript;

namespace ZALNOTOR.UI.Components.Components.Common.Anchor
{
    public class FluentAnchorSubscription : FluentSecureAnchor
    {
        [Inject] private IEliteNavigationService EliteNavigationService { get; set; }

        [Parameter]
        public required SubscriptionSourceObjectDTOV2 Subscription { get; set; }

        [Parameter]
        public required string SubscriptionUUID { get; set; }

        [Parameter]
        public Typography? Typo { get; set; }

        protected override Task OnParametersSetAsync()
        {
            string display = Subscription.SubscriptionName + "(" + Subscription.SubscriptionCode + ") - System Default";
            // A non-null SubscriptionUUID only changes the suffix, so name Basic and code B1 give
            // "Basic(B1) - Overridden", and otherwise "Basic(B1) - System Default".
            if (SubscriptionUUID != null)
            {
                display = Subscription.SubscriptionName + "(" + Subscription.SubscriptionCode + ") - Overridden";
            }

            // One counter supplies the sequence numbers for all three fragments, which read and
            // advance it when they render.
            int sequence = 0;
            RenderFragment displayFragment = (b) =>
            {
                b.AddContent(sequence++, display);
            };

            var fluentLabelFragment = (RenderFragment)(b =>
            {
                b.OpenComponent<FluentLabel>(sequence++);
                b.AddAttribute(sequence++, "ChildContent", displayFragment);
                // Falls back to Typography.Header when no Typo is given.
                b.AddAttribute(sequence++, "Typo", Typo ?? Typography.Header);
                b.CloseComponent();
            });

            // The link uses the subscription object's own UUID, not the SubscriptionUUID
            // parameter.
            Href = ((IAreaNavigationService)EliteNavigationService).GetAreaDetails("EPlusSubs", Subscription.SubscriptionUUID);

            ChildContent = builder =>
            {
                builder.OpenElement(sequence++, "div");
                builder.AddAttribute(sequence++, "style", "display: flex");
                builder.AddContent(sequence++, fluentLabelFragment);
                builder.CloseElement();
            };

            return base.OnParametersSetAsync();
        }


    }
}
