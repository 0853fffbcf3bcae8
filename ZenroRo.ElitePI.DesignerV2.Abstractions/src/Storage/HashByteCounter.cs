/*
 * Uses the HashAlgorithm pipeline only to count bytes: HashCore adds each block's size, and
 * HashFinal returns that total through BitConverter.
 */
using System;
using System.Security.Cryptography;

namespace ZenroRo.ElitePI.DesignerV2.Abstractions.Storage
{
    public class HashByteCounter : HashAlgorithm
    {
        public long ContentLength { get; set; } = 0;
        /// <summary>
        /// Nothing is reset here, so the count accumulates across computations.
        /// </summary>
        public override void Initialize()
        {

        }

        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            this.ContentLength = this.ContentLength + cbSize;
        }

        protected override byte[] HashFinal()
        {
            return BitConverter.GetBytes(this.ContentLength);
        }
    }
}
