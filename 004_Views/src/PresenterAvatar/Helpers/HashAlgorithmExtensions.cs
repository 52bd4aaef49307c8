using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace PresenterAvatar.Helpers
{
    public static class HashAlgorithmExtensions
    {
        /// <summary>
        /// Hash the content of the files in order, each preceded by its full path when includePaths is set.
        /// </summary>
        public static async Task<byte[]> ComputeHashAsync(this HashAlgorithm hashAlgorithm, IEnumerable<FileInfo> files, bool includePaths)
        {
            using (var cryptoStream = new CryptoStream(Stream.Null, hashAlgorithm, CryptoStreamMode.Write))
            {
                foreach (var file in files)
                {
                    if (includePaths)
                    {
                        var pathBytes = Encoding.UTF8.GetBytes(file.FullName);
                        cryptoStream.Write(pathBytes, 0, pathBytes.Length);
                    }
                    using (var fileStream = file.OpenRead())
                    {
                        await fileStream.CopyToAsync(cryptoStream);
                    }
                }
                cryptoStream.FlushFinalBlock();
            }
            return hashAlgorithm.Hash;
        }
    }
}
