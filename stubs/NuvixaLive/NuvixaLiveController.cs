// Stand-in for the maker's NuvixaLive live engine (NuvixaLiveController): plain, there is no broadcast server, so a broadcast ends in its error signal.
using System;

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

        public void SetLiveInfo(string viewerUrl, string publishUrl, string chatUrl, string publishKey, string meetingName)
        {
            m_viewerUrl = viewerUrl ?? string.Empty;
            m_publishUrl = publishUrl ?? string.Empty;
        }

        public void GetViewerURL(ref string url)
        {
            url = m_viewerUrl;
        }

        public void GetCurrentMic(ref string mic)
        {
            mic = m_currentMic;
        }

        // No broadcast server here: the stream cannot be published, so the engine reports the error (its handlers end the broadcast).
        public void StartBroadcastAnimation(bool skipAnimation)
        {
            SignalBroadcastError?.Invoke("No broadcast server for " + (m_publishUrl.Length > 0 ? m_publishUrl : "this event"));
        }
    }
}
