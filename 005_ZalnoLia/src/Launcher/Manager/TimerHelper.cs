using Launcher.Properties;
using Launcher.Studio.Common;
using Launcher.Studio.Models;
using Newtonsoft.Json;
using psy;
using System;
using System.Drawing.Imaging;
using System.IO.MemoryMappedFiles;
using System.Net.Http;
using System.Security.Cryptography;
using System.Windows;
using System.IO.Compression;
using System.Windows.Interop;
using Microsoft.Win32;
using System.Web.Script.Serialization;
using System.Security.Cryptography.X509Certificates;

namespace Launcher.Manager
{
    public class TimerHelper
    {
        public static string GetTimeStamp()
        {
            TimeSpan span = (DateTime.Now - new DateTime(1970, 1, 1, 0, 0, 0, 0));
            return Convert.ToInt64(span.TotalSeconds).ToString();
        }
    }
}
