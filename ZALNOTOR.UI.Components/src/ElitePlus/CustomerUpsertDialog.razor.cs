/*
 * Implements a Blazor dialog that edits a subscription. It copies the incoming SubscriptionDTOV2
 * into a mutable form model and binds that model to Fluent UI inputs, which are built by hand in
 * BuildRenderTree and BuildForm. When validation passes, saving closes the dialog with a copy of
 * the original record that carries the edited values. A Validate button probes the access token
 * with three live-data calls: weather, stocks and news. It records which services answered in
 * serviceStatus, sets the feature checkboxes from those answers, and adds a field error when none
 * answered. The static ShowDialogEditAsync loads a subscription, opens an edit dialog through a
 * factory, and writes the returned values back through the subscription service, running caller
 * hooks around the update.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using ZenroRo.Core.Tools.Enums;
using ZenroRo.Elite.TotalClient.Abstractions.ElitePlus.LiveData;
using ZenroRo.Elite.TotalClient.Abstractions.SubscriptionsV2;
using ZALNOTOR.UI.Components.Components.ElitePlus.Dialogs;
using ZALNOTOR.UI.Components.Components.Common;
using ZenroRo.FluentUI.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.FluentUI.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using FluentIcons = Microsoft.FluentUI.AspNetCore.Components.Icons;

namespace ZALNOTOR.UI.Components.Components.ElitePlus;

/// <summary>
/// Implementing IDialogContentComponent lets the dialog service host this component with a
/// SubscriptionDTOV2 passed in as Content.
/// </summary>
public class CustomerUpsertDialog : ComponentBase, IDialogContentComponent<SubscriptionDTOV2>
{
    /// <summary>
    /// Created once in OnInitializedAsync over Input. The EditForm, the message store and SaveAsync
    /// all share this one instance.
    /// </summary>
    private EditContext editContext = default!;
    /// <summary>
    /// Holds the token error that GetServiceStatusAsync adds. It is tied to editContext, so
    /// editContext.Validate counts its messages: a leftover token error makes Validate return false
    /// until a later probe clears it.
    /// </summary>
    private ValidationMessageStore messageStore = default!;
    /// <summary>
    /// Starts already completed so that the Validate button does not show as loading before the
    /// first click. BuildForm reads IsCompleted on every render.
    /// </summary>
    private Task validationTask = Task.CompletedTask;
    /// <summary>
    /// All-null means nothing has been checked yet. BuildForm treats null as false, so no status
    /// icons show at first.
    /// </summary>
    private ServiceStatus serviceStatus = new(null, null, null, null, null);

    /// <summary>
    /// Each flag is null when it was not determined: the probe was skipped or its call failed with
    /// an unexpected exception. Otherwise it is true or false from a completed call.
    /// </summary>
    private record ServiceStatus(bool? Weather, bool? Stocks, bool? News, bool? TokenValid, bool? Offline);

    [Inject]
    private ILogger<CustomerUpsertDialog> Logger { get; set; } = default!;

    /// <summary>
    /// Source of the three probe calls made in GetServiceStatusAsync.
    /// </summary>
    [Inject]
    private ILiveDataAPI LiveDataAPI { get; set; } = default!;

    /// <summary>
    /// Used only by SaveAsync to show the "make default" confirmation.
    /// </summary>
    [Inject]
    private IDialogService DialogService { get; set; } = default!;

    /// <summary>
    /// The record being edited. It seeds Input, and SaveAsync returns a copy of it made with
    /// `with`, so any property the form does not touch keeps its incoming value.
    /// </summary>
    [Parameter]
    public SubscriptionDTOV2 Content { get; set; } = default!;

    /// <summary>
    /// Cascaded from the hosting FluentDialog. Its Instance.Parameters supply the title and the
    /// primary-action caption, and it provides CloseAsync and CancelAsync.
    /// </summary>
    [CascadingParameter]
    public FluentDialog Dialog { get; set; } = default!;

    /// <summary>
    /// The mutable copy that the form edits. OnInitializedAsync replaces whatever form binding put
    /// here with a fresh copy of Content.
    /// </summary>
    [SupplyParameterFromForm]
    private SubscriptionDTOMutable Input { get; set; } = default!;

    /// <summary>
    /// The order matters here. Input must exist before EditContext wraps it, and the message store
    /// must attach to that same context, or its messages would not reach the form.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        Input = new SubscriptionDTOMutable(Content);
        editContext = new EditContext(Input);
        messageStore = new ValidationMessageStore(editContext);

        await base.OnInitializedAsync();
    }

    /// <summary>
    /// Fetches the subscription, then opens the edit dialog by UUID. If the dialog returns data and
    /// was not cancelled, it runs beforeFunc, the update and then afterFunc, and returns Ok with
    /// the updated record; otherwise it returns Cancel(null). Opening the dialog uses
    /// CancellationToken.None, so only the fetch and the update observe cancellationToken.
    /// </summary>
    public static async Task<SimpleDialogResult<SubscriptionDTOV2>> ShowDialogEditAsync(string subscriptionUUID, IDialogService dialogService, ISubscriptionServiceV2 subscriptionServiceV2, ISubscriptionDialogFactory subscriptionDialogFactory, 
        Func<Task> beforeFunc, Func<Task> afterFunc, CancellationToken cancellationToken)
    {

        var subDTO = await subscriptionServiceV2.GetSubscriptionAsync(subscriptionUUID, cancellationToken);
        CEDialogResult<SubscriptionDTOV2> dialogResult = await subscriptionDialogFactory.OpenEditDialogAsync(subDTO.SubscriptionUUID, CancellationToken.None);
        
        // Data is taken whenever it is present, even from a cancelled result. The check below
        // still returns Cancel in that case.
        if (dialogResult.Data != null)
        {
           subDTO = dialogResult.Data;

        }

        if (!dialogResult.Cancelled && dialogResult.Data != null)
        {
            await beforeFunc();

            // The callback copies the eight edited fields onto the stored subscription; all other
            // stored fields are left untouched.
            SubscriptionDTOV2 updateResult = await subscriptionServiceV2.UpdateSubscriptionAsync(subscriptionUUID, subscription =>
            {
                subscription.SubscriptionName = subDTO!.SubscriptionName;
                subscription.SubscriptionCode = subDTO.SubscriptionCode;
                subscription.SubscriptionAccessToken = subDTO.SubscriptionAccessToken;
                
                subscription.SubscriptionNotes = subDTO.SubscriptionNotes;

                subscription.SubscriptionIsDefault = subDTO.SubscriptionIsDefault;
                subscription.SubscriptionIsDisabled = subDTO.SubscriptionIsDisabled;
                subscription.SubscriptionFeatures = subDTO.SubscriptionFeatures;
                subscription.NewsFeedType = subDTO.NewsFeedType;

            }, cancellationToken);

            // Runs only if the update returned normally. If UpdateSubscriptionAsync throws,
            // afterFunc is skipped and the exception propagates to the caller.
            await afterFunc();
            return SimpleDialogResult<SubscriptionDTOV2>.Ok(updateResult);
        }
        return SimpleDialogResult<SubscriptionDTOV2>.Cancel(null);
    }

    private async Task OnValidateButtonClicked(MouseEventArgs mouseEventArgs)
    {
        // The task is stored before it is awaited, so the re-render that Blazor makes while the
        // handler is pending sees IsCompleted false and shows the button as loading.
        validationTask = ValidateCustomerIdAsync();
        await validationTask;
        // Running validation afterwards shows the token message, added or cleared by the probe,
        // together with the data-annotation results.
        editContext.Validate();
    }

    /// <summary>
    /// Throws if the flag is already set. BuildForm renders the button that calls this only while
    /// the flag is false, and after the click the next render shows a label instead.
    /// </summary>
    private void SetSubsriptionDefaultOnClick()
    {
            ArgumentOutOfRangeException.ThrowIfEqual(Input.SubscriptionIsDefault, true, "Cannot set System Default Subscrition if already set");
            Input.SubscriptionIsDefault = true;
            
    }


    /// <summary>
    /// Copies the probe result into the three feature checkboxes, mapping null to false, then
    /// stores the whole result for the status icons. For example, if weather returned data, stocks
    /// threw HttpRequestException and news returned no proprietary data, the checkboxes become
    /// true, false and false, and Offline is true.
    /// </summary>
    private async Task ValidateCustomerIdAsync()
    {
        var result = await GetServiceStatusAsync(Input.SubscriptionAccessToken, CancellationToken.None);

        Input.weather = result.Weather ?? false;
        Input.stocks = result.Stocks ?? false;
        Input.news = result.News ?? false;

        serviceStatus = result;
    }

    /// <summary>
    /// Makes the three calls one after another, each in its own try block, so a failure in one call
    /// never stops the later calls. Later results overwrite earlier ones: if weather succeeds and
    /// sets TokenValid true, but stocks then throws LiveDataInvalidCustomerIdException, TokenValid
    /// ends up false.
    /// </summary>
    private async Task<ServiceStatus> GetServiceStatusAsync(string token, CancellationToken cancellationToken)
    {
        ServiceStatus result = new ServiceStatus
        (
            Weather: null,
            Stocks: null,
            News: null,
            TokenValid: null,
            Offline : null
        );
        // Clears any earlier token error first, so each probe starts from a clean state for that
        // field.
        messageStore?.Clear(() => Input.SubscriptionAccessToken);

        // A blank token returns the all-null result without making any calls and without adding an
        // error. The earlier error has already been cleared by this point.
        if (string.IsNullOrWhiteSpace(Input.SubscriptionAccessToken))
            return result;

        try
        {
            LiveDataResponseDTO liveDataResponseDTO = await LiveDataAPI.GetWeatherDataAsync(Input.SubscriptionAccessToken);
            // Only the weather call sets TokenValid to true. Weather counts as available when the
            // response carries non-null Data.
            result = result with
            {
               
                Weather = liveDataResponseDTO.Data != null,
                TokenValid = true
            };
    }
        catch (LiveDataInvalidCustomerIdException)
        {
            // LiveDataInvalidCustomerIdException marks the token as rejected, but it does not set
            // Offline.
            result = result with { TokenValid = false };
        }
        catch (HttpRequestException)
        {
            // A transport failure sets Offline. Nothing sets it back to false, so one failed call
            // keeps it true even if the other calls succeed.
            result = result with { Offline = true };
        }
        catch (Exception ex)
        {
            // Any other exception leaves this call's flags as they were and only logs a warning.
            Logger.LogWarning(ex, "Failed to get data for customer");
            
        }

        try
        {
            LiveDataResponseDTO liveDataResponseDTO = await LiveDataAPI.GetStockDataAsync(Input.SubscriptionAccessToken);
            result = result with
            {
                Stocks = liveDataResponseDTO.Data != null
            };
        }
        catch (LiveDataInvalidCustomerIdException)
        {
            result = result with { TokenValid = false };
        }
        catch (HttpRequestException)
        {
            result = result with { Offline = true };
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Failed to get data for customer");

        }

        try
        {
            // News is probed with the Proprietary feed type, and availability is judged from
            // DataProprietary.
            LiveDataNewsResponseDTO liveDataResponseDTO = await LiveDataAPI.GetNewsDataAsync(Input.SubscriptionAccessToken, NewsFeedType.Proprietary);
            result = result with
            {
                News = liveDataResponseDTO.DataProprietary != null
            };

        }
        catch (LiveDataInvalidCustomerIdException)
        {
            result = result with { TokenValid = false };
        }
        catch(HttpRequestException)
        {
            result = result with { Offline = true };
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Failed to get data for customer");
            
        }

        // Null and false both count as unavailable here. If all three calls threw
        // HttpRequestException, the dialog shows both the Offline icon and the "Invalid Customer
        // ID" error.
        if (!(result.Weather ?? false) && !(result.Stocks ?? false) && !(result.News ?? false))
        {
            messageStore?.Add(() => Input.SubscriptionAccessToken, "Invalid Customer ID");
        }

        return result;
    }

    private async Task SaveAsync()
    {
        // Validate includes both the data-annotation messages and any token error in messageStore.
        // The dialog closes only when the two together are empty.
        if (editContext.Validate())
        {
            // Add mode is recognised by comparing the primary-action caption with "Add", so a
            // different caption skips the default prompt and its explanatory text.
            if (Dialog.Instance.Parameters.PrimaryAction == "Add")
            {
                if (!Input.SubscriptionIsDefault)
                {
                    var parameters = new DialogParameters
                    {
                        Title = $"Confirmation",
                        PrimaryAction = "OK",
                        SecondaryAction = "Cancel",
                        TrapFocus = true,
                        Modal = true,
                        PreventScroll = true,
                    };

                    var dialog = await DialogService.ShowDialogAsync<ConfirmDialog>(new ConfirmModel("Do you want to make this subscription the default?"), parameters);
                    var result = await dialog.Result;

                    // Cancelling the confirmation does not stop the save. The subscription is
                    // still saved, just not made the default.
                    if (!result.Cancelled)
                    {
                        Input.SubscriptionIsDefault = true;
                    }
                }
            }
            // Null notes and a null code become empty strings in the returned record; the other
            // values are copied as they stand.
            await Dialog.CloseAsync(Content with
            {
                SubscriptionName = Input.SubscriptionName,
                SubscriptionAccessToken = Input.SubscriptionAccessToken,
                SubscriptionNotes = Input.SubscriptionNotes ?? string.Empty,
                SubscriptionIsDefault = Input.SubscriptionIsDefault,
                SubscriptionFeatures = Input.Features,
                SubscriptionCode = Input.SubscriptionCode ?? string.Empty,
                NewsFeedType = Input.NewsFeedType,
                SubscriptionIsDisabled = Input.SubscriptionIsDisabled
            });
        }
    }


    /// <summary>
    /// Ends the dialog as cancelled without building a result from Input.
    /// </summary>
    private async Task CancelAsync() => await Dialog.CancelAsync();

    /// <summary>
    /// Wraps a string as a RenderFragment so that captions and titles can be passed as
    /// ChildContent.
    /// </summary>
    private static RenderFragment TextFragment(string? text) => fragment => fragment.AddContent(0, text);

    /// <summary>
    /// Builds the header (settings icon and title), the body (EditForm) and the footer (primary and
    /// Cancel buttons). The sequence numbers are fixed by hand and must stay constant for each
    /// position so the renderer can diff correctly. Each nested fragment starts its own numbering
    /// at 0.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FluentDialogHeader>(0);
        builder.AddComponentParameter(1, "ShowDismiss", true);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(header =>
        {
            header.OpenComponent<FluentStack>(0);
            header.AddComponentParameter(1, "Orientation", Orientation.Horizontal);
            header.AddAttribute(2, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<FluentIcon<FluentIcons.Regular.Size24.Settings>>(0);
                stack.AddComponentParameter(1, "Value", new FluentIcons.Regular.Size24.Settings());
                stack.CloseComponent();
                stack.OpenComponent<FluentLabel>(2);
                stack.AddComponentParameter(3, "Typo", Typography.PaneHeader);
                stack.AddAttribute(4, "ChildContent", TextFragment(Dialog.Instance.Parameters.Title));
                stack.CloseComponent();
            }));
            header.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<FluentDialogBody>(3);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(body =>
        {
            body.OpenComponent<EditForm>(0);
            body.AddComponentParameter(1, "EditContext", editContext);
            // The EditContext argument is ignored. BuildForm reads the editContext field instead,
            // which is the same instance passed to the form.
            body.AddAttribute(2, "ChildContent", (RenderFragment<EditContext>)(context => BuildForm));
            body.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<FluentDialogFooter>(5);
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(footer =>
        {
            footer.OpenComponent<FluentButton>(0);
            footer.AddComponentParameter(1, "Appearance", Appearance.Accent);
            // The primary button always calls SaveAsync, whatever caption PrimaryAction gives it.
            footer.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
            footer.AddAttribute(3, "ChildContent", TextFragment(Dialog.Instance.Parameters.PrimaryAction));
            footer.CloseComponent();
            footer.OpenComponent<FluentButton>(4);
            footer.AddComponentParameter(5, "Appearance", Appearance.Neutral);
            footer.AddComponentParameter(6, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelAsync));
            footer.AddAttribute(7, "ChildContent", TextFragment("Cancel"));
            footer.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Lays out, in order: the validator and summary, the name and code fields, the token field
    /// with its Validate button, the service status icons, the feature checkboxes, the news feed
    /// selector, notes, and then the default and disable controls.
    /// </summary>
    private void BuildForm(RenderTreeBuilder form)
    {
        // DataAnnotationsValidator applies the model's attributes to editContext. The summary
        // below lists every message, including the token error.
        form.OpenComponent<DataAnnotationsValidator>(0);
        form.CloseComponent();
        form.OpenComponent<FluentValidationSummary>(1);
        form.CloseComponent();

        form.OpenElement(2, "div");
        form.AddAttribute(3, "style", "display:flex; justify-content: space-between");
        form.OpenComponent<FluentLabel>(4);
        form.AddComponentParameter(5, "Style", "padding-bottom: 4px");
        form.AddAttribute(6, "ChildContent", TextFragment("Name: "));
        form.CloseComponent();
        form.OpenComponent<FluentLabel>(7);
        form.AddComponentParameter(8, "Style", "padding-bottom: 4px; padding-right: 21%");
        form.AddAttribute(9, "ChildContent", TextFragment("Code: "));
        form.CloseComponent();
        form.CloseElement();

        form.OpenElement(10, "div");
        form.AddAttribute(11, "style", "display:flex; padding-bottom: 4px");
        form.OpenComponent<FluentTextField>(12);
        form.AddComponentParameter(13, "Style", "width: 70%;");
        form.AddComponentParameter(14, "Value", Input.SubscriptionName);
        form.AddComponentParameter(15, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Input.SubscriptionName = value));
        // ValueExpression gives the field the same FieldIdentifier that validation messages use,
        // so errors attach to this input.
        form.AddComponentParameter(16, "ValueExpression", (Expression<Func<string>>)(() => Input.SubscriptionName));
        form.CloseComponent();
        form.OpenComponent<FluentTextField>(17);
        form.AddComponentParameter(18, "Style", "width: 30%; padding-left: 5px");
        form.AddComponentParameter(19, "Value", Input.SubscriptionCode);
        form.AddComponentParameter(20, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Input.SubscriptionCode = value));
        form.AddComponentParameter(21, "ValueExpression", (Expression<Func<string>>)(() => Input.SubscriptionCode));
        form.CloseComponent();
        form.CloseElement();

        form.OpenComponent<FluentValidationMessage<string>>(22);
        form.AddComponentParameter(23, "For", (Expression<Func<string>>)(() => Input.SubscriptionName));
        form.CloseComponent();

        form.OpenComponent<FluentLabel>(24);
        form.AddComponentParameter(25, "Style", "padding-bottom: 4px");
        form.AddAttribute(26, "ChildContent", TextFragment("Subscription Access Token (Customer Id):"));
        form.CloseComponent();

        form.OpenElement(27, "div");
        form.AddAttribute(28, "style", "display:flex; padding-bottom: 4px");
        form.OpenComponent<FluentTextField>(29);
        form.AddComponentParameter(30, "Style", "width: 100%");
        form.AddComponentParameter(31, "Value", Input.SubscriptionAccessToken);
        form.AddComponentParameter(32, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Input.SubscriptionAccessToken = value));
        form.AddComponentParameter(33, "ValueExpression", (Expression<Func<string>>)(() => Input.SubscriptionAccessToken));
        form.CloseComponent();
        form.OpenComponent<FluentButton>(34);
        // The button shows as loading while a probe is still running.
        form.AddComponentParameter(35, "Loading", !validationTask.IsCompleted);
        form.AddComponentParameter(36, "Style", "padding-left: 5px");
        form.AddComponentParameter(37, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnValidateButtonClicked));
        form.AddAttribute(38, "ChildContent", TextFragment("Validate"));
        form.CloseComponent();
        form.CloseElement();

        // Shows the "Invalid Customer ID" error, because it is keyed to the same field expression
        // that messageStore uses.
        form.OpenComponent<FluentValidationMessage<string>>(39);
        form.AddComponentParameter(40, "For", (Expression<Func<string>>)(() => Input.SubscriptionAccessToken));
        form.CloseComponent();

        form.OpenComponent<FluentGrid>(41);
        form.AddAttribute(42, "ChildContent", (RenderFragment)(grid =>
        {
            AddStatusItem<FluentIcons.Regular.Size20.WeatherHailNight>(grid, 0, serviceStatus.Weather ?? false, "Weather is available");
            AddStatusItem<FluentIcons.Regular.Size20.ChartMultiple>(grid, 1, serviceStatus.Stocks ?? false, "Stocks are available");
            AddStatusItem<FluentIcons.Regular.Size20.News>(grid, 2, serviceStatus.News ?? false, "News is available");
            // Only the Offline item passes a colour, so only it shows in the error colour.
            AddStatusItem<FluentIcons.Regular.Size20.GlobeError>(grid, 3, serviceStatus.Offline ?? false, "Offline", Color.Error);
        }));
        form.CloseComponent();

        form.OpenComponent<FluentLabel>(43);
        form.AddComponentParameter(44, "Style", "padding-bottom: 4px");
        form.AddAttribute(45, "ChildContent", TextFragment("Features:"));
        form.CloseComponent();

        // These checkboxes are overwritten by each validation run, so a manual change lasts only
        // until the next probe.
        form.OpenComponent<FluentCheckbox>(46);
        form.AddComponentParameter(47, "Label", "Weather");
        form.AddComponentParameter(48, "Value", Input.weather);
        form.AddComponentParameter(49, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => Input.weather = value));
        form.AddComponentParameter(50, "ValueExpression", (Expression<Func<bool>>)(() => Input.weather));
        form.CloseComponent();
        form.OpenComponent<FluentCheckbox>(51);
        form.AddComponentParameter(52, "Label", "Stocks");
        form.AddComponentParameter(53, "Value", Input.stocks);
        form.AddComponentParameter(54, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => Input.stocks = value));
        form.AddComponentParameter(55, "ValueExpression", (Expression<Func<bool>>)(() => Input.stocks));
        form.CloseComponent();
        form.OpenComponent<FluentCheckbox>(56);
        form.AddComponentParameter(57, "Label", "News");
        form.AddComponentParameter(58, "Value", Input.news);
        form.AddComponentParameter(59, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => Input.news = value));
        form.AddComponentParameter(60, "ValueExpression", (Expression<Func<bool>>)(() => Input.news));
        form.CloseComponent();

        form.OpenComponent<FluentLabel>(61);
        form.AddComponentParameter(62, "Style", "padding-bottom: 4px");
        form.AddAttribute(63, "ChildContent", TextFragment("News Feed Type:"));
        form.CloseComponent();

        form.OpenComponent<FluentSelect<NewsFeedType>>(64);
        form.AddComponentParameter(65, "OptionText", (Func<NewsFeedType, string>)(x => x.ToString()));
        form.AddComponentParameter(66, "OptionValue", (Func<NewsFeedType, string>)(x => x.ToString()));
        // Items come from the enum's option values, and each option's text and value are both its
        // ToString name.
        form.AddComponentParameter(67, "Items", ExtensionsEnums.EnumAsOptions<NewsFeedType>().Select(x => x.Value));
        form.AddComponentParameter(68, "SelectedOption", Input.NewsFeedType);
        form.AddComponentParameter(69, "SelectedOptionChanged", EventCallback.Factory.Create<NewsFeedType>(this, value => Input.NewsFeedType = value));
        form.CloseComponent();

        form.OpenComponent<FluentTextArea>(70);
        form.AddComponentParameter(71, "Label", "Notes: ");
        form.AddComponentParameter(72, "Style", "width: 100%; padding-bottom: 8px");
        form.AddComponentParameter(73, "Value", Input.SubscriptionNotes);
        form.AddComponentParameter(74, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Input.SubscriptionNotes = value));
        form.AddComponentParameter(75, "ValueExpression", (Expression<Func<string>>)(() => Input.SubscriptionNotes));
        form.CloseComponent();

        form.OpenComponent<FluentGrid>(76);
        form.AddAttribute(77, "ChildContent", (RenderFragment)(grid =>
        {
            grid.OpenComponent<FluentGridItem>(0);
            grid.AddComponentParameter(1, "xs", 6);
            grid.AddAttribute(2, "ChildContent", (RenderFragment)(column =>
            {
                column.OpenComponent<FluentGrid>(0);
                column.AddAttribute(1, "ChildContent", (RenderFragment)(inner =>
                {
                    inner.OpenComponent<FluentGridItem>(0);
                    inner.AddComponentParameter(1, "xs", 12);
                    inner.AddAttribute(2, "ChildContent", (RenderFragment)(item =>
                    {
                        // Shows the button while the subscription is not the default. After the
                        // button is clicked, the next render replaces it with a label.
                        if (!Input.SubscriptionIsDefault)
                        {
                            item.OpenComponent<FluentButton>(0);
                            item.AddComponentParameter(1, "Id", "SetSubAsSystemDefault");
                            item.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SetSubsriptionDefaultOnClick));
                            item.AddAttribute(3, "ChildContent", TextFragment("Set this Subscription to System Default "));
                            item.CloseComponent();
                        }
                        else
                        {
                            item.OpenComponent<FluentLabel>(4);
                            item.AddAttribute(5, "ChildContent", TextFragment("Subscription is Current System Default"));
                            item.CloseComponent();
                        }
                    }));
                    inner.CloseComponent();

                    // The explanatory text appears only in Add mode, matching the confirmation
                    // prompt shown in SaveAsync.
                    if (Dialog.Instance.Parameters.PrimaryAction == "Add")
                    {
                        inner.OpenComponent<FluentGridItem>(3);
                        inner.AddComponentParameter(4, "xs", 12);
                        inner.AddAttribute(5, "ChildContent", (RenderFragment)(item =>
                        {
                            item.OpenComponent<FluentLabel>(0);
                            item.AddAttribute(1, "ChildContent", TextFragment("Making a subscription default will automatically let existing devices use that subscription. We recommend this if you've just subscribed to Elite Plus"));
                            item.CloseComponent();
                        }));
                        inner.CloseComponent();
                    }
                }));
                column.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<FluentGridItem>(3);
            grid.AddComponentParameter(4, "xs", 6);
            grid.AddAttribute(5, "ChildContent", (RenderFragment)(item =>
            {
                // Binds SubscriptionIsDisabled, which SaveAsync copies into the returned record.
                item.OpenComponent<FluentCheckbox>(0);
                item.AddComponentParameter(1, "Label", "Disable Updates");
                item.AddComponentParameter(2, "Value", Input.SubscriptionIsDisabled);
                item.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => Input.SubscriptionIsDisabled = value));
                item.AddComponentParameter(4, "ValueExpression", (Expression<Func<bool>>)(() => Input.SubscriptionIsDisabled));
                item.CloseComponent();
            }));
            grid.CloseComponent();
        }));
        form.CloseComponent();
    }

    /// <summary>
    /// Each item is wrapped in a region keyed by the caller's sequence, so the fixed inner numbers
    /// 0 to 5 do not clash across the four calls. An unavailable item still renders an empty xs=3
    /// grid item, so the four items always fill 4 × 3 = 12 columns.
    /// </summary>
    private static void AddStatusItem<TIcon>(RenderTreeBuilder grid, int sequence, bool available, string text, Color? iconColor = null)
        where TIcon : Icon, new()
    {
        grid.OpenRegion(sequence);
        grid.OpenComponent<FluentGridItem>(0);
        grid.AddComponentParameter(1, "xs", 3);
        grid.AddAttribute(2, "ChildContent", (RenderFragment)(item =>
        {
            if (available)
            {
                item.OpenComponent<FluentIcon<TIcon>>(0);
                // The colour is set only when one is given; otherwise the icon keeps FluentIcon's
                // default colour.
                if (iconColor.HasValue)
                {
                    item.AddComponentParameter(1, "Color", iconColor.Value);
                }
                item.AddComponentParameter(2, "Value", new TIcon());
                item.CloseComponent();
                item.AddContent(3, " ");
                item.OpenComponent<FluentLabel>(4);
                item.AddAttribute(5, "ChildContent", TextFragment(text));
                item.CloseComponent();
            }
        }));
        grid.CloseComponent();
        grid.CloseRegion();
    }
}
