using System;
using System.ComponentModel;
using System.Windows.Controls;
using SolsavanLiveController = NuvixaLive.NuvixaLiveController;
using System.Timers;
using System.Net.NetworkInformation;

namespace LiveResources
{
    /// <summary>
    /// Interaction logic for MeetingInformation.xaml
    /// </summary>
    public partial class MeetingInformation : UserControl, INotifyPropertyChanged
    {
        private string _url;
        private SolsavanLiveController _controller;
        private bool _eventRunning = false, _copyTimerRunning = false;

        //for copy url file to clipboard
        private string tmp_url = "";
        private System.Timers.Timer urlTextTimer;

        #region Property Changed code

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        public ListView RosterList
        {
            get { return rosterList; }
            set { rosterList = value; }
        }

        //URL of the current event
        public string URL
        {
            get { return _url; }
            set
            {
                _url = value;
                OnPropertyChanged("URL");
            }
        }

        //on/off the main event (private event for attendee)- event when physically start
        public bool EventRunning
        {
            get { return _eventRunning; }
            set
            {
                _eventRunning = value;
                OnPropertyChanged("EventRunning");
            }
        }

        //turn on/off the timer used for copying URL to clipboard - event when physically start
        public bool CopyTimerRunning
        {
            get { return _copyTimerRunning; }
            set
            {
                _copyTimerRunning = value;
                urlTextTimer.Enabled = value;
                OnPropertyChanged("CopyTimerRunning");
            }
        }

        public MeetingInformation()
        {
            InitializeComponent();
            DataContext = this;

            urlTextTimer = new System.Timers.Timer(3000);
            urlTextTimer.AutoReset = false;
            urlTextTimer.Elapsed += urlTextTimer_Elapsed;
            NetworkChange.NetworkAvailabilityChanged += NetworkAvailabilityChanged;
        }

        private void NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            if (!e.IsAvailable)
            {
                EventRunning = false;
            }
        }

        public void setController(SolsavanLiveController controller)
        {
            _controller = controller;
            _controller.SignalBroadcastStarted += controller_SignalBroadcastStarted;
            _controller.SignalBroadcastEnded += controller_SignalBroadcastEnded;
            _controller.SignalBroadcastError += controller_SignalBroadcastError;
        }

        private void controller_SignalBroadcastError(string obj)
        {
            EventRunning = false;
        }

        private void controller_SignalBroadcastEnded()
        {
            EventRunning = false;
        }

        private void controller_SignalBroadcastStarted(string obj)
        {
            EventRunning = true;

            //initialize URLText with current event URL - can't directly use URLText.Text = URL
            //since deeper dispatching not allow to access controller
            //another way is to use data binding
            string static_url = String.Empty;
            _controller.GetViewerURL(ref static_url);
            URL = static_url;

            //set tool tip
            Action updateToolTipAction = () => { UrlBorder.ToolTip = URL; };

            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(updateToolTipAction);
            }
            else
                updateToolTipAction();
        }


        /*make a selected item not always selected
         * works in a view and reset the selected item to "NONE" 
         * need to have a non-selected item in the view
         * otherwise this works fine
         */
        private void rosterList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if ((sender != null) && (sender is ListView))
            {
                ListView view = sender as ListView;
                view.SelectedIndex = -1;
            }
        }

        //event handle for file URL copying
        //URL of the physical event will be override with text message for 3s
        //user can copy the URL to clipboard by clicking on the URL of the current event
        private void urlTextTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            URL = tmp_url;
            CopyTimerRunning = false;
        }

        //User can copy event URL by click on the URL text at the button of the
        //meeting panel
        private void UrlText_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (!CopyTimerRunning)
            {
                Clipboard.CopyToClipboard(URL);
                tmp_url = URL;
                URL = "Successfully Copied!";
                CopyTimerRunning = true;
            }
        }

        //Display information in FlatMessageBox of how to add new attendee 
        private void AddNewAttendee_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            FlatMessageBox messageBox = new FlatMessageBox(null, "#113558", "#016BA5", "Add a new attendee",
                "To add a new attendee, simply have them paste the URL into a web browser", FlatMessageBox.MessageType.Ok);

            messageBox.ShowDialog();
        }
    }

}
