/*
 * Wraps a Fluent UI DialogResult in a typed result that keeps its Cancelled flag. Create casts the
 * dialog's untyped Data to T, and the cast throws if Data is not a T. CreateNoData leaves Data at
 * default(T).
 */
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.UI.Components.Components.Common;

public class CEDialogResult<T>
{
    public static CEDialogResult<T> CreateNoData(DialogResult result)
    {
        return new CEDialogResult<T>(result.Cancelled);
    }

    public static CEDialogResult<T> Create(DialogResult result)
    {
        return new CEDialogResult<T>((T)result.Data!, result.Cancelled);
    }


    protected internal CEDialogResult(T data, bool cancelled)
    {
        this.Data = data;
        this.Cancelled = cancelled;
    }

    protected internal CEDialogResult( bool cancelled)
    {
        this.Data = default(T);
        this.Cancelled = cancelled;
    }

    public T Data { get; set; }
    public bool Cancelled { get; }
}
