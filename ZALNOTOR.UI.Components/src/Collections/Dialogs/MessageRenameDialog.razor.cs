/*
 * A dialog that renames a stored content item. On start it reads the item's path from Content,
 * strips quotes, a leading '~' and the extension, and puts the remaining name in the form model.
 * The name can then be edited in a text field. SaveAsync validates, rebuilds the file name with
 * the same prefix and extension, makes it safe and unique within the design collection, renames
 * the content and closes the dialog with Content as its result. MessageDialogMutable is a separate
 * holder whose NewMode setter notifies subscribers.
 */
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using ZenroRo.Elite.TotalClient.Abstractions.PersistenceServicesV2;
using ZenroRo.Drawing.Abstractions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using System.IO;
using System.Linq.Expressions;
using System.Text.Json;
using Icons = Microsoft.FluentUI.AspNetCore.Components.Icons;

namespace ZALNOTOR.UI.Components.Components.Collections.Dialogs;

public class MessageRenameDialog : ComponentBase, IDialogContentComponent<MessageSimpleUpdateWrapper>, IDisposable
{
  [Inject]
  private IDesignCollectionEditorServiceV2 designCollectionEditorService { get; set; } = default!;

  [Inject]
  private IDrawingServiceV2 drawingService { get; set; } = default!;

  [Inject]
  private IMediaServiceV2 mediaService { get; set; } = default!;

  [Inject]
  private IImageFormatter imageFormatter { get; set; } = default!;

  [Inject]
  private IPersistenceService persistenceService { get; set; } = default!;

  [Parameter]
  public required MessageSimpleUpdateWrapper Content { get; set; }

  /// <summary>
  /// Cascaded from the surrounding FluentDialog; supplies the header title and performs close and
  /// cancel.
  /// </summary>
  [CascadingParameter] 
  public FluentDialog Dialog { get; set; } = default!;

  /// <summary>
  /// The bare name without quotes, '~' or extension; it only seeds the form model.
  /// </summary>
  private string originalNameCore = default!;
  [SupplyParameterFromForm]
  private MessageRenameMutable Model { get; set; } = default!;

  private EditContext editContext = default!;
  private ValidationMessageStore messageStore = default!;
  /// <summary>
  /// Extension with its dot, for example ".msg"; it is appended again on save, so the text field
  /// only edits the part before it.
  /// </summary>
  private string ext = default!;

  protected override async Task OnInitializedAsync()
  {
    var trimmedPath = Content.ElitePath
      .TrimStart('"')
      .TrimEnd('"')
      .TrimStart('~');
    // Taken from the trimmed path, so a trailing quote is not read as part of the extension.
    ext = Path.GetExtension(trimmedPath);
    // Strips surrounding quotes and a leading '~', then cuts the extension using an index taken
    // from the trimmed path; TrimEnd('.') removes any trailing dot. Example: "~report.msg"
    // gives ext ".msg" and index 6, the trimmed "report.msg" cut to 6 chars is "report", and the
    // result is "report".
    originalNameCore = trimmedPath
      .Substring(0, trimmedPath.LastIndexOf(ext))
      .TrimEnd('.');

    Model = new()
    {
      NewFileName = originalNameCore,
    };
    // One EditContext is built here and handed to the EditForm, so the form and SaveAsync validate
    // the same model.
    editContext = new(Model);
    // Validate raises this event, and the handler clears old messages before each check.
    editContext.OnValidationRequested += HandleValidationRequested;
    messageStore = new(editContext);
    await base.OnInitializedAsync();
  }

  private void HandleValidationRequested(object? sender, ValidationRequestedEventArgs e)
  {
    // The null-conditional covers the store, which is assigned only after the handler is
    // subscribed.
    messageStore?.Clear();
  }

  private async Task SaveAsync()
  {
    // If validation fails, the method returns and the dialog stays open.
    if (!editContext.Validate())
      return;

    // The '~' stripped on load is restored here. Example: name "draft" with ext ".msg" gives
    // "~draft.msg" before the safe-name call.
    var newFileName1 = (persistenceService.GetSafeFileName("~" + Model.NewFileName + ext, '_'));
    // Uniqueness is checked only within the collection named by the content's design key.
    var newFileName = (await designCollectionEditorService.GetUniqueFileNameAsync(Content.Key.DesignKey.DesignCollectionUUID, newFileName1));

    // The untrimmed original ElitePath identifies the source, and the unique name is the target.
    await designCollectionEditorService.RenameContentAsync(Content.Key, Content.ElitePath, newFileName);
    // Returns the same Content object as the dialog result.
    await Dialog.CloseAsync(Content);
  }

  private async Task CancelAsync()
  {
    await Dialog.CancelAsync();
  }

  public void Dispose()
  {
  }

  /// <summary>
  /// The sequence numbers are fixed literals, and each call site must keep its own number so render
  /// diffs stay stable.
  /// </summary>
  protected override void BuildRenderTree(RenderTreeBuilder builder)
  {
    builder.OpenComponent<FluentDialogHeader>(0);
    builder.AddComponentParameter(1, "ShowDismiss", true);
    builder.AddAttribute(2, "ChildContent", new RenderFragment(header =>
    {
      header.OpenComponent<FluentStack>(3);
      header.AddComponentParameter(4, "Orientation", Orientation.Horizontal);
      header.AddAttribute(5, "ChildContent", new RenderFragment(stack =>
      {
        stack.OpenComponent<FluentIcon<Icons.Regular.Size24.Settings>>(6);
        stack.AddComponentParameter(7, "Value", new Icons.Regular.Size24.Settings());
        stack.CloseComponent();
        stack.OpenComponent<FluentLabel>(9);
        stack.AddComponentParameter(10, "Typo", Typography.PaneHeader);
        stack.AddAttribute(11, "ChildContent", new RenderFragment(label =>
        {
          label.AddContent(12, Dialog.Instance.Parameters.Title);
        }));
        stack.CloseComponent();
      }));
      header.CloseComponent();
    }));
    builder.CloseComponent();

    builder.OpenComponent<FluentDialogBody>(14);
    builder.AddAttribute(15, "ChildContent", new RenderFragment(body =>
    {
      body.OpenComponent<EditForm>(16);
      body.AddComponentParameter(17, "EditContext", editContext);
      body.AddAttribute(18, "ChildContent", new RenderFragment<EditContext>(context => form =>
      {
        // Tells the text field which model property it edits, so validation messages can be tied
        // to it.
        Expression<Func<string>> valueExpression = () => Model.NewFileName;

        form.OpenComponent<FluentTextField>(19);
        form.AddComponentParameter(20, "Label", "New Name");
        form.AddComponentParameter(21, "Value", Model.NewFileName);
        // Writes the typed value back to the model; since the callback targets this component, it
        // also triggers a re-render.
        form.AddComponentParameter(22, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { Model.NewFileName = value; }));
        form.AddComponentParameter(23, "ValueExpression", valueExpression);
        form.CloseComponent();
      }));
      body.CloseComponent();
    }));
    builder.CloseComponent();

    builder.OpenComponent<FluentDialogFooter>(25);
    builder.AddAttribute(26, "ChildContent", new RenderFragment(footer =>
    {
      footer.OpenComponent<FluentButton>(27);
      footer.AddComponentParameter(28, "Appearance", Appearance.Accent);
      footer.AddComponentParameter(29, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
      // Recomputed on each render, so Ok is disabled while the name is empty or whitespace.
      footer.AddComponentParameter(30, "Disabled", string.IsNullOrWhiteSpace(Model.NewFileName));
      footer.AddAttribute(31, "ChildContent", new RenderFragment(button =>
      {
        button.AddContent(32, "Ok");
      }));
      footer.CloseComponent();

      footer.OpenComponent<FluentButton>(34);
      footer.AddComponentParameter(35, "Appearance", Appearance.Neutral);
      footer.AddComponentParameter(36, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelAsync));
      footer.AddAttribute(37, "ChildContent", new RenderFragment(button =>
      {
        button.AddContent(38, "Cancel");
      }));
      footer.CloseComponent();
    }));
    builder.CloseComponent();
  }
}

/// <summary>
/// Mutable form state for a file replacement: a stream, a resize mode, a name and a content type.
/// </summary>
public class MessageDialogMutable
{
  public Stream NewFileStream { set; get; }

  /// <summary>
  /// Set through the field, so the initial PreserveSize value raises no event.
  /// </summary>
  private ResizeType newMode = ResizeType.PreserveSize;
  public ResizeType NewMode
  {
    get => newMode;
    set
    {
      newMode = value;
      // Fires on every assignment, even when the value is unchanged.
      OnModeChanged?.Invoke(value);
    }
  }

  public string NewFileName { get; set; }

  public string NewContentType { get; set; }

  public event Action<ResizeType>? OnModeChanged;
}
