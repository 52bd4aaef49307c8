/*
 * Reads an embedded resource of the executing assembly as text, logging and returning an empty
 * string when it cannot be read.
 */
using System;
using System.IO;
using System.Reflection;

namespace Launcher.Studio.Common.WebDavClient.Helpers
{
    public class XmlHelper
    {
        /// <summary>
        /// filePath is a manifest resource name, not a disk path; an unknown name yields a null
        /// stream, the StreamReader constructor then throws, and the catch returns string.Empty.
        /// </summary>
        public static string GetXmlStringFromFile(string filePath)
        {
            try
            {
                Assembly thissembly = Assembly.GetExecutingAssembly();
                Stream stream = thissembly.GetManifestResourceStream(filePath);
                StreamReader sr = new StreamReader(stream);
                string publicProp = sr.ReadToEnd();
                sr.Close();
                stream.Close();
                return publicProp;
            }
            catch (Exception ex)
            {
                Global.LogError($"GetXmlStringFromFile error: {ex}");                
            }
            return string.Empty;
        }
    }
}
