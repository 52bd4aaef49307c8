/*
 * Lets the user start a broadcast, either as a new event or from one of the events the cloud
 * object lists. When the control becomes visible, it enumerates events on a thread-pool thread,
 * waits up to four seconds on the calling thread, and then fills the combo box. Done passes the
 * chosen event id, or null for a new event, to StartEvent, which queues two pool jobs. One asks
 * the cloud to start the event and hands the returned URLs to the live controller; the other waits
 * for that job to signal and then starts the broadcast animation. SetParent must run first,
 * because every path dereferences the stored controller and cloud.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using RalbeRex;
using System;
using SolsavanLiveController = NuvixaLive.NuvixaLiveController;
using System.Threading;

namespace LiveResources
{
    /// <summary>
    /// Interaction logic for MeetingSelector.xaml
    /// </summary>
    public partial class MeetingSelector : UserControl 
    {
        // hold meeting events
        private EventStruct[] events;

        private ControlPanel Parent = new ControlPanel();

        //URL of the physical event
        public string _currentEventURL = null;

        //logic to check if the events is enumerated
        private bool _getEvent = false;
        /// <summary>
        /// Starts unsignalled. SetLiveInfoThread sets it on both success and failure, and
        /// StartEventWorker blocks on it, so the animation never starts before the live-info step
        /// has finished. Being auto-reset, one Set releases only one waiting worker.
        /// </summary>
        private AutoResetEvent _liveInfoSetEvent = new AutoResetEvent(false);

        /// <summary>
        /// A combo box entry that keeps the event id next to its label, so DoneButton_Click can
        /// recover the id from the selected item.
        /// </summary>
        private class MeetingEntryTextBlock : TextBlock
        {
            public string id;
            public string name;

            public MeetingEntryTextBlock(string id, string name)
            {
                this.id = id;
                this.name = name;
                // A missing, empty or "Untitled Meeting" name falls back to the id: id "42" with
                // name "Untitled Meeting" is shown as "Event ID: 42".
                if (this.name != null && this.name != "" && this.name != "Untitled Meeting")
                {
                    this.Text = this.name;
                }
                else
                {
                    this.Text = "Event ID: " + this.id;
                }
                this.FontFamily = new System.Windows.Media.FontFamily("Arial");
                this.FontSize = 12;
            }
        }

        public MeetingSelector()
        {
            InitializeComponent();
            DataContext = this;
        }

        public event Action BeforeCountdown;

        /// <summary>
        /// Swaps the controller and cloud the selector works against. The old controller's handlers
        /// are detached first, so repeated calls leave each handler attached to one controller
        /// only. The controller must not be null, since it is dereferenced right after assignment.
        /// </summary>
        public void SetParent(SolsavanLiveController controller, IRalbeRex cloud)
        {
            //stop current event subcription
            if (Parent.m_nxLiveController != null)
            {
                Parent.m_nxLiveController.SignalBroadcastEnded -= m_nxLiveController_SignalBroadcastEnded;
                Parent.m_nxLiveController.SignalBroadcastStarted -= m_nxLiveController_SignalBroadcastStarted;
                Parent.m_nxLiveController.SignalBroadcastError -= m_nxLiveController_SignalBroadcastError;
            }

            //asign new controller
            Parent.m_nxLiveController = controller;
            Parent.m_nxCloud = cloud;

            //subscribe to new controller evn
            Parent.m_nxLiveController.SignalBroadcastEnded += m_nxLiveController_SignalBroadcastEnded;
            Parent.m_nxLiveController.SignalBroadcastStarted += m_nxLiveController_SignalBroadcastStarted;
            Parent.m_nxLiveController.SignalBroadcastError += m_nxLiveController_SignalBroadcastError;
        }

        private void m_nxLiveController_SignalBroadcastStarted(string obj)
        {

        }

        private void m_nxLiveController_SignalBroadcastEnded()
        {

        }

        private void m_nxLiveController_SignalBroadcastError(string obj)
        {
            // An error gets the same handling as a normal end of broadcast.
            m_nxLiveController_SignalBroadcastEnded();
        }


        private void DisplayMessage(string message)
        {
        }

        public void FireBeforeCountdownEvent()
        {
            // With no subscribers nothing is raised; otherwise the handlers run on the caller's
            // thread.
            if (BeforeCountdown != null)
            {
                BeforeCountdown();
            }
        }

        //function that start a meeting (pysically event)
        private void StartEvent(string reqID)
        {  
            if (Parent != null)
            {
                string cur_mic = String.Empty;
                Parent.m_nxLiveController.GetCurrentMic(ref cur_mic);

                // Clears any signal left from an earlier start, so the worker queued below waits
                // for this request's live info and not a stale one.
                _liveInfoSetEvent.Reset();
                // reqID is null when a new event was requested and is handed unchanged to the
                // cloud's StartEvent.
                ThreadPool.QueueUserWorkItem(SetLiveInfoThread, reqID);

                string static_url = String.Empty;
                Parent.m_nxLiveController.GetViewerURL(ref static_url);

                _currentEventURL = static_url;

                // BeforeCountdown is raised before the animation job is queued, while the
                // live-info job may still be running.
                FireBeforeCountdownEvent();

                // false is boxed as skipAnimation, so StartEventWorker asks for the full
                // animation.
                ThreadPool.QueueUserWorkItem(StartEventWorker, false);
            }
        }

        public void StartEventWorker(object skipAnimation)
        {
            // Runs on a pool thread, and the argument must be a boxed bool or the cast throws.
            // WaitOne returns only after SetLiveInfoThread signals, which it does on both of its
            // return paths.
            _liveInfoSetEvent.WaitOne();
            Parent.m_nxLiveController.StartBroadcastAnimation((bool)skipAnimation); 
        }

        public void SetLiveInfoThread(object stateInfo)
        {
            string viewURL = null;
            string static_url = null;
            string publish_url = null;
            string publish_key = null;
            string chat_url = null;
            string meetingName = null;

            // stateInfo is the reqID from StartEvent, so it may be null for a new event.
            string requestedEv = (string)stateInfo;
            if (!Parent.m_nxCloud.StartEvent(requestedEv, ref viewURL, ref static_url, ref publish_url, ref publish_key, ref chat_url, ref meetingName))
            {
                // Signals even on failure so the waiting StartEventWorker is released; SetLiveInfo
                // is skipped and the animation starts without new live info.
                _liveInfoSetEvent.Set();
                return;
            }

            Parent.m_nxLiveController.SetLiveInfo(static_url, publish_url, chat_url, publish_key, meetingName);
            _liveInfoSetEvent.Set();
        }

        public void UpdateEvents(object stateInfo)
        {
            // Runs on a pool thread. The flag goes true once EnumerateEvents returns, whatever it
            // wrote into events, and the visibility handler polls it to know the list is ready.
            _getEvent = false;

            if (Parent != null)
            {
                string viewURL = "";
                Parent.m_nxCloud.EnumerateEvents(ref viewURL, out this.events);
                _getEvent = true;
            }
        }

        //function that execute after CANCEL button is clicked
        private void Close()
        {
            // Collapsing raises IsVisibleChanged with IsVisible false, which that handler ignores.
            Visibility = System.Windows.Visibility.Collapsed;
        }

        private void CancelButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Close();
        }

        //function that execute when Done button is clicked
        private void DoneButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // A new event passes a null id. An existing event needs a selected entry with a
            // non-empty id, which excludes the "No events available" placeholder added with id "".
            if (CreateEventCheckbox.IsChecked == true)
            {
                StartEvent(null);
            }
            else if (ExistingEventCheckbox.IsChecked == true)
            {
                if (ExistingEventCombobox.Items.Count > 0)
                {
                    if (ExistingEventCombobox.SelectedItem != null)
                    {
                        string requestedEv = ((MeetingEntryTextBlock)ExistingEventCombobox.SelectedItem).id; 
                        if (requestedEv != null && requestedEv != "")
                        {
                            StartEvent(requestedEv);
                        }
                    }
                    else
                    {
                        DisplayMessage("Please select an event");
                    }
                }
            }
            // Reached on every path, so the panel collapses even when nothing was started.
            Close();
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            //Avoid being executed in XAML designer
            if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this) && IsVisible)
            {
                int nTimeout = 0;

                ThreadPool.QueueUserWorkItem(UpdateEvents);

                // Wait up to 4 seconds to recieve events
                while (!_getEvent && nTimeout < 8)
                {
                    // Each pass sleeps the calling thread. If the events arrive after the eighth
                    // pass, the list is treated as unavailable.
                    Thread.Sleep(500);
                    nTimeout++;
                }

                // The create button is the default, and the existing-event button stays disabled
                // unless a non-empty event list arrived.
                RadioButton buttonToClick = CreateEventCheckbox;

                ExistingEventCheckbox.IsEnabled = false;

                // Reset the combobox
                ExistingEventCombobox.Items.Clear();

                if (_getEvent == false)
                {
                    // The placeholder has an empty id, so picking it never starts an event.
                    ExistingEventCombobox.Items.Add(new MeetingEntryTextBlock("", "No events available"));
                    DisplayMessage("Problem when loading event");
                    
                    //Display FlatMessageBox
                    FlatMessageBox messageBox = new FlatMessageBox(null, "#B48186", "#B42C39", "Can not get event information",
                                    "Please try again or start with new meeting!", FlatMessageBox.MessageType.Ok);
                
                    messageBox.ShowDialog();


                }
                else
                {
                    // Add the events to the combobox
                    if (events != null)
                    {
                        for (int i = 0; i < events.Length; ++i)
                        {
                            ExistingEventCombobox.Items.Add(new MeetingEntryTextBlock(events[i].id, events[i].name));
                        }
                        // Only a non-empty list enables and preselects the existing-event choice.
                        if (events.Length != 0)
                        {
                            ExistingEventCheckbox.IsEnabled = true;
                            buttonToClick = ExistingEventCheckbox;
                        }
                        else
                        {
                            ExistingEventCombobox.Items.Add(new MeetingEntryTextBlock("", "No events available"));
                        } 
                    }
                }

                // Selecting index 0 fires ExistingEventCombobox_SelectionChanged, which checks the
                // existing-event button. Setting buttonToClick afterwards makes the choice made
                // above the one applied last.
                ExistingEventCombobox.SelectedIndex = 0;
                buttonToClick.IsChecked = true;

                // Reset so the next time the control is shown it waits for a fresh enumeration.
                _getEvent = false;
            }
        }

        private void ExistingEventCombobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Click on the existing event radio button if the selection is changed
            ExistingEventCheckbox.IsChecked = true;
        }
    }
}
