/*
 * Downloads the highest-quality video-only MP4 stream of a YouTube video into a temporary file and
 * returns a read stream over that file. Each stream and temp file it creates is kept in a list,
 * and disposing the service closes the streams first and then disposes the temp files. Callers
 * must therefore keep the service alive for as long as they read any stream it returned.
 */
using ZenroRo.Core.Tools.IO;
using YoutubeExplode.Videos.Streams;

namespace ZenroRo.Network.Video;

public class YouTubeService:IDisposable
{
    private readonly List<Stream> streams = [];
    private readonly List<TempFile> outputfiles = [];

    public async Task<Stream> GetStreamAsync(Uri uri, IProgress<double> progress, CancellationToken cancellationToken)
    {
        var youtube = new YoutubeExplode.YoutubeClient();
        var video = await youtube.Videos.GetAsync(uri.ToString(), cancellationToken);

        var x = await youtube.Videos.Streams.GetManifestAsync(video.Id, cancellationToken);
        // Only video-only MP4 streams are considered, so the file holds no audio.
        var streamInfo = x.GetVideoOnlyStreams().Where(s => s.Container == Container.Mp4).GetWithHighestVideoQuality();
        var outputFileName = await TempFile.CreateFromStreamAsync(".mp4", cancellationToken);
        // Registered before the download, so a failed copy still has its temp file disposed with
        // the service.
        outputfiles.Add(outputFileName);

        // The write handle is closed before the file is reopened for reading, so the whole
        // download is flushed first.
        using (var os = outputFileName.FileInfo.OpenWrite())
        {
            await youtube.Videos.Streams.CopyToAsync(streamInfo, os, progress, cancellationToken);
        }

     
        // The service owns this read-only stream and closes it on Dispose.
        var stream = outputFileName.FileInfo.Open(FileMode.Open, FileAccess.Read, FileShare.Read);
        streams.Add(stream);
        return stream;
    } 
   
    #region IDisposable

    private bool disposedValue;

    protected virtual void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            if (disposing)
            {
                try
                {
                    // Each item has its own try, so one failure is printed and the rest are still
                    // disposed; streams go first so no file is still held open.
                    foreach (var item in streams)
                    {
                        try
                        {
                            item.Dispose();
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.ToString());
                        }
                    }
                    foreach (var item in outputfiles)
                    {
                        try
                        {
                            item.Dispose();
                        }
                        catch (Exception e)
                        {

                            Console.WriteLine(e.ToString());
                        }
                    }

                }
                catch (Exception)
                {

                    
                }
            }
            // Set even when disposing is false, so any later call does nothing.
            disposedValue = true;
        }
    }
    public void Dispose()
    {
        // Ändern Sie diesen Code nicht. Fügen Sie Bereinigungscode in der Methode "Dispose(bool disposing)" ein.
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    } 

	#endregion
}
