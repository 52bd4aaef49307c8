/*
 * Dialog that asks for a new project name and checks it against the project's folder before
 * closing. It does not rename anything itself; the accepted text is left in Name for the caller.
 */
using Launcher.Studio.Common;
using Launcher.Studio.Models;
using Launcher.Studio.Views.HomePage;
using System;
using System.IO;
using System.Windows;
using StudioResources.UserControls;

namespace Launcher.Studio.Views.Project
{
    /// <summary>
    /// Interaction logic for RenameOnboardingWindow.xaml
    /// </summary>
    public partial class RenameOnboardingWindow : Window
    {
        /// <summary>
        /// Copied from the text box on every click, even when validation then fails.
        /// </summary>
        public string Name = string.Empty;
        /// <summary>
        /// Must be set before the rename button is clicked; while it is null, clicking does nothing
        /// and the dialog stays open.
        /// </summary>
        public ProjectEntityModel project = null;
        public RenameOnboardingWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// add defult text into the rename textbox
        /// </summary>
        public void SetText(string text)
        {
            // The text is selected and scrolled to the end so the user can type over it at once.
            this.txtName.Text = text;
            this.txtName.Focus();
            this.txtName.SelectAll();
            this.txtName.ScrollToEnd();
        }

        private void btnRename_Click(object sender, RoutedEventArgs e)
        {
            this.Name = this.txtName.Text;
            if (this.project != null)
            {
                try
                {
                    // Each rejected case throws with a localized message, which the catch below
                    // shows. The rejected cases are a blank name, invalid file-name characters or
                    // any of ':', '/' or '\\', and a name whose folder already exists.
                    if (string.IsNullOrWhiteSpace(this.Name))
                    {
                        throw new Exception(LocalText.Lang.ProjectNameEmpty);
                    }
                    else if (this.Name.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0
                        || (this.Name.IndexOfAny(new char[] { ':', '/', '\\' }) >= 0))
                    {
                        throw new Exception(LocalText.Lang.ProjectNameSpch);
                    }
                    else
                    {
                        string targetProjectPath = project.ProjectLocation;
                        DirectoryInfo directoryInfo = new DirectoryInfo(targetProjectPath);
                        // The new path is the new name in the same parent folder; for example, a
                        // project at C:\Projects\Old renamed to New is checked as C:\Projects\New.
                        string targetProjectNewPath = Path.Combine(directoryInfo.Parent.FullName, this.Name);
                        if (Directory.Exists(targetProjectNewPath))
                        {
                            throw new Exception(LocalText.Lang.ProjectNameDuplicate);
                        }
                        else
                        {
                            this.Close();
                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The error box is owned by the overlay when it is not parked, and otherwise
                    // by the main window found by its title.
                    Window owner = CenterPanelWindow.Instance.IsVisible ? CenterPanelWindow.Instance : Global.GetWindow("Milerel Presenter Studio");
                    PresenterMessageBox.Show(owner, LocalText.Lang.SaveProjectFailed, ex.Message, LocalText.Lang.OkayText, 1);
                }
            }
        }
    }
}
