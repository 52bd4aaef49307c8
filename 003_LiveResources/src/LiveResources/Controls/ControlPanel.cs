using System.Windows.Controls;
using SolsavanLive;
using RalbeRex;

namespace LiveResources
{
    public class ControlPanel
    {
        public SolsavanLiveController m_nxLiveController;
        public IRalbeRex m_nxCloud;
    }
}
