// Stand-in for PsyHardwareIdApi (the maker's machine-id library): the id is Windows' machine GUID.
using System;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace PsyHardwareIdApi
{
    public class PsyHardwareId
    {
        public string GetHardwareID()
        {
            object guid = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Cryptography", "MachineGuid", null);
            return guid != null ? guid.ToString() : Environment.MachineName;
        }

        public string getSHA512Hash(string value, string salt)
        {
            using (SHA512 sha = SHA512.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(value + salt));
                StringBuilder text = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash)
                {
                    text.Append(b.ToString("x2"));
                }
                return text.ToString();
            }
        }
    }
}
