/*
 * Points Xabe.FFmpeg at bundled ffmpeg and ffprobe binaries once, then hands out conversions,
 * snippets and media info. Setup sits in a lazily started task, and every public method awaits it
 * first. This means the executables path is set before any FFmpeg call made through this factory,
 * whichever method is called first.
 */
namespace ZenroRo.Video.Common;

using ZenroRo.Video.Common.OperatinSystemProvider;
using System.IO;
using Xabe.FFmpeg;

public class FFmpegFactory : IFFmpegFactory
{
    private readonly Lazy<Task> _task;

    public FFmpegFactory()
    {
        // Lazy's default thread-safe mode runs this body once. The folder is
        // ffmpeg_bins/<lowercased enum name> beside the assembly, for example ffmpeg_bins/linux64
        // on 64-bit Linux.
        this._task = new Lazy<Task>(() =>
        {
            var op = ((IOperatingSystemProvider)new OperatingSystemProvider()).GetOperatingSystem();
            FFmpeg.SetExecutablesPath(Path.Combine(
                                    Path.GetDirectoryName(typeof(FFmpegFactory).Assembly.Location) ?? ".",
                                    "ffmpeg_bins",
                                    op.ToString().ToLower()),
                                    "ffmpeg", "ffprobe");

            return Task.CompletedTask;
        });
    }

    public async Task<IConversion> CreateConversionAsync()
    {
        await this._task.Value;
        return FFmpeg.Conversions.New();
    }

    public async Task InitializeRuntimeAsync()
    {
        await this._task.Value;
    }

    public async Task<Snippets> CreateSnippetAsync()
    {
        await this._task.Value;
        return FFmpeg.Conversions.FromSnippet;
    }

    public async Task<IMediaInfo> GetMediaInfoAsync(string fileName, CancellationToken cancellationToken)
    {
        await this._task.Value;
        return await FFmpeg.GetMediaInfo(fileName, cancellationToken);
    }
}
