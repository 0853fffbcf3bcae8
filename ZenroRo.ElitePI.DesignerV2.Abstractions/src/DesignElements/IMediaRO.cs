/*
 * Read-only media: a list of parameter strings and a placeholder string.
 */
using ZenroRo.Core.Tools.Collections;

namespace ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;

public interface IMediaRO
{
    ValueList<string> Parameters { get; }
    string Placeholder { get; }
}
