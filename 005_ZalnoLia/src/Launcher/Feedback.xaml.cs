/*
 * Builds a feedback request from this window and sends it when Done is clicked. The text box
 * becomes the experience text, and the OnText of every checked toggle button in CheckboxFields
 * becomes a product entry. Both go into a FeedbackStruct that is passed to the cloud object given
 * to the constructor. Before sending, the click saves whether to ask for feedback again, and
 * afterwards the whole application shuts down.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using LiveResources;
using Infralution.Localization.Wpf;
using RalbeRex;

namespace Launcher
{
    /// <summary>
    /// Interaction logic for Feedback.xaml
    /// </summary>
    public partial class Feedback : Window
    {
        RalbeRex.IRalbeRex cloud;

        public Feedback( RalbeRex.IRalbeRex m_cloud)
        {
            InitializeComponent();
            cloud = m_cloud;
        }

        private RalbeRex.FeedbackStruct getParams()
        {
            RalbeRex.FeedbackStruct f = new RalbeRex.FeedbackStruct();

            List<string> products = new List<string>();
            f.Experience = UserText.Text;
            // Every child of CheckboxFields must be a CustomToggleButton, or the cast throws; the
            // order of children sets the order of Products.
            for (int i = 0; i < CheckboxFields.Children.Count; i++)
            {
                CustomToggleButton chk = (CustomToggleButton)CheckboxFields.Children[i];
                // IsChecked is nullable, so comparing to true counts an indeterminate button as
                // unchecked.
                if (chk.IsChecked == true)
                {
                    products.Add(chk.OnText);
                }
            }
            f.Products = products.ToArray();
            return f;
        }

        private void SendRequest()
        {
            //Build inputs for method call
            cloud.FeedbackRequest(getParams());
        }
        
        private void DoneButton_Click(object sender, RoutedEventArgs e)
        {
            // The setting is saved as the inverse of the checkbox, so ticking it turns asking off.
            Properties.Settings.Default.AskFeedback = (bool)!DontAskAgain.IsChecked;
            Properties.Settings.Default.Save();
            SendRequest();
            // Shutdown comes after the request call returns, so the feedback is handed to the
            // cloud object before the application exits.
            Application.Current.Shutdown();
        }

        private void HeaderMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

    }


}
