/*
 * Pairs a WritePathTuple's four paths with an open Stream, plus optional slots for a HashAlgorithm
 * and a HashByteCounter. Disposing the record disposes that Stream once.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace ZenroRo.ElitePI.DesignerV2.Abstractions.Storage
{
    public record TOCTupleStreamInfo : WritePathTuple, IDisposable
    {
        public TOCTupleStreamInfo(string? ElitePath, string? NormalizedPath, string? ProviderPath, string? PhysicalPath, Stream Stream)
            : base(ElitePath, NormalizedPath, ProviderPath, PhysicalPath)
        {
            this.Stream = Stream;
        }

        public Stream Stream
        {
            get;

            init;
        }

        public HashAlgorithm? HashAlgorithm { get; set; } = null;

        public HashByteCounter? HashByteCounter { get; set; } = null;

        private bool disposedValue;

        /// <summary>
        /// Only Stream is released; HashAlgorithm and HashByteCounter are not disposed here, and
        /// disposedValue turns later calls into no-ops.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    this.Stream?.Dispose();

                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }



    }
}
