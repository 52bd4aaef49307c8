/*
 * Copies the text of a UserTextbox into the NoteContent dependency property on every change, so
 * the note can be bound from outside.
 */
using StudioResources.UserControls;
using System.Windows;
using System.Windows.Controls;

namespace Launcher.Studio.Views.HomePage.ToolBars
{
    /// <summary>
    /// NotesBar.xaml 的交互逻辑
    /// </summary>
    public partial class NotesBar : UserControl
    {
        /// <summary>
        /// Registered without metadata, so the default is null and no change callback runs; values
        /// flow only from the textbox to this property.
        /// </summary>
        public static DependencyProperty NoteContentProperty = DependencyProperty.Register("NoteContent", typeof(string), typeof(NotesBar));
        public NotesBar()
        {
            InitializeComponent();
        }

        public string NoteContent
        {
            get { return (string)GetValue(NoteContentProperty); }
            set { SetValue(NoteContentProperty, value); }
        }

        private void UserTextbox_TextChanged(object sender, TextChangedEventArgs e)
        {
            NoteContent = ((UserTextbox)sender).Text;
        }
    }
}
