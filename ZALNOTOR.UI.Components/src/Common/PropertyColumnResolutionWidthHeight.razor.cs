using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.FluentUI.AspNetCore.Components;
using System.Linq.Expressions;

namespace ZALNOTOR.UI.Components.Components.Common;

/// <summary>
/// Grid column that shows a resolution as "WidthxHeight" and, unless a Comparer is given, sorts by
/// pixel area.
/// </summary>
public class PropertyColumnResolutionWidthHeight<TGridItem> : PropertyColumn<TGridItem, ResolutionDTOV2>
{
    /// <summary>
    /// Custom comparer to sort by the width and height in a logical order.
    /// </summary>
    public class InternalComparer : IComparer<ResolutionDTOV2>
    {
        public int Compare(ResolutionDTOV2? x, ResolutionDTOV2? y)
        {
            // Nulls sort before any resolution, and two nulls are equal, so empty rows group at
            // the top of an ascending sort.
            if (x is null && y is null)
                return 0;
            if (x is null)
                return -1;
            if (y is null)
                return 1;

            // Compares by area, so 1920x1080 (2073600) sorts above 1280x1024 (1310720), and
            // 1080x1920 ties with 1920x1080.
            var area1 = x.Width * x.Height;
            var area2 = y.Width * y.Height;

            return area1.CompareTo(area2);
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

        // A caller-supplied Comparer takes precedence over the built-in area comparer.
        _sortBuilder = Comparer is null
            ? GridSort<TGridItem>.ByAscending(Property, internalComparer)
            : GridSort<TGridItem>.ByAscending(Property, Comparer);

        // Compiled once per parameter set rather than once per rendered cell.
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
            // For example, width 1920 and height 1080 display as "1920x1080".
            return $"{item.Width}x{item.Height}";
        }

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
