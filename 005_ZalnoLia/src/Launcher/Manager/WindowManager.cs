using Launcher.Properties;
using Launcher.Studio.Common;
using Launcher.Studio.Models;
using Microsoft.Win32;
using Newtonsoft.Json;
using psy;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Management;
using System.IO;
using System.IO.Compression;
using System.Linq.Expressions;
using System.Security.Principal;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shell;
using Application = System.Windows.Application;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Windows.Media.Color;
using ContextMenu = System.Windows.Controls.ContextMenu;
using DragDropEffects = System.Windows.DragDropEffects;
using MenuItem = System.Windows.Controls.MenuItem;
using Point = System.Windows.Point;
using Size = System.Windows.Size;
using System.Windows.Media.Animation;
using System.Windows.Interop;
using Path = System.IO.Path;
using Image = System.Windows.Controls.Image;
using System.Drawing.Text;

namespace Launcher.Manager
{
    public class WindowManager
    {
        public static WinState CurrentState = WinState.Stop;
        public static long PageIndex = 0;
        public static long StopIndex = -1;

        public static Window MainWindow = null;
        public static Window OnBoardingWindow = null;
        public static WindowStatus CurrentStatus = WindowStatus.Normal;
    }
}
