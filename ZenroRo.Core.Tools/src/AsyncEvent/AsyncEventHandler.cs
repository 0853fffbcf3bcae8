namespace ZenroRo.Core.Tools.AsyncEvent;

/// Represents asynchronous event handler.
public delegate Task AsyncEventHandler(object? sender, EventArgs eventArgs);

/// Represents generic asynchronous event handler for receiving events of the arbitrary type.
public delegate Task AsyncEventHandler<in TEventArgs>(object? sender, TEventArgs eventArgs);
