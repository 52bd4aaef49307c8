using Launcher.Controls.Draw;
using Launcher.Elements;
using Launcher.Models;
using Launcher.Properties;
using Launcher.Resources.Language;
using Launcher.Studio.Common;
using Launcher.Studio.Controls.Draw.Figures;
using Launcher.Studio.Controls.Plugins.Windows;
using Launcher.Studio.Helpers;
using Launcher.Studio.Models;
using Launcher.Studio.Plugins.Cameras;
using Launcher.Studio.Presentations;
using Launcher.Studio.Providers.Serials;
using Launcher.Studio.RecordVideo;
using Launcher.Studio.Services;
using Launcher.Studio.Views.Medias;
using Launcher.Studio.Views.Medias.Settings;
using Launcher.Studio.Views.Options.Common;
using Launcher.Studio.WP.PropertyPanel.Effect;
using Launcher.Studio.WP.PropertyPanel.Figure;
using Launcher.Windows;
using Launcher.Windows.Plugins;
using Launcher.Windows.Settings;
using Launcher.Windows.Videos;
using Microsoft.Win32;
using Newtonsoft.Json;
using psy;
using psy.shared;
using psy.shared.PersonaTimer;
using psyplatform.net;
using psyplatform.net.Cmds;
using psyplatform.net.Enums;
using psyplatform.net.Exceptions;
using psyplatform.net.Extensions;
using QRCoder;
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
using Launcher.Studio.Views.Trims;
using Image = System.Windows.Controls.Image;
using Launcher.FilterEffect.Models;
using Launcher.FilterEffect.Common;
using Launcher.Studio.Options.Agora.Setting;
using Launcher.FilterEffect;
using Launcher.FilterEffect.Event;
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
