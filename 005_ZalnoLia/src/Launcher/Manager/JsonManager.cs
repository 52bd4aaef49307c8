/*
 * Serializes objects to and from JSON strings with DataContractJsonSerializer over UTF-8, and
 * reads or replaces whole text files holding that JSON.
 */
using Launcher.Studio.Common;
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Launcher.Manager
{
    public class JsonManager
    {
        public static String GetJson<T>(T obj)
        {
            DataContractJsonSerializer json = new DataContractJsonSerializer(typeof(T));
            using (MemoryStream stream = new MemoryStream())
            {
                json.WriteObject(stream, obj);
                String jsonString = System.Text.Encoding.UTF8.GetString(stream.ToArray());
                return jsonString;
            }
        }

        public static T ParseFromJson<T>(string szJson)
        {
            // T needs a public parameterless constructor, or CreateInstance throws before parsing
            // starts.
            T obj = System.Activator.CreateInstance<T>();
            using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(szJson)))
            {
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
                return (T)serializer.ReadObject(ms);
            }
        }

        public static void WriteJsonFile(String path, String jsonConents)
        {
            using (FileStream fs = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                // Truncating first keeps shorter new text from leaving the old file's tail behind;
                // WriteLine then adds a trailing newline.
                fs.Seek(0, SeekOrigin.Begin);
                fs.SetLength(0); //清空txt文件
                // Encoding.UTF8 writes a byte-order mark at the start of the file.
                using (StreamWriter sw = new StreamWriter(fs, Encoding.UTF8))
                {
                    sw.WriteLine(jsonConents);
                }
            }
        }

        public static String GetJsonFile(String filepath)
        {
            String recordContent = String.Empty;
            // OpenOrCreate means a missing file is created empty and an empty string is returned
            // rather than an exception.
            using (FileStream fs = new FileStream(filepath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                using (StreamReader sr = new StreamReader(fs, Encoding.UTF8))
                {
                    recordContent = sr.ReadToEnd().ToString();
                }
            }
            return recordContent;
        }
    }
}
