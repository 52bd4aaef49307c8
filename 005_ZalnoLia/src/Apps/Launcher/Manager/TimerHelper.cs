using Launcher.Controls.Draw.Mask;
using Launcher.Controls.Draw.Shapes;
using Launcher.Properties;
using Launcher.Studio.Common;
using Launcher.Studio.Models;
using Launcher.Studio.WP.ColorSelector;
using Newtonsoft.Json;
using psy;
using psy.shared;
using psyplatform.net;
using psyplatform.net.Cmds;
using psyplatform.net.Events;
using psyplatform.net.Exceptions;
using System;
using System.Drawing.Imaging;
using System.IO.MemoryMappedFiles;
using System.Net.Http;
using System.Security.Cryptography;
using System.Windows;
using System.IO.Compression;
using System.Windows.Interop;
using Launcher.Studio.Presentations;
using Microsoft.Win32;
using Launcher.Elements;
using Launcher.Configurations;
using Launcher.Studio.Helpers;
using Launcher.Models;
using System.Web.Script.Serialization;
using System.Security.Cryptography.X509Certificates;
using Launcher.Studio.WP.FilterEffect;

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
