/*
 * Edits a string holding a subscription UUID through a read-only summary field, an override switch
 * and a dropdown. The dropdown is enabled only while override is on. On each parameter set it
 * loads all subscriptions as options and fetches the default subscription. It then builds the
 * summary text in one of two ways: creation mode when SubscriptionSource is null, edit mode
 * otherwise. Toggling the switch seeds or clears CurrentValue, and picks in the dropdown write
 * CurrentValue. InputBase then pushes that value to the bound value and the edit context.
 */
using ZenroRo.Elite.TotalClient.Abstractions.SubscriptionsV2;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.FluentUI.AspNetCore.Components;
using System.Linq.Expressions;

namespace ZALNOTOR.UI.Components.Components.Common;

public class SubscriptionSelectorV2 : Microsoft.AspNetCore.Components.Forms.InputBase<string>
{
    #region injected services

    [Inject]
    private ISubscriptionServiceV2 SubscriptionService { get; set; }

    #endregion injected services

    #region Parameters

    [Parameter]
    [EditorRequired]
    public Expression<Func<string>> ValidationFor { get; set; }

    [Parameter]
    public required SubscriptionSourceObjectDTOV2 SubscriptionSource { get; set; }

    #endregion Parameters

    #region internal fields

    Option<string>[] validSubscriptions = [];
    string display = string.Empty;

    SubscriptionDTOV2[]? allSubscriptions;

    bool overrideSubscription = false;

    #endregion internal fields

    #region Private Properties

    private SubscriptionDTOV2? defaultSubscription { get; set; }

    #endregion Private Properties

    #region life cycle events

    protected override async Task OnParametersSetAsync()
    {
        // Both service calls run on every parameter update, not only the first.
        allSubscriptions = await SubscriptionService.GetSubscriptionsAsync(CancellationToken.None);

        // Options display the subscription code but carry the UUID, which is what lands in
        // CurrentValue when picked.
        validSubscriptions = allSubscriptions!.Select(s => new Option<string>
        {
            Text = s.SubscriptionCode,
            Value = s.SubscriptionUUID
        }).ToArray();

        defaultSubscription = await SubscriptionService.GetDefaultSubscriptionOrDefaultAsync(CancellationToken.None);

        // A null SubscriptionSource is treated as creating a new item.
        if (SubscriptionSource == null)
        {
            SetDisplayIfCreating();
        }
        else
        {
            SetDisplayIfEditing();
        }

        await base.OnParametersSetAsync();
    }

    private void SetDisplayIfCreating()
    {
        if (allSubscriptions == null)
        {
            display = "No subscriptions available";
            return;
        }
        // Creation mode finds the default from the loaded list's SubscriptionIsDefault flag, not
        // from defaultSubscription. A default named Main with code M1 shows "Main(M1) - System
        // Default".
        var defaultSub = allSubscriptions.FirstOrDefault(s => s.SubscriptionIsDefault);
        display = (defaultSub != null) ? defaultSub.SubscriptionName + "(" + defaultSub.SubscriptionCode + ")" + " - System Default" : "No default subscription found";
    }

    private void SetDisplayIfEditing()
    {
        // In edit mode any non-null bound value counts as an override, so the switch starts on.
        if (CurrentValue != null)
        {
            overrideSubscription = true;
        }

        if (defaultSubscription != null)
        {
            display = defaultSubscription.SubscriptionName + "(" + defaultSubscription.SubscriptionCode + ")" + " - System Default";
        }
        else
        {
            display = SubscriptionSource.SubscriptionName + "(" + SubscriptionSource.SubscriptionCode + ")" + " - System Default";
        }

        if (CurrentValue != null)
        {
            // This replaces the text set above, so an override always shows the source's name and
            // code.
            display = SubscriptionSource.SubscriptionName + "(" + SubscriptionSource.SubscriptionCode + ")" + " - Overridden";
        }
    }

    /// <summary>
    /// Any string is accepted. Null becomes empty, and no validation message is ever produced.
    /// </summary>
    protected override bool TryParseValueFromString(string? value, out string result, out string validationErrorMessage)
    {
        result = value ?? string.Empty;
        validationErrorMessage = string.Empty;
        return true;
    }

    #endregion life cycle events

    #region internal methods

    void OnOverrideSubscriptionChanged(bool value)
    {
        if (value == false)
        {
            // Switching off clears the bound value to null.
            CurrentValue = null;
        }
        else
        {
            // Switching on preselects the flagged default's UUID. If no subscription is flagged,
            // CurrentValue stays unchanged.
            if (allSubscriptions != null)
            {
                var defaultSub = allSubscriptions.FirstOrDefault(s => s.SubscriptionIsDefault);
                if (defaultSub != null)
                {
                    CurrentValue = defaultSub.SubscriptionUUID;
                }
            }
        }
        // The flag is updated after CurrentValue, and the next render enables the dropdown through
        // Disabled = !overrideSubscription.
        overrideSubscription = value;
    }

    #endregion internal methods

    #region rendering

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FluentTextField>(0);
        builder.AddComponentParameter(1, "Style", "width: 100%");
        builder.AddComponentParameter(2, "title", "Change subscription by overriding default");
        builder.AddComponentParameter(3, "Value", display);
        builder.AddComponentParameter(4, "Label", "Current Subscription:");
        builder.AddComponentParameter(5, "ReadOnly", true);
        builder.CloseComponent();
        // This literal whitespace separates the field from the switch in the markup.
        builder.AddMarkupContent(6, "\r\n\r\n");

        builder.OpenComponent<FluentSwitch>(7);
        builder.AddComponentParameter(8, "Label", "Override Default Subscription");
        builder.AddComponentParameter(9, "Value", overrideSubscription);
        builder.AddComponentParameter(10, "ValueChanged", EventCallback.Factory.Create<bool>(this, OnOverrideSubscriptionChanged));
        builder.CloseComponent();
        builder.AddMarkupContent(11, "\r\n");

        builder.OpenComponent<FluentSelect<Option<string>>>(12);
        builder.AddComponentParameter(13, "Disabled", !overrideSubscription);
        builder.AddComponentParameter(14, "Style", "width: 100%;");
        builder.AddComponentParameter(15, "OptionText", (Func<Option<string>, string?>)(option => option.Text));
        builder.AddComponentParameter(16, "OptionValue", (Func<Option<string>, string?>)(option => option.Value));
        builder.AddComponentParameter(17, "Items", (IEnumerable<Option<string>>)validSubscriptions);
        builder.AddComponentParameter(18, "Value", CurrentValue);
        // Writing CurrentValue lets InputBase raise ValueChanged and notify the edit context of
        // the new UUID.
        builder.AddComponentParameter(19, "ValueChanged", EventCallback.Factory.Create<string>(this, selected => CurrentValue = selected));
        // ValueExpression points at CurrentValue so the dropdown has a field expression to bind
        // to.
        builder.AddComponentParameter(20, "ValueExpression", (Expression<Func<string>>)(() => CurrentValue!));
        builder.CloseComponent();
    }

    #endregion rendering
}
