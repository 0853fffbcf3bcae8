/*
 * Pairs a download stream with its file name, and disposing the record disposes that stream.
 */
using System;
using System.IO;
namespace ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2
{
    public record DownloadCollectionResponseWithStreamV2(Stream Stream, string FileName) : IDisposable
    {
        public void Dispose()
        {
            Stream.Dispose();
        }
    }
}
