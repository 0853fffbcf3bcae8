// Stand-in for Xabe.FFmpeg (not to use here): probing and converting media through FFMpegCore and
// the ffmpeg/ffprobe programs of this machine.
using FFMpegCore;
using Xabe.FFmpeg.Events;

namespace Xabe.FFmpeg
{
    public enum VideoCodec { wmv1, h264 }

    public enum ConversionPreset { Medium }

    public enum ParameterPosition { PreInput, PostInput }

    public enum Format { mp4, avi }

    /// <summary>
    /// Prepared conversions; none are offered here.
    /// </summary>
    public sealed class Snippets
    {
    }

    public interface IVideoStream
    {
        string Path { get; }
        TimeSpan Duration { get; }
        IVideoStream SetBitrate(long bitrate);
        IVideoStream SetCodec(VideoCodec codec);
    }

    public interface IMediaInfo
    {
        string Path { get; }
        TimeSpan Duration { get; }
        IEnumerable<IVideoStream> VideoStreams { get; }
    }

    public interface IConversionResult
    {
        TimeSpan Duration { get; }
        string Arguments { get; }
    }

    public interface IConversion
    {
        event ConversionProgressEventHandler OnProgress;
        IConversion AddStream(IVideoStream stream);
        IConversion SetOutput(string outputPath);
        IConversion SetPreset(ConversionPreset preset);
        IConversion AddParameter(string parameter, ParameterPosition parameterPosition = ParameterPosition.PostInput);
        IConversion SetOverwriteOutput(bool overwrite);
        IConversion UseMultiThread(bool multiThread);
        IConversion SetOutputFormat(Format format);
        string Build();
        Task<IConversionResult> Start(CancellationToken cancellationToken);
    }

    /// <summary>
    /// Where ffmpeg and ffprobe are, and the entry points for media info and conversions.
    /// </summary>
    public static class FFmpeg
    {
        public static ConversionFactory Conversions { get; } = new();

        /// <summary>
        /// Uses the programs in the folder when it holds them; otherwise they are found on the PATH.
        /// </summary>
        public static void SetExecutablesPath(string directoryWithFFmpegAndFFprobe, string ffmpegExeutableName = "ffmpeg", string ffprobeExecutableName = "ffprobe")
        {
            if (File.Exists(System.IO.Path.Combine(directoryWithFFmpegAndFFprobe, ffmpegExeutableName)))
            {
                GlobalFFOptions.Configure(options => options.BinaryFolder = directoryWithFFmpegAndFFprobe);
            }
        }

        public static async Task<IMediaInfo> GetMediaInfo(string fileName, CancellationToken cancellationToken)
        {
            var analysis = await FFProbe.AnalyseAsync(fileName, cancellationToken: cancellationToken);
            return new MediaInfo(fileName, analysis.Duration, analysis.VideoStreams.Select(x => new VideoStream(fileName, x.Duration)).ToList());
        }

        private sealed record MediaInfo(string Path, TimeSpan Duration, IEnumerable<IVideoStream> VideoStreams) : IMediaInfo;
    }

    public sealed class ConversionFactory
    {
        public IConversion New() => new Conversion();

        public Snippets FromSnippet { get; } = new();
    }

    internal sealed class VideoStream(string path, TimeSpan duration) : IVideoStream
    {
        public string Path { get; } = path;
        public TimeSpan Duration { get; } = duration;
        public long? Bitrate { get; private set; }
        public VideoCodec? Codec { get; private set; }

        /// <summary>
        /// A bitrate beyond what ffmpeg takes means "best": the encoder's highest quality is asked for instead.
        /// </summary>
        public IVideoStream SetBitrate(long bitrate)
        {
            Bitrate = bitrate;
            return this;
        }

        public IVideoStream SetCodec(VideoCodec codec)
        {
            Codec = codec;
            return this;
        }

        internal string Arguments => string.Join(' ', new[]
        {
            Codec is null ? null : $"-c:v {Codec}",
            Bitrate is null ? null : Bitrate >= int.MaxValue ? "-q:v 1" : $"-b:v {Bitrate}",
        }.Where(x => x is not null));
    }

    internal sealed class Conversion : IConversion
    {
        private readonly List<VideoStream> streams = [];
        private readonly List<string> parameters = [];
        private string? output;
        private Format? format;
        private bool overwrite;
        private bool multiThread;

        public event ConversionProgressEventHandler? OnProgress;

        public IConversion AddStream(IVideoStream stream)
        {
            streams.Add((VideoStream)stream);
            return this;
        }

        public IConversion SetOutput(string outputPath)
        {
            output = outputPath;
            return this;
        }

        public IConversion SetPreset(ConversionPreset preset) => this;

        public IConversion AddParameter(string parameter, ParameterPosition parameterPosition = ParameterPosition.PostInput)
        {
            parameters.Add(parameter);
            return this;
        }

        public IConversion SetOverwriteOutput(bool overwrite)
        {
            this.overwrite = overwrite;
            return this;
        }

        public IConversion UseMultiThread(bool multiThread)
        {
            this.multiThread = multiThread;
            return this;
        }

        public IConversion SetOutputFormat(Format format)
        {
            this.format = format;
            return this;
        }

        private string OutputArguments => string.Join(' ', new[]
        {
            string.Join(' ', streams.Select(x => x.Arguments)),
            string.Join(' ', parameters),
            format is null ? null : $"-f {format}",
            multiThread ? "-threads 0" : null,
        }.Where(x => !string.IsNullOrWhiteSpace(x)));

        public string Build() => $"-i \"{streams.Single().Path}\" {OutputArguments} \"{output}\"";

        public async Task<IConversionResult> Start(CancellationToken cancellationToken)
        {
            var input = streams.Single();
            var started = DateTime.UtcNow;
            var arguments = FFMpegArguments.FromFileInput(input.Path)
                .OutputToFile(output!, overwrite, options => options.WithCustomArgument(OutputArguments))
                .NotifyOnProgress((TimeSpan position) => OnProgress?.Invoke(this, new ConversionProgressEventArgs(position, input.Duration, Environment.ProcessId)))
                .CancellableThrough(cancellationToken);
            if (!(await arguments.ProcessAsynchronously(throwOnError: true)).Success)
            {
                throw new InvalidOperationException($"ffmpeg failed: {Build()}");
            }
            return new ConversionResult(DateTime.UtcNow - started, Build());
        }

        private sealed record ConversionResult(TimeSpan Duration, string Arguments) : IConversionResult;
    }
}

namespace Xabe.FFmpeg.Events
{
    public delegate void ConversionProgressEventHandler(object sender, ConversionProgressEventArgs args);

    public sealed class ConversionProgressEventArgs(TimeSpan timeSpan, TimeSpan totalTime, long processId) : EventArgs
    {
        public TimeSpan Duration { get; } = timeSpan;
        public TimeSpan TotalLength { get; } = totalTime;
        public long ProcessId { get; } = processId;
    }
}
