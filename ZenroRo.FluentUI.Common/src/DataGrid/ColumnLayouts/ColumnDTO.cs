namespace ZenroRo.FluentUI.Common.DataGrid.ColumnLayouts;

/// <summary>
/// One column of a grid layout as the browser's local storage keeps it: its place, and whether it
/// shows.
/// </summary>
public record ColumnDTO
{
    public string ColumnName { get; set; } = string.Empty;

    public string FriendlyColumnName { get; set; } = string.Empty;

    public bool Visible { get; set; }

    public bool ForceVisible { get; set; }

    public double ColumnIndex { get; set; }
}
