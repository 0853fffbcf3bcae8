/*
 * Shows any item type in a horizontally scrolling Fluent data grid by reflecting over the type's
 * public properties. It emits one sortable, tooltip-enabled template column per property. Each
 * cell's text comes from GetString, which turns null into "Null" and concatenates the elements of
 * enumerable properties. Each column sorts ascending by the raw property value.
 */
using Microsoft.AspNetCore.Components;
using System.Collections;
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZenroRo.FluentUI.Common;

public class SimpleDataGrid<TGridItem> : ComponentBase
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.AddMarkupContent(0, "<h3>SimpleDataGrid</h3>\r\n");
        __builder.OpenElement(1, "div");
        __builder.AddAttribute(2, "class", "widegrid");
        __builder.AddAttribute(3, "style", "overflow-x: scroll;");
        __builder.OpenComponent<global::Microsoft.FluentUI.AspNetCore.Components.FluentDataGrid<TGridItem>>(4);
        // Items is already an IQueryable, and Queryable.AsQueryable returns such a source as it
        // is.
        __builder.AddComponentParameter(5, "Items", (object?)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Linq.IQueryable<TGridItem>?>(global::System.Linq.Queryable.AsQueryable<TGridItem>(Items)));
        __builder.AddComponentParameter(6, "Style", (object?)"min-width: 950px;");
        __builder.AddComponentParameter(7, "ResizableColumns", (object?)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
        __builder.AddAttribute(8, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
        {

            // Reflection runs each time the grid's column content renders, so the column list
            // always mirrors the type's current public properties.
            var properties = typeof(TGridItem).GetProperties();

            foreach (var property in properties)
            {
                // Each property becomes one column titled with the property's name. Its sort comes
                // from sort(property), and its cells come from GetString.
                __builder2.OpenComponent<global::Microsoft.FluentUI.AspNetCore.Components.TemplateColumn<TGridItem>>(9); __builder2.AddComponentParameter(10, "Tooltip", true); __builder2.AddComponentParameter(11, "Title", property.Name); __builder2.AddComponentParameter(12, "Sortable", new global::System.Nullable<bool>(true)); __builder2.AddComponentParameter(13, "SortBy", sort(property)); __builder2.AddComponentParameter(14, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment<TGridItem>)((context) => (__builder3) => {__builder3.AddContent(15, GetString(property, context));
                }
                )); __builder2.CloseComponent();
            }
        }
        ));
        __builder.CloseComponent();
        __builder.CloseElement();
    }

    public string? GetString(PropertyInfo propertyInfo, object context)
    {
        if (propertyInfo == null) { throw new ArgumentNullException(nameof(propertyInfo)); }

        if (context == null) { throw new ArgumentNullException(nameof(context)); }

        var value = propertyInfo.GetValue(context);
        if (value == null)
        {
            // A null value is shown as the literal text "Null" rather than left blank.
            return "Null";
        }

        // Strings are excluded because they are IEnumerable too, so they take the plain ToString
        // path. Other collections are joined without a separator, so a list [1, 2, 3] shows as
        // "123".
        if (typeof(IEnumerable).IsAssignableFrom(propertyInfo.PropertyType) && propertyInfo.PropertyType != typeof(string))
        {
            IEnumerable? enumerable = value as IEnumerable;
            List<object> items = new List<object>();

            foreach (object item in enumerable)
            {
                items.Add(item);
            }

            return string.Join("", items.Select(x => x.ToString()));
        }
        else
        {
            // Reads the property a second time and returns its ToString text.
            return propertyInfo.GetValue(context)?.ToString();
        }
    }

    private GridSort<TGridItem> sort(PropertyInfo property)
    {
        // The sort key is the property value boxed as object, so ordering depends on how the grid
        // compares those values.
        return GridSort<TGridItem>.ByAscending(context => property.GetValue(context));
    }



    [Parameter]
    public required IQueryable<TGridItem> Items { get; set; }
}
