/*
 * Carries a command type and an optional untyped parameter, null by default; both are set once by
 * the constructor and are read-only outside it.
 */
using System.Windows;

namespace Launcher.Studio.Common
{
    public class GlobalEventArgs
    {
        public GlobalEventArgs(EnumCommandType commandType,object parameter = null)
        {
            this.CommandType = commandType;
            this.Parameters  = parameter;
        }
        public EnumCommandType CommandType { get; private set; }
        public object Parameters { get; private set; }        
    }

}
