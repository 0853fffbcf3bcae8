using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.FluentUI.AspNetCore.Components;
using System.Linq.Expressions;

namespace ZALNOTOR.UI.Components.Components.Common;

/// <summary>
/// Grid column that shows a resolution as its orientation and, unless a Comparer is given, sorts by
/// orientation.
/// </summary>
public class PropertyColumnResolutionOrientation<TGridItem> : PropertyColumn<TGridItem, ResolutionDTOV2>
{
    /// <summary>
    /// Custom comparer to sort by the Orientation in a logical order.
    /// </summary>
    public class InternalComparer : IComparer<ResolutionDTOV2>
    {
        public int Compare(ResolutionDTOV2? x, ResolutionDTOV2? y)
        {
            // Nulls sort before any resolution, and two nulls are equal, so rows without a
            // resolution group at the top of an ascending sort.
            if (x is null && y is null)
                return 0;
            if (x is null)
                return -1;
            if (y is null)
                return 1;

            // Orders by the Orientation value's own CompareTo, so the sort order follows that
            // type, not the displayed text.
            return x.Orientation.CompareTo(y.Orientation);
        }
    }

    /// <summary>
    /// Parameter to set the text when the property is null
    /// </summary>
    [Parameter]
    public string AlternateTextWhenNull { get; set; } = "n/a";

    private IGridSort<TGridItem>? _customSortBy;
    private GridSort<TGridItem>? _sortBuilder;

    private InternalComparer? internalComparer;

    private Func<TGridItem, ResolutionDTOV2>? compiledPropertyExpression;

    protected override Task OnParametersSetAsync()
    {
        // Rebuilt on every parameter set so the sort always tracks the current Property and
        // Comparer.
        internalComparer = new InternalComparer();

        // A caller-supplied Comparer takes precedence over the built-in orientation comparer.
        _sortBuilder = Comparer is null
            ? GridSort<TGridItem>.ByAscending(Property, internalComparer)
            : GridSort<TGridItem>.ByAscending(Property, Comparer);

        // Compiled once per parameter set so cell rendering does not compile the expression for
        // every row.
        compiledPropertyExpression = Property.Compile();

        return base.OnParametersSetAsync();
    }

    /// <summary>
    /// Gets or sets the grid sort; falls back to the sort built from the comparer.
    /// </summary>
    [Parameter]
    public override IGridSort<TGridItem>? SortBy
    {
        // An explicitly assigned SortBy wins; the built sort is used only while none has been set.
        get => _customSortBy ?? _sortBuilder;
        set => _customSortBy = value;
    }

    /// <summary>
    /// Gets the text shown for the resolution.
    /// </summary>
    private string GetDisplay(ResolutionDTOV2 item)
    {
        if (item != null)
        {
            return $"{item.Orientation}";
        }

        // Shown for rows whose property is null, which keeps null cells from rendering empty.
        return AlternateTextWhenNull;
    }

    protected override void CellContent(RenderTreeBuilder builder, TGridItem item)
    {
        // Retrieve the property value
        var propertyValue = compiledPropertyExpression!(item);
        var displayValue = GetDisplay(propertyValue);
        // Render the property value
        builder.AddContent(0, displayValue);
    }

    /// <summary>
    /// Uses the same text as the rendered cell, so plain-text output and the display always agree.
    /// </summary>
    protected override string RawCellContent(TGridItem item)
    {
        var propertyValue = compiledPropertyExpression!(item);
        return GetDisplay(propertyValue);
    }
}
