/*
 * Checks that a package is a zip holding exactly one file with its matching signature, verified
 * against the RSA key embedded as a resource ending in CodeUpdate.upk, and returns that file's
 * name. ValidateAsync checks the argument and afterwards restores a seekable stream's position.
 * DecodeAsync loads the key, buffers the zip in memory, and pairs each entry with its .signature
 * entry. It then rejects legacy content and verifies the signature.
 */
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.IO.Compression;
using MoreLinq;

namespace ZenroRo.Elite.TotalClient
{
    internal static class EEPValidator
    {
        /// <summary>
        /// Verifies the provided elite package project stream and returns the file type of package.
        /// </summary>
        /// <param name="content">Represents the provided elite package project stream which is to be verified and parsed.</param>
        /// <param name="cancellationToken">Token to cancel the operation of parsing the stream.</param>
        /// <returns>The <see langword="string"/> file type of the project stream.</returns>
        ///<exception cref="ArgumentNullException">The underlying stream is <see langword="null"/>.</exception>
        ///<exception cref="InvalidDataException">The underlying stream is not a valid package.</exception>
        ///<exception cref="OperationCanceledException">The operation was cancelled</exception>
        ///<exception cref="NotSupportedException">The package is an unsupported legacy version.</exception>
        ///<exception cref="CryptographicException">The package file does not contain a valid signature.</exception>
        public static async Task<string> ValidateAsync(Stream content, CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(content);

            // A non-seekable stream cannot be rewound, so it is left consumed.
            var originalPosition = content.CanSeek ? content.Position : 0;
            try
            {
                return await DecodeAsync(content, cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                if (content.CanSeek)
                {
                    // Restoring the position in finally lets the caller reread the stream whether
                    // validation succeeded or threw.
                    content.Position = originalPosition;
                }
            }
        }

        private static async Task<string> DecodeAsync(Stream content, CancellationToken cancellationToken)
        {
            using var rsa = RSA.Create();
            // Single throws unless exactly one manifest resource ends with CodeUpdate.upk.
            var resourceName = Assembly.GetExecutingAssembly().GetManifestResourceNames().Where(x => x.EndsWith("CodeUpdate.upk")).Single();
            using (var keyFile = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            using (var keyReader = new StreamReader(keyFile!))
            {
                var keyXml = await keyReader.ReadToEndAsync(cancellationToken).ConfigureAwait(false);
                // FromXmlString requires the resource to hold the key in RSA XML form.
                rsa.FromXmlString(keyXml);
            }

            // The whole package is copied into memory, which gives the archive a seekable stream
            // whatever the input is.
            using var buffered = new MemoryStream();
            await content.CopyToAsync(buffered, cancellationToken).ConfigureAwait(false);
            buffered.Position = 0;

            using var zip = new ZipArchive(buffered, ZipArchiveMode.Read, leaveOpen: true);

            // Keyed by entry name with .signature stripped, so "app.bin" and "app.bin.signature"
            // land in one pair in either order. A missing half stays an empty array.
            var files = new Dictionary<string, (byte[] file, byte[] signature)>();
            foreach (var file in zip.Entries)
            {
                cancellationToken.ThrowIfCancellationRequested();

                byte[] data;
                using (var ms = new MemoryStream())
                using (var stream = file.Open())
                {
                    await stream.CopyToAsync(ms, cancellationToken).ConfigureAwait(false);
                    data = ms.ToArray();
                }

                // The comparison is ordinal, so ".SIGNATURE" is treated as a payload file.
                if (Path.GetExtension(file.Name) == ".signature")
                {
                    var key = Path.GetFileNameWithoutExtension(file.Name);
                    if (files.ContainsKey(key))
                        files[key] = (files[key].file, data);
                    else
                        files.Add(key, (Array.Empty<byte>(), data));
                }
                else
                {
                    if (files.ContainsKey(file.Name))
                        files[file.Name] = (data, files[file.Name].signature);
                    else
                        files.Add(file.Name, (data, Array.Empty<byte>()));

                    //check for legacy version and reject
                    if (ContainsSequence(data, Encoding.ASCII.GetBytes("WinZip")))
                        throw new NotSupportedException("The package is an unsupported legacy version");
                }
            }

            // Two payloads, or a signature whose stripped name differs from the payload name, make
            // the count wrong.
            if (files.Count != 1)
                throw new InvalidDataException("The package does not contain the correct number of files.");

            var kv = files.First();

            // A payload without a signature has an empty signature array, so verification fails
            // and the CryptographicException is thrown. The hash is SHA1 with PKCS#1 padding.
            if (rsa.VerifyData(kv.Value.file, kv.Value.signature, HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1))
                return kv.Key;

            throw new CryptographicException("The package file does not contain a valid signature");
        }

        /// <summary>
        /// An empty subArray counts as found. A subArray longer than mainArray skips the loop and
        /// returns false.
        /// </summary>
        private static bool ContainsSequence(byte[] mainArray, byte[] subArray)
        {
            if (subArray.Length == 0)
                return true;
            // For a 10-byte array and a 6-byte pattern, i runs from 0 to 4, the last start where
            // the pattern still fits.
            for (int i = 0; i <= mainArray.Length - subArray.Length; i++)
            {
                bool isMatch = true;
                for (int j = 0; j < subArray.Length; j++)
                {
                    if (mainArray[i + j] != subArray[j])
                    {
                        isMatch = false;
                        break;
                    }
                }
                if (isMatch)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
