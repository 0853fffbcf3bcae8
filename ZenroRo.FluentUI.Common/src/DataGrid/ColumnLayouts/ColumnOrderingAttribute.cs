/*
 * Attribute that marks a property as a grid column with a display name, sort order and visibility
 * flags. Its helper pairs a type's properties with their marks.
 */
using System;
using System.Linq;
using System.Reflection;


namespace ZenroRo.FluentUI.Common.DataGrid.ColumnLayouts;

public class ColumnOrderingAttribute : Attribute
{
    public ColumnOrderingAttribute(string columnName, double order, bool forceVisible = false, bool exclude = false, bool visibleDefault = true)
    {
        ColumnName = columnName;
        Order = order;
        ForceVisible = forceVisible;
        Excluded = exclude;
        VisibleDefault = visibleDefault;
    }

    public string ColumnName { get; }
    public double Order { get; }
    public bool ForceVisible { get; }
    public bool Excluded { get; set; }
    public bool VisibleDefault { get; }

    public static (PropertyInfo, ColumnOrderingAttribute)[] GetColumnOrderingAttributes(Type type)
    {
        // Returns every public property, paired with its first matching attribute (inherited ones
        // included) or null when unmarked, so callers must filter.
        return [.. type.GetProperties().Select(p => (p, p.GetCustomAttributes(typeof(ColumnOrderingAttribute), true).Cast<ColumnOrderingAttribute>().FirstOrDefault()))];

    }
}
