namespace Launcher.Studio.Views
{
    using System.Windows.Controls;

    /// <summary>
    /// The loadingview.
    /// </summary>
    public partial class LoadingView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LoadingView"/> class.
        /// </summary>
        public LoadingView()
        {
            // Loads the control's XAML markup; without this call the view renders empty.
            InitializeComponent();
        }
    }
}
