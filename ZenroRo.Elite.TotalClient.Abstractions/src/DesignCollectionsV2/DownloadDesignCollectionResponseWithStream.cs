/*
 * Pairs a downloaded design collection stream with its file name.
 */
namespace ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2;

public record DownloadDesignCollectionResponseWithStream : IDisposable
{
    public DownloadDesignCollectionResponseWithStream(Stream Stream, string FileName)
    {
        this.Stream = Stream;
        this.FileName = FileName;
    }
    public Stream Stream { get; init; }
    public string FileName { get; init; }
    /// <summary>
    /// Disposing the response disposes the wrapped stream, so finish reading before disposing.
    /// </summary>
    public void Dispose()
    {
        Stream.Dispose();
    }
    public void Deconstruct(out Stream Stream, out string FileName)
    {
        Stream = this.Stream;
        FileName = this.FileName;
    }
}
