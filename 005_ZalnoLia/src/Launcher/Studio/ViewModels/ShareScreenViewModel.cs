/*
 * Declares an empty share-screen view model whose only member is a parameterless constructor that
 * does nothing.
 */
using System.Windows.Media;
using Pen = System.Drawing.Pen;
using SolidBrush = System.Drawing.SolidBrush;
using Cursors = System.Windows.Input.Cursors;
using Launcher.Studio.Common;
using Launcher.Studio.Models;

namespace Launcher.Studio.ViewModels
{
    public class ShareScreenViewModel
    {
        public ShareScreenViewModel() 
        {
        }
    }
}
