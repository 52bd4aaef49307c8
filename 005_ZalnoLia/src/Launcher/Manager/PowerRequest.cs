using System;
using System.Runtime.InteropServices;

namespace Launcher.Manager
{
    /// <summary>
    /// Keeps the display and/or the system awake while set (PowerCreateRequest / PowerSetRequest).
    /// </summary>
    public class PowerRequest : IDisposable
    {
        private const uint POWER_REQUEST_CONTEXT_VERSION = 0;
        private const uint POWER_REQUEST_CONTEXT_SIMPLE_STRING = 0x1;

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr PowerCreateRequest(ref POWER_REQUEST_CONTEXT Context);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool PowerSetRequest(IntPtr PowerRequestHandle, PowerRequestType RequestType);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool PowerClearRequest(IntPtr PowerRequestHandle, PowerRequestType RequestType);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hObject);

        private IntPtr m_handle;
        private bool m_displayRequired;
        private bool m_systemRequired;

        public PowerRequest(string reason)
        {
            POWER_REQUEST_CONTEXT context;
            context.Version = POWER_REQUEST_CONTEXT_VERSION;
            context.Flags = POWER_REQUEST_CONTEXT_SIMPLE_STRING;
            context.SimpleReasonString = reason;
            m_handle = PowerCreateRequest(ref context);
        }

        public bool DisplayRequired
        {
            get { return m_displayRequired; }
            set
            {
                Set(PowerRequestType.PowerRequestDisplayRequired, value);
                m_displayRequired = value;
            }
        }

        public bool SystemRequired
        {
            get { return m_systemRequired; }
            set
            {
                Set(PowerRequestType.PowerRequestSystemRequired, value);
                m_systemRequired = value;
            }
        }

        private void Set(PowerRequestType type, bool on)
        {
            if (on)
                PowerSetRequest(m_handle, type);
            else
                PowerClearRequest(m_handle, type);
        }

        public void Dispose()
        {
            if (m_handle != IntPtr.Zero)
            {
                CloseHandle(m_handle);
                m_handle = IntPtr.Zero;
            }
        }
    }
}
