/*
 * Shows a dialog for editing a design collection's name, code and design notes. Each text field
 * binds directly to a property of the Content object, so edits land on it as the user types. A
 * DataAnnotationsValidator attached to the shared EditContext checks that object against its
 * annotations. A validation summary lists errors, and the Save button is disabled while validation
 * fails. Save closes the dialog with that same Content instance as the result, while Cancel closes
 * it without a result, and nothing here reverts edits already written into Content.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;

using System.Threading.Tasks;
using Icons = Microsoft.FluentUI.AspNetCore.Components.Icons;

namespace ZALNOTOR.UI.Components.Components.Collections.Dialogs
{
    public class CollectionEditDialog : ComponentBase, IDialogContentComponent<CollectionDetailDTO>
    {
        /// <summary>
        /// Created in OnInitialized over Content. It is shared by the EditForm, its validator and
        /// summary, and the Save button's Disabled check. Render code dereferences it with !, so it
        /// must exist before the first render.
        /// </summary>
        private EditContext? _editContext;

        /// <summary>
        /// Cascaded by the FluentUI dialog host; it provides the header title and the close and
        /// cancel calls.
        /// </summary>
        [CascadingParameter]
        public FluentDialog Dialog { get; set; } = default!;

        /// <summary>
        /// Object under edit. The form fields read from and write to it directly, and Save returns
        /// it unchanged as a reference.
        /// </summary>
        [Parameter]
        public CollectionDetailDTO Content { get; set; } = default!;

        /// <summary>
        /// Lays out a header with icon and title, a form body, and a footer with Save and Cancel.
        /// In the body, a row of labels sits above a row of fields, with both rows split 75% and
        /// 25%, so "Name" sits over the name field and "Code" over the code field.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<FluentDialogHeader>(0);
            builder.AddComponentParameter(1, "ShowDismiss", (bool?)true);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(header =>
            {
                header.OpenComponent<FluentStack>(3);
                header.AddComponentParameter(4, "VerticalAlignment", VerticalAlignment.Center);
                header.AddAttribute(5, "ChildContent", (RenderFragment)(stack =>
                {
                    stack.OpenComponent<FluentIcon<Icons.Regular.Size24.WindowApps>>(6);
                    stack.AddComponentParameter(7, "Value", new Icons.Regular.Size24.WindowApps());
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
                body.AddComponentParameter(17, "EditContext", _editContext);
                body.AddComponentParameter(18, "FormName", "floor_message");
                body.AddAttribute(19, "ChildContent", (RenderFragment<EditContext>)(context => form =>
                {
                    // Hooks the data-annotation rules of Content's type into the EditContext.
                    // Without it, Validate would report no annotation errors and Save would not be
                    // disabled by them.
                    form.OpenComponent<DataAnnotationsValidator>(20);
                    form.CloseComponent();

                    // Label row; its widths and padding match the field row below so each label
                    // lines up with its field.
                    form.OpenElement(22, "div");
                    form.AddAttribute(23, "style", "display: flex; width: 100%");
                    form.OpenComponent<FluentLabel>(24);
                    form.AddComponentParameter(25, "Style", "width: 75%");
                    form.AddAttribute(26, "ChildContent", (RenderFragment)(label =>
                    {
                        label.AddContent(27, "Name: ");
                    }));
                    form.CloseComponent();
                    form.OpenComponent<FluentLabel>(29);
                    form.AddComponentParameter(30, "Style", "width: 25%; padding-left: 5px");
                    form.AddAttribute(31, "ChildContent", (RenderFragment)(label =>
                    {
                        label.AddContent(32, "Code: ");
                    }));
                    form.CloseComponent();
                    form.CloseElement();

                    // Field row with the same 75/25 split and 5px left padding on the second
                    // column as the label row.
                    form.OpenElement(34, "div");
                    form.AddAttribute(35, "style", "display: flex; width: 100%");
                    form.OpenComponent<FluentTextField>(36);
                    form.AddComponentParameter(37, "Style", "width: 75%;");
                    form.AddComponentParameter(38, "Value", Content.Name);
                    // Writes each change straight into Content.Name, so Content always holds the
                    // latest text.
                    form.AddComponentParameter(39, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => Content.Name = value));
                    // Gives the field and validator the FieldIdentifier for Content.Name, so
                    // messages for that property attach to this input.
                    form.AddComponentParameter(40, "ValueExpression", (System.Linq.Expressions.Expression<System.Func<string>>)(() => Content.Name));
                    form.CloseComponent();

                    form.OpenComponent<FluentTextField>(42);
                    form.AddComponentParameter(43, "Style", "width: 25%; padding-left: 5px");
                    form.AddComponentParameter(44, "Value", Content.Code);
                    form.AddComponentParameter(45, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => Content.Code = value));
                    form.AddComponentParameter(46, "ValueExpression", (System.Linq.Expressions.Expression<System.Func<string>>)(() => Content.Code));
                    form.CloseComponent();
                    form.CloseElement();

                    form.OpenComponent<FluentTextArea>(48);
                    form.AddComponentParameter(49, "Style", "width: 100%;");
                    form.AddComponentParameter(50, "Label", "Design Notes:");
                    form.AddComponentParameter(51, "Value", Content.Notes);
                    form.AddComponentParameter(52, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => Content.Notes = value));
                    form.AddComponentParameter(53, "ValueExpression", (System.Linq.Expressions.Expression<System.Func<string>>)(() => Content.Notes));
                    form.CloseComponent();
                    // Adds spacing between the notes area and the error summary.
                    form.AddMarkupContent(54, "<br>");

                    form.OpenElement(55, "div");
                    form.AddAttribute(56, "style", "color: var(--error);");
                    // Lists every validation message currently held by the EditContext, inside a
                    // div that uses the error colour.
                    form.OpenComponent<FluentValidationSummary>(57);
                    form.CloseComponent();
                    form.CloseElement();
                }));
                body.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<FluentDialogFooter>(59);
            builder.AddAttribute(60, "ChildContent", (RenderFragment)(footer =>
            {
                footer.OpenComponent<FluentButton>(61);
                footer.AddComponentParameter(62, "Appearance", (Appearance?)Appearance.Accent);
                // Recomputed on every render. Calling Validate here also refreshes the messages
                // that the summary shows.
                footer.AddComponentParameter(63, "Disabled", !_editContext!.Validate());
                footer.AddComponentParameter(64, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
                footer.AddAttribute(65, "ChildContent", (RenderFragment)(button =>
                {
                    button.AddContent(66, "Save");
                }));
                footer.CloseComponent();

                footer.OpenComponent<FluentButton>(68);
                footer.AddComponentParameter(69, "Appearance", (Appearance?)Appearance.Neutral);
                footer.AddComponentParameter(70, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelAsync));
                footer.AddAttribute(71, "ChildContent", (RenderFragment)(button =>
                {
                    button.AddContent(72, "Cancel");
                }));
                footer.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Runs before the first render, so _editContext is never null when BuildRenderTree
        /// dereferences it.
        /// </summary>
        protected override void OnInitialized()
        {
            _editContext = new(Content);
        }

        /// <summary>
        /// Validates again instead of trusting the button state from the last render. If it is
        /// invalid, the dialog stays open and the summary shows why.
        /// </summary>
        async Task SaveAsync()
        {
            if (_editContext!.Validate())
            {
                await Dialog.CloseAsync(Content);
            }
        }

        /// <summary>
        /// Closes the dialog as cancelled without returning Content. Edits already typed remain on
        /// the object.
        /// </summary>
        async Task CancelAsync()
        {
            await Dialog.CancelAsync();
        }
    }
}
