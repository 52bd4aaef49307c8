/*
 * Opens the annotation toolbar window on a button click and closes it when this window unloads.
 */
using RenlaVik.AlviLin.Conversation.Views;
using System.Windows;
using System.Windows.Controls;

namespace TestAnn
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {

        AnotationToolBarView _toolbar = null;
        public MainWindow()
        {
            InitializeComponent();
            this.Unloaded += MainWindow_Unloaded;
        }

        private void MainWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_toolbar != null)
            {
                this._toolbar.Close();
              

            }
            // The field is cleared so that a later unload does not try to close the same window
            // again.
            _toolbar =null;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The field holds only the most recent toolbar, and that is the one the unload handler
            // closes.
            _toolbar = new AnotationToolBarView();
            _toolbar.Show();
        }
    }
}
