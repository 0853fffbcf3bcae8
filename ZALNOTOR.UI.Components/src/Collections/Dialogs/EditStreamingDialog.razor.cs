
/*
 * Shows a dialog for replacing a stream address: initialisation copies the address from Content
 * into a form model, builds an EditContext over it and hooks a handler that adds URL and scheme
 * errors whenever validation is requested. The render tree draws a titled header, a form with one
 * text field bound to the model, and Ok and Cancel buttons. Ok validates and, only if the form is
 * valid, closes the dialog with a copy of Content carrying the new address; Cancel closes it
 * without one.
 */
using ZenroRo.Drawing.Abstractions;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using ZenroRo.Elite.TotalClient.Abstractions.PersistenceServicesV2;
using ZenroRo.FluentUI.Common;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.FluentUI.AspNetCore.Components;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;

using SettingsIcon = Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24.Settings;

namespace ZALNOTOR.UI.Components.Components.Collections.Dialogs;

public class EditStreamingDialog : ComponentBase, IDialogContentComponent<MessageSimpleUpdateWrapper>, IDisposable
{   
    #region Injected Properties
    [Inject] private IDesignCollectionEditorServiceV2 designCollectionEditorService { get; set; } = null!;
    [Inject] private IDrawingServiceV2 drawingService { get; set; } = null!;
    [Inject] private IMediaServiceV2 mediaService { get; set; } = null!;
    [Inject] private IImageFormatter imageFormatter { get; set; } = null!;
    [Inject] private IPersistenceService persistenceService { get; set; } = null!;
    #endregion

    #region Parameters
    [Parameter]
    public required MessageSimpleUpdateWrapper Content { get; set; }
    #endregion

    [CascadingParameter]
    public FluentDialog Dialog { get; set; } = default!;

    private EditContext editContext = null!;
    private ValidationMessageStore messageStore = null!;

    [SupplyParameterFromForm]
    private EditStreamingMutable Model { get; set; } = null!;

    /// <summary>
    /// This must run before the first render, because BuildRenderTree hands editContext to the
    /// EditForm and reads Model; the form edits this copy, so Content is untouched until Ok.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        Model = new()
        {
            NewStreamingPath = Content.ElitePath
        };

        editContext = new(Model);
        // Subscribing here lets Validate in SaveAsync run HandleValidationRequested alongside the
        // Required check, and the message store is tied to the same context so its messages count
        // toward the result.
        editContext.OnValidationRequested += HandleValidationRequested;
        messageStore = new(editContext);

        await base.OnInitializedAsync();
    }

    private readonly string[] validschemes = ["rtmp", "rtsp", "hls", "http", "https"];
    private void HandleValidationRequested(object? sender, ValidationRequestedEventArgs e)
    {
        messageStore?.Clear();

        if (Uri.TryCreate(Model.NewStreamingPath, UriKind.Absolute, out Uri? uri))
        {
            if (!validschemes.Contains(uri.Scheme))
            {
                messageStore?.Add(() => Model.NewStreamingPath, "Streaming only supports RTSP, RTMP, and HLS");
            }
        }
        else
        {
            messageStore?.Add(() => Model.NewStreamingPath, "Streaming must be a valid URL");
        }
    }

    private async Task SaveAsync()
    {
        // Returns false if any message exists, whether from this handler or from Required, so an
        // invalid entry keeps the dialog open with its messages shown.
        var valid = editContext.Validate();
        if (!valid)
        {
            return;
        }

        // The with-expression builds a new wrapper with only ElitePath replaced, and that copy
        // becomes the dialog's result.
        await Dialog.CloseAsync<MessageSimpleUpdateWrapper>(Content with { ElitePath = Model.NewStreamingPath });
    }

    private async Task CancelAsync()
    {
        await Dialog.CancelAsync();
    }

    public void Dispose()
    {
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals so the renderer can match elements between renders.
        builder.OpenComponent<FluentDialogHeader>(0);
        builder.AddComponentParameter(1, "ShowDismiss", (bool?)true);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(header =>
        {
            header.OpenComponent<FluentStack>(3);
            header.AddComponentParameter(4, "Orientation", Orientation.Horizontal);
            header.AddAttribute(5, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<FluentIcon<SettingsIcon>>(6);
                stack.AddComponentParameter(7, "Value", new SettingsIcon());
                stack.CloseComponent();

                stack.OpenComponent<FluentLabel>(9);
                stack.AddComponentParameter(10, "Typo", Typography.PaneHeader);
                stack.AddAttribute(11, "ChildContent", (RenderFragment)(label =>
                {
                    label.AddContent(12, Dialog.Instance.Parameters.Title);
                }));
                stack.CloseComponent();
            }));
            header.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<FluentDialogBody>(14);
        builder.AddAttribute(15, "ChildContent", (RenderFragment)(body =>
        {
            body.OpenComponent<EditForm>(16);
            body.AddComponentParameter(17, "EditContext", editContext);
            body.AddAttribute(18, "ChildContent", (RenderFragment<EditContext>)(context => form =>
            {
                form.OpenComponent<DataAnnotationsValidator>(19);
                form.CloseComponent();

                form.OpenComponent<FluentValidationSummary>(21);
                form.CloseComponent();

                form.OpenComponent<FluentTextField>(23);
                form.AddComponentParameter(24, "Label", "New Stream");
                form.AddComponentParameter(25, "Value", Model.NewStreamingPath);
                // The callback's receiver is this component, so after each change it re-renders
                // and the Ok button's Disabled state is recomputed.
                form.AddComponentParameter(26, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Model.NewStreamingPath = value));
                // This expression and the For expression below name the same field as the lambdas
                // in HandleValidationRequested, so messages added there appear under this text
                // box.
                form.AddComponentParameter(27, "ValueExpression", (Expression<Func<string>>)(() => Model.NewStreamingPath));
                form.CloseComponent();

                form.OpenComponent<FluentValidationMessage<string>>(29);
                form.AddComponentParameter(30, "For", (Expression<Func<string>>)(() => Model.NewStreamingPath));
                form.CloseComponent();
            }));
            body.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<FluentDialogFooter>(32);
        builder.AddAttribute(33, "ChildContent", (RenderFragment)(footer =>
        {
            footer.OpenComponent<FluentButton>(34);
            footer.AddComponentParameter(35, "Appearance", (Appearance?)Appearance.Accent);
            footer.AddComponentParameter(36, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
            // Evaluated on each render, so Ok stays disabled while the address is empty or
            // whitespace.
            footer.AddComponentParameter(37, "Disabled", string.IsNullOrWhiteSpace(Model.NewStreamingPath));
            footer.AddAttribute(38, "ChildContent", (RenderFragment)(text => text.AddContent(39, "Ok")));
            footer.CloseComponent();

            footer.OpenComponent<FluentButton>(41);
            footer.AddComponentParameter(42, "Appearance", (Appearance?)Appearance.Neutral);
            footer.AddComponentParameter(43, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelAsync));
            footer.AddAttribute(44, "ChildContent", (RenderFragment)(text => text.AddContent(45, "Cancel")));
            footer.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
#region Mutatable Model

/// <summary>
/// Represents an intermediate object (form model) to be used with EditForm so the component can provide validations.
/// 
/// This object is updated with user's values via two-way binding. 
/// This object is only used within this EditStreamingDialog.
/// </summary>
public class EditStreamingMutable
{
    /// <summary>
    /// RequiredAttribute also rejects empty and whitespace-only strings by default, so this message
    /// appears for them as well as for null.
    /// </summary>
    [Required(ErrorMessage = "A Streaming Path is required")]
    public string NewStreamingPath { get; set; } = null!;
}
#endregion
