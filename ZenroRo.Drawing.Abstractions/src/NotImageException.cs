using System;

namespace ZenroRo.Drawing.Abstractions;
/// <summary>
/// An exception that carries only a caller-supplied message, passed unchanged to the base
/// Exception.
/// </summary>
public class NotImageException(string message) : Exception(message)
{
}
