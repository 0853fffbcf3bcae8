/*
 * Builds framed command packets as byte arrays: each public method picks a command code, formats
 * its arguments as an ASCII or code page 1252 payload and passes them to GetBytes. GetBytes adds
 * the header, a length field, a shared sequence number and a checksum. LiveData alone can return
 * several packets, splitting long text into 200-byte chunks and first compressing text of 500
 * characters or more.
 */
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

namespace ZenroRo.ElitePI.TransferV2.Services
{
    public sealed class SshNetDisplayCommandBuilder
    {
        /// <summary>
        /// Fixed bytes written at offsets 0 to 3 of every packet.
        /// </summary>
        internal const byte Header1 = 0xDE;
        internal const byte Header2 = 0xAD;
        internal const byte Header3 = 0xBE;
        internal const byte Header4 = 0xEF;

        /// <summary>
        /// Each value becomes the command byte at offset 7.
        /// </summary>
        private enum Command : byte
        {
            SendFile = 0x02,
            ReceiveFile = 0x03,
            GetCurrentParams = 0x04,
            RunProgram = 0x05,
            FindFiles = 0x15,
            CopyFileList = 0x16,
            DeleteDirectory = 0x18,
            MoveDirectory = 0x19,
            GetIPInfo = 0x0A,
            RequestStatus = 0x11,
            UnzipFile = 0x17,
            ResetStatus = 0x1A,
            LiveData = 0x1B,
        }

        /// <summary>
        /// Static, so all instances share one counter, and only the low byte is kept: values run 1
        /// to 255, then 0, and repeat.
        /// </summary>
        private static int _nextSequenceNumber;
        private static byte GetNextSequenceNumber() => (byte)(Interlocked.Increment(ref _nextSequenceNumber) & 0xff);

        public SshNetDisplayCommandBuilder()
        {
        }

        private static byte[] GetBytes(Command command) => GetBytes(command, (byte[])null);
        private static byte[] GetBytes(Command command, string data) => GetBytes(command, Encoding.ASCII.GetBytes(data));

        private static byte[] GetBytes(Command command, byte[] data)
        {
            // The 550-byte limit applies to the encoded payload.
            if (data != null && data.Length > 550)
            {
                throw new ArgumentException("Data is too long.", nameof(data));
            }

            //[0] header
            //[1] header
            //[2] header
            //[3] header
            //[4] Len Lsb (header through checksum)
            //[5] Len Msb
            //[6] Seq # Lsb, increments with each packet, return packet uses same number
            //[7] Command
            //[8] data (0-550 bytes)
            //[last] Checksum Lsb (sum of header through data)
            byte[] result = new byte[(data != null ? data.Length : 0) + 8 + 1];
            result[0] = Header1;
            result[1] = Header2;
            result[2] = Header3;
            result[3] = Header4;
            // Holds the total packet length minus six, low byte first; a packet with no data is 9
            // bytes and carries 3.
            result[4] = (byte)(result.Length - 6);
            result[5] = (byte)((result.Length - 6) >> 8);
            result[6] = GetNextSequenceNumber();
            result[7] = (byte)command;
            if (data != null)
            {
                global::System.Array.Copy(data, 0, result, 8, data.Length);
            }
            // Adds the negation of every byte but the last, so the checksum is the negated low
            // byte of their sum: for a sum of 0x1234 it is 0xCC, making all packet bytes total 0
            // modulo 256.
            byte checksum = 0;
            foreach (var b in result.SkipLast(1))
            {
                checksum += (byte)(~b + 1);
            }

            result[^1] = checksum;
            return result;
        }

        public byte[] GetCurrentParams() => GetBytes(Command.GetCurrentParams);

        public byte[] GetIPInfo() => GetBytes(Command.GetIPInfo);

        public byte[] RequestStatus() => GetBytes(Command.RequestStatus);

        /// <summary>
        /// The payload is the list file name, a semicolon, then the destination combined with a *.*
        /// pattern using the local path separator.
        /// </summary>
        public byte[] CopyFiles(string fileListFileName, string destinationDirectory)
            => GetBytes(Command.CopyFileList, string.Join(";", fileListFileName, Path.Combine(destinationDirectory, "*.*")));

        public byte[] UnzipFile(string fileName, string destinationDirectory, bool restoreDirectories)
            => GetBytes(Command.UnzipFile, string.Join(";", fileName, Path.Combine(destinationDirectory, "*.*"), restoreDirectories ? "T" : "F"));

        public byte[] RunProgram(string directory) => GetBytes(Command.RunProgram, directory);

        public byte[] DeleteDirectory(string directory) => GetBytes(Command.DeleteDirectory, directory);

        public byte[] MoveDirectory(string source, string destination)
            => GetBytes(Command.MoveDirectory, string.Join(";", source, destination));

        public byte[] ResetStatus() => GetBytes(Command.ResetStatus);

        public IEnumerable<byte[]> LiveData(byte lineNumber, string data)
        {
            if (lineNumber < 1 || lineNumber > 18)
            {
                throw new ArgumentOutOfRangeException(nameof(lineNumber), "Line number must be from 1 to 18.");
            }

            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            // Text under 205 characters becomes one packet of a line-number byte plus the text.
            if (data.Length < 5 * 41)
            {
                byte[] dataBytes = new byte[data.Length + 1];
                dataBytes[0] = lineNumber;
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                // Code page 1252 gives one byte per character, so the encoded text exactly fills
                // the bytes after the line number.
                global::System.Array.Copy(Encoding.GetEncoding(1252).GetBytes(data), 0, dataBytes, 1, dataBytes.Length - 1);
                return
                [
                    GetBytes(Command.LiveData, dataBytes)
                ];
            }
            else
            {
                byte[] dataBytes = Encoding.ASCII.GetBytes(data);
                // The inner using block closes the compressor before ToArray, so the compressed
                // output is complete.
                if (data.Length >= 500)
                {
                    using var ms = new MemoryStream();
                    using (var cs = new DeflaterOutputStream(ms))
                    {
                        cs.Write(dataBytes, 0, dataBytes.Length);
                    }
                    dataBytes = ms.ToArray();
                }
                var results = new List<byte[]>(dataBytes.Length / 200 + 1);
                for (int i = 0; i < dataBytes.Length;)
                {
                    // One flag byte plus up to 200 data bytes; the +1 - 1 + 1 nets to +1.
                    byte[] chunk = new byte[Math.Min(dataBytes.Length - i, 200) + 1 - 1 + 1];
                    if (i == 0 && i + 200 < dataBytes.Length)
                    {
                        chunk[0] = (byte)(lineNumber | 0b00100000);
                    }
                    else if (i + 200 < dataBytes.Length)
                    {
                        chunk[0] = (byte)(lineNumber | 0b01000000);
                    }
                    else
                    {
                        // Marked 0x60 only when the text was not compressed, matching the
                        // compression test above.
                        chunk[0] = (byte)(lineNumber | (data.Length < 500 ? 0b01100000 : 0b10100000));
                    }
                    global::System.Array.Copy(dataBytes, i, chunk, 1, chunk.Length - 1);
                    // Advances past the data bytes copied, not the flag byte.
                    i += chunk.Length - 1;
                    results.Add(GetBytes(Command.LiveData, chunk));
                }
                return results;
            }
        }
    }
}
