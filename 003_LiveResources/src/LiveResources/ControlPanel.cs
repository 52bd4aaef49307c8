/*
 * Holds the live controller and the cloud object that MeetingSelector works against.
 */
using System.Windows.Controls;
using SolsavanLiveController = NuvixaLive.NuvixaLiveController;
using RalbeRex;

namespace LiveResources
{
    public class ControlPanel
    {
        public SolsavanLiveController m_nxLiveController;
        public IRalbeRex m_nxCloud;
    }
}
