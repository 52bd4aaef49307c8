using System.Windows;
using System.Windows.Controls;

using RalbeRexLib;
using Launcher.Studio.Core;
using Launcher.Studio.ViewModels;

namespace Launcher.Studio.Views
{
    public partial class DriveAllFilesView : UserControl
    {
        public DriveAllFilesView()
        {
            InitializeComponent();
        }
    }
}
