/*
 * Hands out a new ScopedTempFile on each call; the caller owns it and must dispose it to delete
 * the file.
 */
using System.Net.Http;
using static System.Runtime.InteropServices.JavaScript.JSType;
using Path = System.IO.Path;
using ZenroRo.Core.Tools.Abstractions.IO;

namespace ZenroRo.Core.Tools.IO
{
    public class TempFileService : ITempFileService
    {
        public IScopedTempFile CreateScopedTempFile()
        {
            return new ScopedTempFile();
        }
    }
}
