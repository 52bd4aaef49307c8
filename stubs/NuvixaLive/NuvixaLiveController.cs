// Stand-in for the maker's NuvixaLive live engine (NuvixaLiveController): plain, there is no broadcast server, so a broadcast ends in its error signal.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Threading;

namespace NuvixaLive
{
    public partial class NuvixaLiveController
    {
        public event Action<string> SignalBroadcastStarted;
        public event Action SignalBroadcastEnded;
        public event Action<string> SignalBroadcastError;

        private string m_viewerUrl = string.Empty;
        private string m_publishUrl = string.Empty;
        private string m_currentMic = string.Empty;
        private bool m_broadcasting;
        private bool m_attemptReported;

        // the signals come on the thread that created the controller (the UI thread), as their handlers expect
        private readonly SynchronizationContext m_signalContext = SynchronizationContext.Current ?? new SynchronizationContext();

        private void Raise(Action signal)
        {
            m_signalContext.Post(_ => signal(), null);
        }

        public void SetLiveInfo(string viewerUrl, string publishUrl, string chatUrl, string publishKey, string meetingName)
        {
            m_viewerUrl = viewerUrl ?? string.Empty;
            m_publishUrl = publishUrl ?? string.Empty;
        }

        public void GetViewerURL(ref string url)
        {
            url = m_viewerUrl;
        }

        // the microphone last chosen (the program keeps it in its AudioName user setting), else the one found at the start
        public void GetCurrentMic(ref string mic)
        {
            ClientSettingsSection settings = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).GetSection("userSettings/Launcher.Properties.Settings") as ClientSettingsSection;
            string chosen = settings?.Settings.Get("AudioName")?.Value.ValueXml.InnerText;
            List<string> names = new List<string>();
            GetMicNames(ref names);
            mic = names.Contains(chosen) ? chosen : m_currentMic;
        }

        // No broadcast server here: the stream cannot be published, so the engine reports the error (its handlers end the broadcast).
        // one report per attempt: PrepareToBroadcast has already reported the one that this start follows
        public void StartBroadcastAnimation(bool skipAnimation)
        {
            if (!m_attemptReported)
            {
                BroadcastError();
            }
            m_attemptReported = false;
        }

        private void BroadcastError()
        {
            m_broadcasting = true;
            Raise(() => SignalBroadcastError?.Invoke("No broadcast server for " + (m_publishUrl.Length > 0 ? m_publishUrl : "this event")));
        }
    }
}
