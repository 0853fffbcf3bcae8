using System.Linq.Expressions;
using ZenroRo.Identity.Abstraction;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.FluentUI.AspNetCore.Components;
namespace ZALNOTOR.UI.Components.Components.Users;

/// <summary>
/// Blazor component for role checkboxes.
/// </summary>
public class RoleCheckboxes : ComponentBase
{
    private bool _showAdvancedInitialized;
    /// <summary>
    /// Gets or sets the selected roles.
    /// </summary>
    [Parameter]
    public List<string> SelectedRoles { get; set; } = new();

    /// <summary>
    /// Gets or sets the event callback for when the selected roles change.
    /// </summary>
    [Parameter]
    public EventCallback<List<string>> SelectedRolesChanged { get; set; }

    /// <summary>
    /// Gets or sets the roles meta data.
    /// </summary>
    private WellKnownRoleMetaData[] RolesMetaData = Array.Empty<WellKnownRoleMetaData>();

    /// <summary>
    /// Gets or sets the primary role bundle selection.
    /// </summary>
    private string PrimarySelection { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to show the advanced roles.
    /// </summary>
    private bool ShowAdvanced { get; set; } = false;

    /// <summary>
    /// Gets the primary roles excluding the "None" bundle.
    /// </summary>
    private IReadOnlyList<RoleBundle> PrimaryRoles
    {
        get
        {
            return RoleBundles.All_ExceptNone;
        }
    }

    /// <summary>
    /// "Custom" is the display value when the selected roles match no named bundle; it is not a
    /// bundle itself.
    /// </summary>
    private bool ShowCustomPrimary => PrimarySelection == "Custom";

    /// <summary>
    /// Event handler for when a role checkbox is checked or unchecked.
    /// </summary>
    /// <param name="roleName">The name of the role.</param>
    /// <param name="isVisible">A value indicating whether the role is visible.</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    protected async Task OnRoleCheckedChangedAsync(string roleName, bool isVisible)
    {
        if (isVisible)
        {
            if (!SelectedRoles.Contains(roleName)) SelectedRoles.Add(roleName);
        }
        else
        {
            SelectedRoles.Remove(roleName);
        }

        // Update the primary selection to match the current roles
        SyncPrimaryFromRoles();

        await SelectedRolesChanged.InvokeAsync(SelectedRoles);
    }

    /// <summary>
    /// Derives the radio selection from the roles: empty or null maps to the None bundle, otherwise
    /// to whatever name RoleBundles reports for the set.
    /// </summary>
    private void SyncPrimaryFromRoles()
    {
        if (SelectedRoles is null || SelectedRoles.Count == 0)
        {
            PrimarySelection = RoleBundles.None.Name;
            return;
        }

        PrimarySelection = RoleBundles.GetBundleName(SelectedRoles);
    }

    private async Task OnPrimarySelectionChangedAsync(string value)
    {
        // An empty value changes no roles; the radio is only brought back in line with the current
        // roles.
        if (string.IsNullOrWhiteSpace(value))
        {
            // Keep current selection; just normalize to computed state
            SyncPrimaryFromRoles();
            return;
        }

        // Look up the bundle by name
        var bundle = RoleBundles.All_ExceptNone.FirstOrDefault(x => x.Name == value);
        if (bundle is null)
        {
            // If some unknown value slips in, normalize to custom-or-none display
            SyncPrimaryFromRoles();
            return;
        }

        // Apply the bundle’s roles to SelectedRoles (replace entire selection)
        SelectedRoles.Clear();
        SelectedRoles.AddRange(bundle.Roles);

        // Sync and notify
        SyncPrimaryFromRoles();
        await SelectedRolesChanged.InvokeAsync(SelectedRoles);
    }

    protected override void OnParametersSet()
    {
        // Reloaded and re-sorted on every parameter set so the checkbox order follows SortOrder.
        this.RolesMetaData = WellKnownRoles.Roles.OrderBy(x => x.SortOrder).ToArray();
        this.SyncPrimaryFromRoles();

        // Only set initial value once; don’t fight user toggles afterwards
        if (!_showAdvancedInitialized)
        {
            // A user whose roles match no bundle starts with the advanced list open, since only
            // there can their roles be seen.
            this.ShowAdvanced = this.PrimarySelection == "Custom";
            _showAdvancedInitialized = true;
        }

        base.OnParametersSet();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FluentStack>(0);
        builder.AddComponentParameter(1, "Orientation", Orientation.Vertical);
        builder.AddComponentParameter(2, "Style", "width:100%");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(stack =>
        {
            stack.OpenComponent<FluentLabel>(4);
            stack.AddComponentParameter(5, "Typo", Typography.H5);
            stack.AddAttribute(6, "ChildContent", (RenderFragment)(label => label.AddContent(7, "Primary Roles")));
            stack.CloseComponent();
            stack.AddMarkupContent(8, "\r\n    ");

            // Two-way bound to PrimarySelection; changes go through OnPrimarySelectionChangedAsync
            // rather than assigning directly.
            stack.OpenComponent<FluentRadioGroup<string>>(9);
            stack.AddComponentParameter(10, "Orientation", (Orientation?)Orientation.Vertical);
            stack.AddComponentParameter(11, "Value", PrimarySelection);
            stack.AddComponentParameter(12, "ValueChanged",
                EventCallback.Factory.Create<string>(this, new Func<string, Task>(OnPrimarySelectionChangedAsync)));
            stack.AddComponentParameter(13, "ValueExpression", (Expression<Func<string>>)(() => PrimarySelection));
            stack.AddAttribute(14, "ChildContent", (RenderFragment)RenderPrimaryRadios);
            stack.CloseComponent();
            stack.AddMarkupContent(15, "\r\n\r\n    ");

            stack.OpenComponent<FluentAccordion>(16);
            stack.AddComponentParameter(17, "Style", "width:100%");
            stack.AddAttribute(18, "ChildContent", (RenderFragment)(accordion =>
            {
                accordion.OpenComponent<FluentAccordionItem>(19);
                accordion.AddComponentParameter(20, "Id", "advanced");
                accordion.AddComponentParameter(21, "Heading", "Advanced Roles");
                accordion.AddComponentParameter(22, "Style", "width:100%");
                accordion.AddComponentParameter(23, "Expanded", ShowAdvanced);
                accordion.AddAttribute(24, "ChildContent", (RenderFragment)RenderAdvancedRoles);
                accordion.CloseComponent();
            }));
            stack.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Lists every bundle except None, then Custom only while the roles match no bundle, then a
    /// hidden None radio.
    /// </summary>
    private void RenderPrimaryRadios(RenderTreeBuilder builder)
    {
        foreach (var preset in PrimaryRoles)
        {
            // All bundle radios share sequence 0 inside the loop; the renderer diffs them by
            // position.
            builder.OpenComponent<FluentRadio<string>>(0);
            builder.AddComponentParameter(1, "Value", preset.Name);
            builder.AddAttribute(2, "ChildContent",
                (RenderFragment)(content => RenderNameAndDescription(content, preset.Name, preset.Description)));
            builder.CloseComponent();
        }

        if (ShowCustomPrimary)
        {
            builder.OpenComponent<FluentRadio<string>>(3);
            builder.AddComponentParameter(4, "Value", "Custom");
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<FluentLabel>(6);
                content.AddComponentParameter(7, "Typo", Typography.Subject);
                content.AddAttribute(8, "ChildContent", (RenderFragment)(label => label.AddMarkupContent(9, "<b>Custom</b>")));
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }

        // Hidden option so that "no roles" can be represented as a selection
        builder.OpenComponent<FluentRadio<string>>(10);
        builder.AddComponentParameter(11, "Value", RoleBundles.None.Name);
        // Hidden, removed from layout, unclickable and skipped by tab and screen readers, so it
        // can be selected only through the bound value.
        builder.AddAttribute(12, "Style", "visibility:hidden; position:absolute; pointer-events:none;");
        builder.AddAttribute(13, "aria-hidden", "true");
        builder.AddAttribute(14, "tabindex", "-1");
        builder.AddAttribute(15, "ChildContent", (RenderFragment)(content => content.AddContent(16, "None")));
        builder.CloseComponent();
    }

    private void RenderAdvancedRoles(RenderTreeBuilder builder)
    {
        foreach (var role in RolesMetaData)
        {
            builder.AddMarkupContent(0, "<br>");
            // A null role list shows every box unchecked instead of throwing.
            bool isChecked = SelectedRoles?.Contains(role.Name) ?? false;
            builder.OpenComponent<FluentCheckbox>(1);
            builder.AddComponentParameter(2, "Value", isChecked);
            // The lambda captures this iteration's role, so each checkbox toggles its own role
            // name.
            builder.AddComponentParameter(3, "ValueChanged",
                EventCallback.Factory.Create<bool>(this, new Func<bool, Task>(value => OnRoleCheckedChangedAsync(role.Name, value))));
            // Points at the local copy so validation gets an expression; the value changes only
            // through ValueChanged.
            builder.AddComponentParameter(4, "ValueExpression", (Expression<Func<bool>>)(() => isChecked));
            builder.AddAttribute(5, "ChildContent",
                (RenderFragment)(content => RenderNameAndDescription(content, role.Name, role.Description)));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Renders a bold name label followed by a body-text description label.
    /// </summary>
    private static void RenderNameAndDescription(RenderTreeBuilder builder, string name, string description)
    {
        builder.OpenComponent<FluentLabel>(0);
        builder.AddComponentParameter(1, "Typo", Typography.Subject);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(label =>
        {
            label.OpenElement(3, "b");
            label.AddContent(4, name);
            label.CloseElement();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(5, "\r\n                ");
        builder.OpenComponent<FluentLabel>(6);
        builder.AddComponentParameter(7, "Typo", Typography.Body);
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(label => label.AddContent(9, description)));
        builder.CloseComponent();
    }
}
