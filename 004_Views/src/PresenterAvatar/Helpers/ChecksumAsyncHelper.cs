/*
 * Asynchronously hashes a directory's files, filtered by pattern and depth, with a hash algorithm
 * chosen by name.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace PresenterAvatar.Helpers
{
    public static class ChecksumAsyncHelper
    {
        public static async Task<byte[]> HashDirectory(string algorithmName, DirectoryInfo directoryInfo, string searchPattern = "*", 
            SearchOption searchOption = SearchOption.TopDirectoryOnly)
        {
            using (HashAlgorithm hashAlgorithm = HashAlgorithm.Create(algorithmName))
            {
                // The await sits inside the using block, so the algorithm is disposed only after
                // the hash task has completed.
                return await hashAlgorithm.ComputeHashAsync(directoryInfo.EnumerateFiles(searchPattern, searchOption), true);
            }
        }
    }
}
