using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LiveResources
{
    /// <summary>
    /// A recording in the takes list: its thumbnail, a check box and a delete button.
    /// </summary>
    public partial class CustomListBoxItem : UserControl
    {
        public event RoutedEventHandler OnDeleteClick;
        public event RoutedEventHandler OnCheckboxClick;

        public CustomListBoxItem()
        {
            InitializeComponent();
        }

        public long Id { get; set; }

        public bool IsChecked { get; set; }

        public ImageSource Thumbnail
        {
            get { return ThumbnailImage.Source; }
            set { ThumbnailImage.Source = value; }
        }

        public string ButtonToolTip
        {
            get { return DeleteButton.ToolTip as string; }
            set { DeleteButton.ToolTip = value; }
        }

        public bool IsSelected
        {
            get { return SelectedBorder.Visibility == Visibility.Visible; }
            set { SelectedBorder.Visibility = value ? Visibility.Visible : Visibility.Hidden; }
        }

        public void MakeChecked(bool isChecked)
        {
            CheckboxButton.IsChecked = isChecked;
        }

        private void CheckboxButton_Click(object sender, RoutedEventArgs e)
        {
            // the owner flips IsChecked and shows it through MakeChecked
            CheckboxButton.IsChecked = IsChecked;
            OnCheckboxClick?.Invoke(this, e);
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            OnDeleteClick?.Invoke(this, e);
        }
    }
}
