/*
 * Wraps one input video for FFmpeg work. A factory copies the source into a temp file and reads
 * its media info; after that, thumbnails and re-encodes can be requested repeatedly. Each request
 * writes to a new temp output file, runs a conversion on the input's first video stream with a
 * scaling filter, forwards progress to the caller and returns a read stream over the result. Every
 * output file and returned stream is tracked, and disposing the processor disposes them along with
 * the input temp file, so returned streams should not be used after that.
 */
namespace ZenroRo.Video.Common;

using ZenroRo.Core.Tools.IO;
using Xabe.FFmpeg;
using Xabe.FFmpeg.Events;

public class VideoProcessor : IDisposable
{
    /// <summary>
    /// The caller keeps ownership of the stream; its content is copied into a temp file during
    /// initialisation.
    /// </summary>
    public static async Task<VideoProcessor> CreateFromStreamAsync(Stream stream, string extension, CancellationToken cancellationToken)
    {
        var result = new VideoProcessor();
        try
        {
            await result.InitializeAsyc(stream, extension, cancellationToken);
        }
        catch
        {
            // A half-initialised processor is disposed before rethrowing, so temp files created so
            // far are released.
            result.Dispose();
            throw;
        }
        return result;
    }

    public static async Task<VideoProcessor> CreateFromFileAsync(string path, CancellationToken cancellationToken)
    {
        var result = new VideoProcessor();
        // The file stream is only needed while it is copied into the temp file, so it is closed
        // when this method returns.
        using var stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read);
        try
        {
            await result.InitializeAsyc(stream, Path.GetExtension(path), cancellationToken);
        }
        catch
        {
            result.Dispose();
            throw;
        }
        return result;
    }

    Task InitFFMpeg() => Task.CompletedTask;

    /// <summary>
    /// Streams handed to callers and the temp files behind them, kept so Dispose can release both.
    /// </summary>
    readonly List<Stream> streams = [];
    readonly List<TempFile> outputfiles = [];

    private VideoProcessor()
    {

    }

    /// <summary>
    /// The input must be copied to disk first because the media info is probed from the temp file's
    /// path.
    /// </summary>
    private async Task InitializeAsyc(Stream stream, string extension, CancellationToken cancellationToken)
    {
        this.inputfile = await TempFile.CreateFromStreamAsync(stream, extension, cancellationToken);
        await this.InitFFMpeg();
        this.InputMediaInfo = await FFmpeg.GetMediaInfo(this.inputfile.FileInfo.FullName, cancellationToken);
    }

    private TempFile inputfile;
    private IMediaInfo InputMediaInfo;

    public enum OutputImageFormats
    {
        Png,
        PNG = Png
    }

    /// <summary>
    /// Writes a single scaled frame of the input's first video stream as PNG and returns a read
    /// stream over it. First throws if the input has no video stream.
    /// </summary>
    public async Task<Stream> GetThumbNailAsync(
                                int width,
                                int height,
                                OutputImageFormats outputImageFormat,
                                Zooming zoom,
                                Func<ConversionProgressEventArgs, Task> eventHandler,
                                CancellationToken cancellationToken)
    {
        var videoStream = this.InputMediaInfo.VideoStreams.First();

        string exten = ".tmp";

        if (outputImageFormat == OutputImageFormats.Png)
            exten = ".png";

        var outputTempFile = await TempFile.CreateFromStreamAsync(exten, cancellationToken);
        // Registered so disposing the processor also disposes this file if the caller never
        // disposes the returned stream.
        outputfiles.Add(outputTempFile);

        string parm = getScalingParm(width, height, zoom);
        IConversion ffmpeg = FFmpeg.Conversions.New().AddStream(videoStream)
                                                .SetOutput(outputTempFile.FileInfo.FullName).SetPreset(ConversionPreset.Medium);

        ffmpeg.SetPreset(ConversionPreset.Medium);
        // -frames:v 1 makes FFmpeg stop after one output frame, turning the video conversion into
        // a still image.
        ffmpeg.AddParameter(parm, ParameterPosition.PostInput)
                                                    .AddParameter("-frames:v 1", ParameterPosition.PostInput)
                                                    .SetOverwriteOutput(true)
                                                    .UseMultiThread(true);
        // Xabe's Duration becomes CurrentPosition, so the caller's Percent reflects how far FFmpeg
        // has read.
        ffmpeg.OnProgress += async (object sender, Xabe.FFmpeg.Events.ConversionProgressEventArgs args) =>
        {
            await eventHandler.Invoke(new ConversionProgressEventArgs(
                args.Duration,
                args.TotalLength,
                args.ProcessId));
        };

        await ffmpeg.Start(cancellationToken);

        // The callback passed to OnEventStream disposes the temp output file.
        var result = new OnEventStream(outputTempFile.FileInfo.Open(FileMode.Open, System.IO.FileAccess.Read, FileShare.Read), x =>
        {
            outputTempFile.Dispose();
        });

        this.streams.Add(result);

        return result;
    }

    /// <summary>
    /// Builds the -vf filter for the target box. Fit scales down to fit inside the box and pads to
    /// even dimensions, centred; for example, 1920x1080 into 640x640 becomes 640x360 with 140 rows
    /// of padding above and below. Full scales up to cover the box, then crops to exactly width x
    /// height. Stretch ignores aspect ratio. setsar=1 forces square pixels. An unlisted Zooming
    /// value yields an empty string.
    /// </summary>
    private string getScalingParm(int width, int height, Zooming zoom)
    {
        string parameter = "";

        switch (zoom)
        {
            case Zooming.Fit:
                // ceil(w/2)*2 rounds odd sizes up to even, so a width of 641 pads to 642.
                parameter = $"-vf scale={width}:{height}:force_original_aspect_ratio=decrease,pad=ceil({width}/2)*2:ceil({height}/2)*2:'(ow-iw)/2':'(oh-ih)/2',setsar=1";
                break;
            case Zooming.Full:
                parameter = $"-vf scale={width}:{height}:force_original_aspect_ratio=increase,crop={width}:{height},setsar=1";
                break;
            case Zooming.Stretch:
                parameter = $"-vf scale={width}:{height}";
                break;
        }

        return parameter;
    }

    public enum OutputVideoFormats
    {
        MP4,
        WMV1_AVI,
        WMV = WMV1_AVI,
    }

    public enum Zooming
    {
        Fit,
        Full,
        Stretch,
        FitToScreen = Fit,
        FillScreen = Full,
    }

    /// <summary>
    /// Re-encodes the first video stream to the chosen container at the given size and returns a
    /// read stream over the result. MP4 writes .mp4 in the mp4 format; WMV1_AVI writes .avi with
    /// the wmv1 codec.
    /// </summary>
    public async Task<Stream> ConvertToAsync(
                                int width,
                                int height,
                                OutputVideoFormats outputFormat,
                                Zooming zoom,
                                Func<ConversionProgressEventArgs, Task> eventHandler,
                                CancellationToken cancellationToken)
    {
        var videoStream = this.InputMediaInfo.VideoStreams.First();

        string exten = ".tmp";

        switch (outputFormat)
        {
            case OutputVideoFormats.MP4:
                exten = ".mp4";
                break;
            case OutputVideoFormats.WMV1_AVI:
                exten = ".avi";
                // A separate stream object is read so the one shared through InputMediaInfo keeps
                // its original codec and bitrate for later conversions.
                videoStream = (await FFmpeg.GetMediaInfo(this.inputfile.FileInfo.FullName, cancellationToken)).VideoStreams.First();
                videoStream.SetBitrate(long.MaxValue).SetCodec(VideoCodec.wmv1);
                break;
        }

        var outputTempFile = await TempFile.CreateFromStreamAsync(exten, cancellationToken);
        outputfiles.Add(outputTempFile);

        string parm = getScalingParm(width, height, zoom);
        var ffmpeg = FFmpeg.Conversions.New().AddStream(videoStream)
                                                .SetOutput(outputTempFile.FileInfo.FullName).SetPreset(ConversionPreset.Medium);

        // Every format other than WMV1_AVI is written as mp4.
        if (outputFormat != OutputVideoFormats.WMV1_AVI)
            ffmpeg.SetOutputFormat(Format.mp4).SetPreset(ConversionPreset.Medium);
        else
            ffmpeg.SetOutputFormat(Format.avi);

        ffmpeg.AddParameter(parm, ParameterPosition.PostInput)
                                                    .SetOverwriteOutput(true)
                                                .UseMultiThread(true);
        ffmpeg.OnProgress += async (object sender, Xabe.FFmpeg.Events.ConversionProgressEventArgs args) =>
        {
            await eventHandler.Invoke(new ConversionProgressEventArgs(
                args.Duration,
                args.TotalLength,
                args.ProcessId));
        };

        ffmpeg.Build();

        await ffmpeg.Start(cancellationToken);

        var result = new OnEventStream(outputTempFile.FileInfo.Open(FileMode.Open, System.IO.FileAccess.Read, FileShare.Read), x =>
        {
            outputTempFile.Dispose();
        });

        this.streams.Add(result);

        return result;
    }

    /// <summary>
    /// The streams are opened on the output files, so they are closed before those files are
    /// disposed. Each dispose has its own try, so one failure is written to the console and the
    /// rest still run. disposedValue makes a second call do nothing.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!this.disposedValue)
        {
            if (disposing)
            {
                try
                {
                    foreach (var item in this.streams)
                    {
                        try
                        {
                            item.Dispose();
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex.ToString());
                        }
                    }

                    foreach (var item in this.outputfiles)
                    {
                        try
                        {
                            item.Dispose();
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex.ToString());
                        }
                    }

                    try
                    {
                        this.inputfile.Dispose();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.ToString());
                    }
                }
                catch (Exception)
                {
                }
            }

            // Set even when disposing is false, so a later call never touches the lists.
            this.disposedValue = true;
        }
    }

    private bool disposedValue;

    public void Dispose()
    {
        this.Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }
}
