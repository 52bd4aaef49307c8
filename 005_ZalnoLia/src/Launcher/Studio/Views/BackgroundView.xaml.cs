/*
 * Code-behind for a WPF list of background entries: the constructor binds the main grid to the
 * shared BackgroundViewModel instance, and each handler casts that DataContext back and forwards
 * to it. Becoming visible refreshes the driver image. Delete and add buttons pass the clicked
 * item's file, and its id when adding. Search runs on a click or on Return, reaching the list
 * bottom asks for more results for the current search text, and a link text opens the item's URL.
 */
using Launcher.Studio.Models;
using Launcher.Studio.ViewModels;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Net.Http;

namespace Launcher.Studio.Views
{
    /// <summary>
    /// Interaction logic for BackgroundView.xaml
    /// </summary>
    public partial class BackgroundView : UserControl
    {
        public BackgroundView()
        {
            InitializeComponent();
            // The handlers below read the view model from gridMain.DataContext, so the binding has
            // to be set on this grid.
            gridMain.DataContext = BackgroundViewModel.Instance;
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(BackgroundView_IsVisibleChanged);
        }
        public void SetBackground(ProjectEntityModel pem)
        {
            (gridMain.DataContext as BackgroundViewModel).SetBackground(pem);
        }
        void BackgroundView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // NewValue holds the new IsVisible value, so only a change to visible refreshes the
            // image and hiding does nothing.
            bool isVisible = (bool)e.NewValue;
            if(isVisible)
            {
                (gridMain.DataContext as BackgroundViewModel).UpdateVisualDriverImage();
            }
            
        }
        private void DeleteBtn_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled first stops the mouse-up from reaching the list item
            // beneath, even when the item is not a BackgroundModel.
            e.Handled = true;
            Border bd = sender as Border;
            if (bd.DataContext != null)
            {
                BackgroundModel bm = bd.DataContext as BackgroundModel;
                if (bm != null)
                {
                    (gridMain.DataContext as BackgroundViewModel).DeleteFile(bm.File);
                }
            }
        }

        private void AddBtn_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            Border bd = sender as Border;
            if (bd.DataContext != null)
            {
                BackgroundModel bm = bd.DataContext as BackgroundModel;
                if (bm != null)
                {
                    (gridMain.DataContext as BackgroundViewModel).AddCloudtoLocal(bm.File,bm.Id);
                }
            }
        }
        private void Grid_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            (gridMain.DataContext as BackgroundViewModel).Search(tbSearchText.Text);
        }
        
        private void TbSearchText_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                (gridMain.DataContext as BackgroundViewModel).Search(tbSearchText.Text);
            }
        }
        

        private void ListBox_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // The bottom is reached when offset plus viewport equals extent, for example 400 + 300
            // = 700; the nonzero check skips a list short enough to fit at offset 0.
            if((e.VerticalOffset != 0) && (e.VerticalOffset + e.ViewportHeight == e.ExtentHeight))
            {
                (gridMain.DataContext as BackgroundViewModel).ScrollBottom(tbSearchText.Text);
            }
        }

        private void AuthURL_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            BackgroundModel bm = (sender as TextBlock).DataContext as BackgroundModel;
            if(bm != null)
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(bm.AuthURL));
            }
            e.Handled = true;
        }
    }
}
