/*
 * Shows the columns of a column layout manager as a drag-sortable list, so the user can reorder
 * columns and toggle each column's visibility. On every parameter set it reads the manager's
 * columns into two arrays. One feeds the rendered items and the other is a working copy used for
 * reordering. A drag reorders the working copy and sends the whole new order to the manager. An
 * eye button sends the manager a copy of one column with its visibility flipped. Both paths then
 * raise OnChange so the parent can react.
 */
using ZenroRo.FluentUI.Common.DataGrid.ColumnLayouts;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using System.ComponentModel.DataAnnotations;

namespace ZenroRo.FluentUI.Common.DataGrid.ColumnLayouts;

public class CESortableList : ComponentBase
{
    [Parameter][Required] required public IColumnLayoutManager ColumnLayoutManger { get; set; }
    /// <summary>
    /// Raised with no payload after each visibility toggle and after each reorder that actually
    /// moves an item.
    /// </summary>
    [Parameter] public EventCallback OnChange { get; set; }


    /// <summary>
    /// Source of the rendered items; SortList never modifies it, only the working copy.
    /// </summary>
    private ColumnDTO[] ColumnLayoutsInitial { get; set; } = [];
    /// <summary>
    /// The array that drag indexes are applied to, so it must hold the order as it stands after
    /// earlier drags.
    /// </summary>
    private ColumnDTO[] ColumnLayoutsWorkingCopy
    { get; set; } = [];


    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<global::Microsoft.FluentUI.AspNetCore.Components.FluentSortableList<ColumnDTO>>(0);
        __builder.AddComponentParameter(1, "Id", (object?)"dragHandles");
        __builder.AddComponentParameter(2, "Sort", (object?)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
        __builder.AddComponentParameter(3, "Handle", (object?)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
        __builder.AddComponentParameter(4, "Items", (object?)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Collections.Generic.IEnumerable<ColumnDTO>>(ColumnLayoutsInitial));
        __builder.AddComponentParameter(5, "OnUpdate", (object?)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.FluentUI.AspNetCore.Components.FluentSortableListEventArgs>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.FluentUI.AspNetCore.Components.FluentSortableListEventArgs>(this, SortList)));
        __builder.AddAttribute(6, "ItemTemplate", (global::Microsoft.AspNetCore.Components.RenderFragment<ColumnDTO>)((item) => (__builder2) =>
        {
            __builder2.OpenElement(7, "div");
            // This class marks the grab area used as the drag handle, since Handle is set to true.
            __builder2.AddAttribute(8, "class", "sortable-grab");
            __builder2.OpenComponent<global::Microsoft.FluentUI.AspNetCore.Components.FluentIcon<global::Microsoft.FluentUI.AspNetCore.Components.Icon>>(9); __builder2.AddComponentParameter(10, "Value", new global::Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size20.ArrowSort()); __builder2.CloseComponent();
            __builder2.CloseElement();
            __builder2.AddMarkupContent(11, "\r\n        ");
            __builder2.OpenElement(12, "div");
            __builder2.AddAttribute(13, "class", "sortable-item-content");
            __builder2.AddAttribute(14, "style", "flex-grow: 1; display: flex;");
            __builder2.OpenComponent<global::Microsoft.FluentUI.AspNetCore.Components.FluentButton>(15);
            // Columns flagged ForceVisible get a disabled toggle, so their visibility cannot be
            // changed from here.
            __builder2.AddComponentParameter(16, "Disabled", (object?)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(item.ForceVisible));
            __builder2.AddComponentParameter(17, "IconEnd", (object?)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.FluentUI.AspNetCore.Components.Icon>(item.Visible
                ? new global::Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size20.Eye()
                : new global::Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size20.EyeOff()));
            // The lambda captures the row's item, so each button flips the column it was rendered
            // for.
            __builder2.AddComponentParameter(18, "OnClick", (object?)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, (x) => ChangeVisibility(x, item))));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(19, "\r\n            ");
            __builder2.OpenComponent<global::Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(20);
            __builder2.AddComponentParameter(21, "Style", (object?)"padding-left: 8px; align-content: center");
            __builder2.AddAttribute(22, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
            {
                __builder3.AddContent(23, item.FriendlyColumnName);
            }
            ));
            __builder2.CloseComponent();
            __builder2.CloseElement();
        }
        ));
        __builder.CloseComponent();
    }


    protected override void OnParametersSet()
    {
        // With no manager, both arrays keep their previous values, which start out empty.
        if (ColumnLayoutManger != null)
        {
            // Both arrays are reloaded from the manager on every parameter set, so any order held
            // in the working copy is replaced by the manager's current order.
            ColumnLayoutsInitial = ColumnLayoutManger.GetColumns();
            ColumnLayoutsWorkingCopy = ColumnLayoutManger.GetColumns();
        }

        base.OnParametersSet();
    }





    protected async Task ChangeVisibility(MouseEventArgs args, ColumnDTO columnDTO)
    {
        if (columnDTO == null)
        { throw new ArgumentNullException(nameof(columnDTO)); }
    
        ArgumentNullException.ThrowIfNull(ColumnLayoutManger,nameof(ColumnLayoutManger));

        // The with expression builds a modified copy of the record, leaving the rendered item
        // untouched, and only that single column is upserted.
        ColumnDTO newvisible = columnDTO with { Visible = !columnDTO.Visible };
        ColumnLayoutManger.UpsertColumnLayouts([newvisible]);
    
        // The re-render is requested before OnChange runs, so this component updates even if the
        // parent's handler takes time.
        await InvokeAsync(StateHasChanged);
        await OnChange.InvokeAsync();
    }

    async Task SortList(FluentSortableListEventArgs args)
    {
        ArgumentNullException.ThrowIfNull(ColumnLayoutManger, nameof(ColumnLayoutManger));

        // A null event or a drop at the same index changes nothing, so the manager is not called
        // and OnChange is not raised.
        if (args == null || args.OldIndex == args.NewIndex) { return; }

        // Reorders by removing and reinserting. For [A, B, C] with OldIndex 0 and NewIndex 2,
        // removal gives [B, C], and inserting at 2 gives [B, C, A].
        var oBlocks = ColumnLayoutsWorkingCopy.ToList();
        var item = oBlocks[args.OldIndex];
        oBlocks.RemoveAt(args.OldIndex);
        oBlocks.Insert(args.NewIndex, item);
        ColumnLayoutsWorkingCopy = oBlocks.ToArray();
        // The full reordered array is passed, not just the moved column.
        ColumnLayoutManger.UpdateColumnOrder(ColumnLayoutsWorkingCopy);
        
        await OnChange.InvokeAsync();
    }

}
