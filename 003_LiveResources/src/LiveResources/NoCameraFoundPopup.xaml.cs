/*
 * Shows this window bound to a view model built from the three texts, and closes the window when
 * that view model raises Closed.
 */
using System.Windows;

namespace LiveResources
{
    public partial class NoCameraFoundPopup : Window
    {
        private NoCameraFoundPopupViewModel ViewModel;
        public NoCameraFoundPopup()
        {
            this.InitializeComponent();
        }

        public void Show(string title, string content, string buttonContent)
        {
            // The view model is built only on the first call, so later calls reuse the first
            // texts.
            if (this.ViewModel == null)
            {
                this.ViewModel = new NoCameraFoundPopupViewModel(title, content, buttonContent);
                ViewModel.Closed += (e, v) =>
                {
                    this.Close();
                };
            }

            this.DataContext = ViewModel;
            this.Show();
        }
    }
}
