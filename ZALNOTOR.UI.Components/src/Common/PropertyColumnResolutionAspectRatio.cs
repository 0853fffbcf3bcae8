/*
 * Provides a data grid column that shows each row's resolution as its aspect-ratio text. Each time
 * parameters are set, it compiles the Property expression once for cell rendering and builds a
 * default ascending sort. That sort uses the supplied Comparer if there is one, and otherwise
 * InternalComparer, which orders by numeric width/height. A SortBy set from outside replaces this
 * default.
 */
using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.FluentUI.AspNetCore.Components;
using System.Linq.Expressions;

namespace ZALNOTOR.UI.Components.Components.Common;

public class PropertyColumnResolutionAspectRatio<TGridItem> : PropertyColumn<TGridItem, ResolutionDTOV2>
{
    private IGridSort<TGridItem>? _customSortBy;

    private GridSort<TGridItem>? _sortBuilder;

    private InternalComparer internalComparer;

    private Func<TGridItem, ResolutionDTOV2> compiledPropertyExpression = null!;

    protected override Task OnParametersSetAsync()
    {
        internalComparer = new InternalComparer();

        // Rebuilt on every parameter set, so a Comparer or Property that changes later is picked
        // up.
        _sortBuilder = this.Comparer != null ? GridSort<TGridItem>.ByAscending(this.Property, this.Comparer) :
            GridSort<TGridItem>.ByAscending(this.Property, internalComparer);

        // Compiled here so that CellContent and RawCellContent reuse one delegate instead of
        // compiling per cell.
        compiledPropertyExpression = Property.Compile();

        return base.OnParametersSetAsync();
    }

    [Parameter]
    public string AlternateTextWhenNull { get; set; } = "n/a";

    [Parameter]
    public override IGridSort<TGridItem>? SortBy
    {
        // An explicitly assigned SortBy wins; otherwise the sort built in OnParametersSetAsync is
        // used.
        get { return _customSortBy ?? _sortBuilder; }
        set { _customSortBy = value; }
    }


    private string GetDisplay(ResolutionDTOV2 item)
    {
        // A null resolution shows AlternateTextWhenNull, while a resolution with a null
        // AspectRatio shows an empty string.
        return item == null ? AlternateTextWhenNull : item.AspectRatio ?? string.Empty;
    }

    protected override void CellContent(RenderTreeBuilder builder, TGridItem item)
    {
        var cv = compiledPropertyExpression.Invoke(item);
        var strcv = GetDisplay(cv);
        builder.AddContent(0, strcv!);
    }

    /// <summary>
    /// Goes through the same GetDisplay as CellContent, so the raw value matches the rendered text.
    /// </summary>
    protected override string? RawCellContent(TGridItem item)
    {
        var cv = compiledPropertyExpression.Invoke(item);
        return GetDisplay(cv);
    }

    public class InternalComparer : IComparer<ResolutionDTOV2>
    {
        /// <summary>
        /// Nulls sort first, and a zero-width x is placed before y. Otherwise width/height ratios
        /// are compared: 1920x1080 (about 1.78) against 1080x1920 (0.5625) returns 1.
        /// </summary>
        public int Compare(ResolutionDTOV2? x, ResolutionDTOV2? y)
        {
            if (x == null && y == null) return 0;
            if (x == null) return -1;
            if (y == null) return 1;
            if ((x as ResolutionDTOV2)?.Width == 0) return -1;
            if ((y as ResolutionDTOV2)?.Width == 0) return 1;

            var lv = (double)x.Width / x.Height;
            var rv = (double)y.Width / y.Height;

            return lv.CompareTo(rv);
        }
    }
}
