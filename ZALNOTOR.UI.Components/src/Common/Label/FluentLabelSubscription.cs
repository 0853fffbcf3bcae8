/*
 * Renders a label that shows a subscription's name and code, suffixed "System Default" or
 * "Overridden" depending on whether a SubscriptionUUID was given. The text is rebuilt into
 * ChildContent each time parameters are set, before control passes to the base label.
 */
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using ZenroRo.Elite.TotalClient.Abstractions.SubscriptionsV2;
using ZenroRo.FluentUI.Common;
using Microsoft.FluentUI.AspNetCore.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ZALNOTOR.UI.Components.Components.Common.Label
{
    public class FluentLabelSubscription : FluentLabel
    {
        [Parameter]
        public required SubscriptionSourceObjectDTOV2 Subscription { get; set; } = null!;

        [Parameter]
        public required string SubscriptionUUID { get; set; } = null!;

        protected override Task OnParametersSetAsync()
        {
            string display = Subscription!.SubscriptionName + "(" + Subscription!.SubscriptionCode + ") - System Default";

            // Any non-null SubscriptionUUID switches the suffix to "Overridden"; only null keeps
            // the default wording.
            if (SubscriptionUUID != null)
            {
                display = Subscription!.SubscriptionName + "(" + Subscription!.SubscriptionCode + ") - Overridden";
            }

            int sequence = 0;

            // Both fragments capture the same local counter, so the div and the text draw their
            // sequence numbers from one series.
            RenderFragment displayFragment = (b) => b.AddContent(sequence++, display);

            ChildContent = new RenderFragment(builder =>
            {
                builder.OpenElement(sequence++, "div");
                builder.AddContent(sequence++, displayFragment);
                builder.CloseElement();
            });

            return base.OnParametersSetAsync();
        }
    }

}
