/*
 * Exposes FFmpeg access to callers, with a runtime setup step that other members can rely on
 * before conversions or probing.
 */
using Xabe.FFmpeg;

namespace ZenroRo.Video.Common;

public interface IFFmpegFactory
{
    Task InitializeRuntimeAsync();
    Task<IConversion> CreateConversionAsync();
    [Obsolete("This method is not recommended. Create new methods in interface for tasks that are really used like Convert")]
    Task<Snippets> CreateSnippetAsync();
    Task<IMediaInfo> GetMediaInfoAsync(string fileName, CancellationToken cancellationToken);
}
