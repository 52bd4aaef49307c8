/*
 * Backs a list-item title control with a bindable title, a date and several visibility flags, all
 * stored as dependency properties whose CLR wrappers only read and write the property system. When
 * the loading indicator becomes visible, a change callback collapses the sync, upload and download
 * indicators, so the loading state replaces them at that moment. A press on the sync status
 * element raises SyncStatusEvent with this control's Name, which lets a listener tell which item
 * was pressed. DriveSyncStatusEventArgs is the payload for that event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace LiveResources
{
    /// <summary>
    /// Interaction logic for CustomListBoxItemTitle.xaml
    /// </summary>
    public partial class CustomListBoxItemTitle : UserControl
    {
        /// <summary>
        /// Raised from the sync status press handler. The sender passed on is the element that was
        /// pressed, not this control, so listeners should take the item from the args.
        /// </summary>
        public event EventHandler<DriveSyncStatusEventArgs> SyncStatusEvent;

        //// Allways provide a norma .Net property wrapper around a DependancyProperty
        public static DependencyProperty IsHitTestVisibleProperty = DependencyProperty.Register(
                 "IsHitTestVisible",
                 typeof(bool), typeof(CustomListBoxItemTitle),
                 new PropertyMetadata(false));

        /// <summary>
        /// All the visibility flags below start Collapsed, so every indicator stays hidden until a
        /// binding or a caller sets it.
        /// </summary>
        public static DependencyProperty DrivePanelVisiblityProperty = DependencyProperty.Register(
                 "DrivePanelVisiblity",
                 typeof(Visibility), typeof(CustomListBoxItemTitle),
                 new PropertyMetadata(Visibility.Collapsed));

        public static DependencyProperty SyncStatusVisiblityProperty = DependencyProperty.Register(
                 "SyncStatusVisiblity",
                 typeof(Visibility), typeof(CustomListBoxItemTitle),
                 new PropertyMetadata(Visibility.Collapsed));

        public static DependencyProperty UploadStatusVisiblityProperty = DependencyProperty.Register(
                 "UploadStatusVisiblity",
                 typeof(Visibility), typeof(CustomListBoxItemTitle),
                 new PropertyMetadata(Visibility.Collapsed));

        public static DependencyProperty DownloadStatusVisiblityProperty = DependencyProperty.Register(
                 "DownloadStatusVisiblity",
                 typeof(Visibility), typeof(CustomListBoxItemTitle),
                 new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// The only property with a change callback. Its new value can collapse the other three
        /// status flags, as done in OnLoadingStatusVisiblityPropertyChanged.
        /// </summary>
        public static DependencyProperty LoadingStatusVisiblityProperty = DependencyProperty.Register(
                 "LoadingStatusVisiblity",
                 typeof(Visibility), typeof(CustomListBoxItemTitle),
                 new PropertyMetadata(Visibility.Collapsed, OnLoadingStatusVisiblityPropertyChanged));

        /// <summary>
        /// Title and Date are registered without metadata, so both default to null until they are
        /// set.
        /// </summary>
        public static DependencyProperty TitleProperty = DependencyProperty.Register(
                 "Title",
                 typeof(string), typeof(CustomListBoxItemTitle));

        public static DependencyProperty DateProperty = DependencyProperty.Register(
                 "Date",
                 typeof(string), typeof(CustomListBoxItemTitle));


        public bool IsHitTestVisible
        {
            get { return (bool)GetValue(IsHitTestVisibleProperty); }
            set { SetValue(IsHitTestVisibleProperty, value); }
        }

        public Visibility DrivePanelVisiblity
        {
            get { return (Visibility)GetValue(DrivePanelVisiblityProperty); }
            set { SetValue(DrivePanelVisiblityProperty, value); }
        }

        public Visibility SyncStatusVisiblity
        {
            get { return (Visibility)GetValue(SyncStatusVisiblityProperty); }
            set { SetValue(SyncStatusVisiblityProperty, value); }
        }

        public Visibility UploadStatusVisiblity
        {
            get { return (Visibility)GetValue(UploadStatusVisiblityProperty); }
            set { SetValue(UploadStatusVisiblityProperty, value); }
        }

        public Visibility DownloadStatusVisiblity
        {
            get { return (Visibility)GetValue(DownloadStatusVisiblityProperty); }
            set { SetValue(DownloadStatusVisiblityProperty, value); }
        }

        public Visibility LoadingStatusVisiblity
        {
            get { return (Visibility)GetValue(LoadingStatusVisiblityProperty); }
            set { SetValue(LoadingStatusVisiblityProperty, value); }
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set
            {
                SetValue(TitleProperty, value);
            }
        }

        public string Date
        {
            get { return (string)GetValue(DateProperty); }
            set { SetValue(DateProperty, value); }
        }

        /// <summary>
        /// Runs after LoadingStatusVisiblity changes, and only a new value of Visible has an
        /// effect. For example, going from Collapsed to Visible collapses download, upload and
        /// sync. Going from Visible to Collapsed or Hidden changes nothing, so those indicators
        /// stay collapsed until something sets them again. Nothing stops a caller from making them
        /// visible afterwards, even while loading is still visible.
        /// </summary>
        private static void OnLoadingStatusVisiblityPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback is static and shared by all instances, so the instance comes from d,
            // and anything that is not this control is ignored.
            CustomListBoxItemTitle thisInstance = d as CustomListBoxItemTitle;
            if (thisInstance != null)
            {
                if ((Visibility)e.NewValue == Visibility.Visible)
                {
                    thisInstance.DownloadStatusVisiblity = Visibility.Collapsed;
                    thisInstance.UploadStatusVisiblity = Visibility.Collapsed;
                    thisInstance.SyncStatusVisiblity = Visibility.Collapsed;
                }
            }
        }

        public CustomListBoxItemTitle()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Handles the tunnelling preview mouse-down, so it runs before the ordinary bubbling
        /// mouse-down and still runs even if that event is later marked handled. Nothing is raised
        /// when no listener is attached.
        /// </summary>
        private void SyncStatusButton_PreviewMouseLeftButtonDown ( object sender, MouseButtonEventArgs e )
        {
            if ( SyncStatusEvent != null )
            {
                // ItemName is this control's Name, so items need distinct names for listeners to
                // tell them apart.
                SyncStatusEvent ( sender, new DriveSyncStatusEventArgs ( this.Name ) );
            }
        }
    }

    /// <summary>
    /// Carries the name of the item whose sync status was pressed. The value is fixed at
    /// construction because the setter is private.
    /// </summary>
    public class DriveSyncStatusEventArgs : EventArgs
    {
        public DriveSyncStatusEventArgs ( String itemName )
        {
            ItemName = itemName;
        }

        public String ItemName { get; private set; }
    }
}
