/*
 * Converts a secret between a SecureString and Base64 text with Windows DPAPI, scoped to the
 * current Windows user and a fixed entropy value. Each direction passes through UTF-16 bytes.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Windows;

namespace Launcher
{
    internal class DataProtection
    {
        /// <summary>
        /// Unprotect must get the same bytes that Protect used, so changing this value makes every
        /// stored string fail to decrypt.
        /// </summary>
        private static byte[] entropy = Encoding.Unicode.GetBytes("floss your teeth daily");
        public static string EncryptString(SecureString input)
        {
            var encryptedData =
                ProtectedData.Protect(
                    Encoding.Unicode.GetBytes(ToInsecureString(input)),
                    entropy,
                    DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(encryptedData);
        }

        public static SecureString DecryptString(string encryptedData)
        {
            try
            {
                var decryptedData = ProtectedData.Unprotect(
                    Convert.FromBase64String(encryptedData),
                    entropy,
                    DataProtectionScope.CurrentUser);
                return ToSecureString(Encoding.Unicode.GetString(decryptedData));
            }
            catch
            {
                // Any failure, such as malformed Base64 or data protected for another user or with
                // other entropy, yields an empty SecureString instead of an exception.
                return new SecureString();
            }
        }

        public static SecureString ToSecureString(string input)
        {
            var secure = new SecureString();
            foreach (var c in input)
            {
                secure.AppendChar(c);
            }
            secure.MakeReadOnly();
            return secure;
        }

        public static string ToInsecureString(SecureString input)
        {
            string returnValue = string.Empty;
            IntPtr ptr = Marshal.SecureStringToBSTR(input);
            try
            {
                returnValue = Marshal.PtrToStringBSTR(ptr);
            }
            finally
            {
                // Runs even if the copy throws, so the unmanaged BSTR is zeroed and freed on every
                // path.
                Marshal.ZeroFreeBSTR(ptr);
            }
            return returnValue;
        }
    }
}
