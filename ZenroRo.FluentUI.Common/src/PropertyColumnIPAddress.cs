/*
 * Defines a data grid column for string properties that, by default, sorts with an IP address
 * comparer and can render each cell as a secure anchor. On each parameter set it builds the
 * default sort and compiles the Property expression and the optional HrefProperty expression.
 * CellContent and RawCellContent then call these compiled delegates for every row. Null values are
 * shown as AlternateTextWhenNull.
 */
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components;

using Microsoft.FluentUI.AspNetCore.Components;
using System.Linq.Expressions;

namespace ZenroRo.FluentUI.Common
{
    public class PropertyColumnIPAddress<TGridItem> : PropertyColumn<TGridItem, string>
    {

        public PropertyColumnIPAddress() { }

        [Parameter]
        public string AlternateTextWhenNull { get; set; } = "n/a";

        [Parameter]
        public Expression<Func<TGridItem, string>>? HrefProperty { get; set; }

        /// <summary>
        /// Passed unchanged to each FluentSecureAnchor this column renders.
        /// </summary>
        [Parameter]
        public string? Policy { get; set; }

        private Func<TGridItem, string> compiledPropertyExpression;
        private Func<TGridItem, string> compiledPropertyExpressionURL { get; set; }

        private IGridSort<TGridItem> _customSortBy;

        private GridSort<TGridItem> _sortBuilder;

        private IPAddressComparer iPAddressComparer;

        protected override Task OnParametersSetAsync()
        {
            iPAddressComparer = new IPAddressComparer();

            // A caller-supplied Comparer takes precedence; otherwise the column sorts ascending
            // with the IP address comparer.
            _sortBuilder = this.Comparer != null
                ? GridSort<TGridItem>.ByAscending(this.Property, this.Comparer)
                : GridSort<TGridItem>.ByAscending(this.Property, iPAddressComparer);

            // Compiled once per parameter set rather than once per cell, since CellContent and
            // RawCellContent call it for every row.
            compiledPropertyExpression = Property.Compile();

            if (HrefProperty != null)
            {
                compiledPropertyExpressionURL = HrefProperty?.Compile();
            }

            return base.OnParametersSetAsync();
        }


        [Parameter]
        public override IGridSort<TGridItem>? SortBy
        {
            // An explicitly assigned SortBy wins; otherwise the sort built in OnParametersSetAsync
            // is used.
            get { return _customSortBy ?? _sortBuilder; }
            set { _customSortBy = value; }
        }


        [Parameter]
        public Appearance Appearance { get; set; } = Appearance.Hypertext;


        protected override void CellContent(RenderTreeBuilder builder, TGridItem item)
        {
            string? propertyValue = compiledPropertyExpression(item);
            string display = propertyValue ?? this.AlternateTextWhenNull;
            string? href = null;
            var icon = new Microsoft.FluentUI.AspNetCore.Components.Icons.Filled.Size20.Image();
            
            if (HrefProperty != null)
            {
                href = compiledPropertyExpressionURL(item);
            }

            // A link is rendered only when HrefProperty is set and returns a non-null address for
            // this row; otherwise the cell is plain text.
            if (href != null)
            {
                // The fragment captures this row's href and display text, so each row gets its own
                // anchor.
                RenderFragment frag = (x) =>
                {
                    x.OpenComponent<FluentSecureAnchor>(0);
                    x.AddComponentParameter(1, "Href", href);
                    x.AddComponentParameter(2, "Policy", this.Policy);
                    x.AddComponentParameter(3, "Appearance", Appearance);
                    x.AddComponentParameter(4, "ChildContent", (RenderFragment)(content => content.AddContent(5, display)));
                    x.CloseComponent();
                };
                builder.AddContent(0, frag);
                return;
            }
            else
            {
                builder.AddContent(0, display);
                return;
            }
        }

        /// <summary>
        /// Returns the same text as the displayed cell, without any link.
        /// </summary>
        protected override string? RawCellContent(TGridItem item)
        {
            string? propertyValue = compiledPropertyExpression(item);
            if (propertyValue != null)
            {
                return propertyValue;
            }
            return this.AlternateTextWhenNull;
        }

    }

}
