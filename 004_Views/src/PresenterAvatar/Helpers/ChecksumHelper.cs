/*
 * Computes one hash for a whole directory tree. HashDirectory walks the entries in name order,
 * recursing into subdirectories and calling HashFile for files. For each entry it feeds the name,
 * a type marker and the entry's own hash into one running hash. The bytes go through a
 * CryptoStream into Stream.Null, so only the digest is kept. Any exception shows a message box and
 * yields null.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Windows;

namespace PresenterAvatar.Helpers
{
    public static class ChecksumHelper
    {
        public static byte[] HashDirectory(string algorithmName, DirectoryInfo directoryInfo) 
        {
            try
            {
                using (HashAlgorithm hashAlgorithm = HashAlgorithm.Create(algorithmName))
                {
                    using (CryptoStream cryptoStream = new CryptoStream(Stream.Null, hashAlgorithm, CryptoStreamMode.Write))
                    {
                        using (BinaryWriter binaryWriter = new BinaryWriter(cryptoStream))
                        {
                            var infos = directoryInfo.GetFileSystemInfos();
                            // Ordinal sorting makes the digest independent of the order the file
                            // system lists entries and of the current culture.
                            Array.Sort(infos, (a, b) =>
                            {
                                return String.Compare(a.Name, b.Name, StringComparison.Ordinal);
                            });

                            foreach (var i in infos)
                            {
                                // BinaryWriter length-prefixes strings, so the name "ab" followed
                                // by "c" can't produce the same bytes as "a" followed by "bc".
                                binaryWriter.Write(i.Name);

                                // Only entries with the Directory attribute recurse; everything
                                // else is cast to FileInfo and hashed as a file.
                                if (((int)i.Attributes & (int)FileAttributes.Directory) == 0)
                                {
                                    binaryWriter.Write((byte)'F');
                                    binaryWriter.Write(HashFile(algorithmName, (FileInfo)i));
                                }
                                else
                                {
                                    binaryWriter.Write((byte)'D');
                                    binaryWriter.Write(HashDirectory(algorithmName, (DirectoryInfo)i));
                                }
                            }
                        }
                    }
                    // Read only after the CryptoStream is disposed, because disposing it finalizes
                    // the hash and the digest exists only after that.
                    return hashAlgorithm.Hash;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                return null;
            }
        }

        public static byte[] HashFile(string algorithmName, FileInfo fileInfo)
        {
            using (HashAlgorithm hashAlgorithm = HashAlgorithm.Create(algorithmName))
            {
                using (var fs = fileInfo.OpenRead())
                {
                    return hashAlgorithm.ComputeHash(fs);
                }
            }
        }
    }
}
