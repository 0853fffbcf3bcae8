/*
 * Creates an empty, uniquely named temp file at construction via Path.GetTempFileName and deletes
 * it on Dispose.
 */
using ZenroRo.Core.Tools.Abstractions.IO;
using System.IO;

namespace ZenroRo.Core.Tools.IO;

public class ScopedTempFile : IScopedTempFile
{
    public string FullName { get; }

    public ScopedTempFile()
    {
        FullName = Path.GetTempFileName();
    }

    public void Dispose()
    {
        File.Delete(FullName);
    }
}
