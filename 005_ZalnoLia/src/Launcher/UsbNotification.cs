/*
 * Lets a window receive device change messages for the video device interface class. It also looks
 * up a readable name for a USB device instance ID through SetupAPI. Registration builds a
 * DEV_BROADCAST_DEVICEINTERFACE filter in unmanaged memory and stores the returned handle in a
 * static field, which UnregisterUsbDeviceNotification later releases. GetFriendlyName works alone:
 * it enumerates USB devices, matches the instance ID, and reads the friendly name or the
 * description.
 */
using System;
using System.Text;
using System.Windows.Automation;
using System.Runtime.InteropServices;
using System.Windows;

namespace Launcher
{
    public static class UsbNotification
    {

        #region External Variables
        /// <summary>
        /// The DBT_ codes arrive as the wParam of a WM_DEVICECHANGE message.
        /// </summary>
        public const int DBT_DEVICEREMOVALCOMPLETE = 0x8004;
        public const int DBT_DEVICEARRIVAL = 0x8000;
        public const int WM_DEVICECHANGE = 0x0219; // device change event      
        /// <summary>
        /// SetupDiGetClassDevs flags; GetFriendlyName always asks for all classes and adds
        /// DIGCF_PRESENT only when change is 1.
        /// </summary>
        public const uint DIGCF_PRESENT = 0x00000002;
        public const uint DIGCF_ALLCLASSES = 0x00000004;
        /// <summary>
        /// Used as a byte count for the unmanaged property buffer and as a character capacity for
        /// the instance ID StringBuilder.
        /// </summary>
        const int MAX_STRING_LENGTH = 2048;
        public const int DBT_DEVTYP_DEVICEINTERFACE = 5;
        public const uint SPDRP_DEVICEDESC = 0x00000000; // DeviceDesc (R/W)
        public const uint SPDRP_HARDWAREID = 0x00000001; // HardwareID (R/W)
        public const uint SPDRP_DRIVER = 0x00000009; // Driver (R/W)
        public const uint SPDRP_FRIENDLYNAME = 0x0000000C; // FriendlyName (R/W)

        #endregion

        #region External Functions
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern IntPtr RegisterDeviceNotification(IntPtr recipient, IntPtr notificationFilter, int flags);
        [DllImport("user32.dll")]
        static extern bool UnregisterDeviceNotification(IntPtr handle);
        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool SetupDiEnumDeviceInfo(IntPtr DeviceInfoSet, int MemberIndex, ref SpDevInfoData deviceInfoData);
        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr SetupDiGetClassDevs(int ClassGuid, string Enumerator, IntPtr hwndParent, uint Flags);

        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern bool SetupDiGetDeviceRegistryProperty(IntPtr deviceInfoSet, ref SpDevInfoData deviceInfoData, uint property, out UInt32 propertyRegDataType, IntPtr propertyBuffer, uint propertyBufferSize, out UInt32 requiredSize);
        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern bool SetupDiGetDeviceInstanceId(IntPtr deviceInfoSet, ref SpDevInfoData deviceInfoData, StringBuilder deviceInstanceId, int deviceInstanceIdSize, out UInt32 RequiredSize);
        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool SetupDiDestroyDeviceInfoList(IntPtr deviceInfoSet);

        #endregion

        #region Structs
        /// <summary>
        /// Sequential layout mirrors the native broadcast filter, and the inline 255-character Name
        /// is counted by Marshal.SizeOf.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public class DevBroadcastDeviceInterface
        {
            internal int Size;
            internal int DeviceType;
            internal int Reserved;
            internal Guid ClassGuid;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
            internal string Name;
        }

        [StructLayout(LayoutKind.Sequential)]
        public class DevBroadcastHdr
        {
            internal int Size;
            internal int DeviceType;
            internal int Reserved;
        }

        private readonly static Guid GuidDevInterfaceUsbDevice =
      new Guid(0xa5dcbf10, 0x6530, 0x11d2, 0x90, 0x1f, 0x0, 0xc0, 0x4f, 0xb9, 0x51, 0xed);           // USB devices

        private readonly static Guid GuidDevInterfaceVideoDevice =
       new Guid(0x6994ad05, 0x93ef, 0x11d0, 0xa3, 0xcc, 0x00, 0xa0, 0xc9, 0x22, 0x31, 0x96);
        /// <summary>
        /// Stay IntPtr.Zero until a registration assigns them; the unregister method skips zero
        /// handles.
        /// </summary>
        private static IntPtr GuidDevInterfaceUsbDeviceNotificationHandle;
        private static IntPtr GuidDevInterfaceVideoDeviceNotificationHandle;

        /// <summary>
        /// Size must be set to Marshal.SizeOf before enumeration, and it differs between 32- and
        /// 64-bit processes because of the IntPtr fields.
        /// </summary>
        private struct SpDevInfoData
        {
            public int Size;
            public Guid ClassGuid;
            public IntPtr DevInst;
            public IntPtr Reserved;
        }
        #endregion

        /// <summary>
        /// Registers only the video interface class; the notifications go to the given window as
        /// WM_DEVICECHANGE.
        /// </summary>
        public static void RegisterUsbDeviceNotification(IntPtr windowHandle)
        {
            GuidDevInterfaceVideoDeviceNotificationHandle = RegisterDeviceNotification(windowHandle, GuidDevInterfaceVideoDevice);
        }
        /// <summary>
        /// Returns the native notification handle, which is zero if registration fails.
        /// </summary>
        public static IntPtr RegisterDeviceNotification(IntPtr windowHandle, Guid guid)
        {
            DevBroadcastDeviceInterface devBroadcastDeviceInterface = new DevBroadcastDeviceInterface()
            {
                DeviceType = DBT_DEVTYP_DEVICEINTERFACE,
                Reserved = 0,
                ClassGuid = guid
            };

            // Size can only be measured on the built instance, so it is set after the initializer.
            devBroadcastDeviceInterface.Size = Marshal.SizeOf(devBroadcastDeviceInterface);
            IntPtr devBroadcastDeviceInterfaceBuffer = Marshal.AllocHGlobal(devBroadcastDeviceInterface.Size);
            Marshal.StructureToPtr(devBroadcastDeviceInterface, devBroadcastDeviceInterfaceBuffer, true);

           // Flags 0 is DEVICE_NOTIFY_WINDOW_HANDLE, so the recipient is treated as a window
           // handle.
           return RegisterDeviceNotification(windowHandle, devBroadcastDeviceInterfaceBuffer, 0);
        }
        public static void UnregisterUsbDeviceNotification()
        {
            if (GuidDevInterfaceUsbDeviceNotificationHandle != IntPtr.Zero)
            {
                UnregisterDeviceNotification(GuidDevInterfaceUsbDeviceNotificationHandle);
            }
            if (GuidDevInterfaceVideoDeviceNotificationHandle != IntPtr.Zero)
            {
                UnregisterDeviceNotification(GuidDevInterfaceVideoDeviceNotificationHandle);
            }
        }

        /// <summary>
        /// Returns the friendly name, falling back to the device description, of the USB device
        /// whose instance ID equals id ignoring case. It returns an empty string when nothing
        /// matches or an exception is thrown. When change is not 1, devices that are no longer
        /// present are also listed, so a device that was just removed can still be named.
        /// </summary>
        public static string GetFriendlyName(string id,int change)
        {
            string result = "";
            try
            {            
                uint flags = change == 1 ? (DIGCF_PRESENT | DIGCF_ALLCLASSES) : (DIGCF_ALLCLASSES);
                // A class GUID of 0 marshals as a null pointer, which DIGCF_ALLCLASSES permits;
                // "USB" limits the list to that enumerator.
                IntPtr devicesHandle = SetupDiGetClassDevs(0, "USB", IntPtr.Zero, flags);
                bool isAll = false;
                // Failure returns INVALID_HANDLE_VALUE, -1, so the check reads the handle at the
                // process's pointer width.
                if (IntPtr.Size == 8)
                {
                    isAll = (devicesHandle.ToInt64() != -1);
                }
                else
                {
                    isAll = (devicesHandle.ToInt32() != -1);
                }
                if (isAll)
                {
                    IntPtr buffer = new IntPtr();                   
                    buffer = Marshal.AllocHGlobal(MAX_STRING_LENGTH);
                    bool suceess = true;
                    int i = 0;
                    // Ends when SetupDiEnumDeviceInfo fails past the last index, or at a break
                    // after a match.
                    while (suceess)
                    {
                        SpDevInfoData devInfo = new SpDevInfoData();
                        devInfo.Size = Marshal.SizeOf(devInfo);
                        suceess = SetupDiEnumDeviceInfo(devicesHandle, i, ref devInfo);

                        if (suceess)
                        {
                            UInt32 requiredSize, regDataType = 1;
                            StringBuilder sb = new StringBuilder(MAX_STRING_LENGTH);
                            if (SetupDiGetDeviceInstanceId(devicesHandle, ref devInfo, sb, MAX_STRING_LENGTH, out requiredSize))
                            {
                                string idName = sb.ToString();
                                idName = idName.ToUpper();

                               // A null id throws here; the catch below logs it and the method
                               // returns an empty string.
                               string upperId = id.ToUpper();
                                if (idName==upperId)
                                {
                                    // If neither property can be read, the loop moves on to later
                                    // indices instead of stopping.
                                    if (SetupDiGetDeviceRegistryProperty(devicesHandle, ref devInfo, SPDRP_FRIENDLYNAME, out regDataType, buffer, MAX_STRING_LENGTH, out requiredSize))
                                    {
                                        // PtrToStringAuto reads up to the terminator in the same
                                        // character set that CharSet.Auto used for the call.
                                        result = Marshal.PtrToStringAuto(buffer);
                                        break;
                                    }
                                    else if (SetupDiGetDeviceRegistryProperty(devicesHandle, ref devInfo, SPDRP_DEVICEDESC, out regDataType, buffer, MAX_STRING_LENGTH, out requiredSize))
                                    {
                                        result = Marshal.PtrToStringAuto(buffer);
                                        break;
                                    }
                                }
                            }
                        }
                        i++;
                    }

                    // Frees the shared property buffer and the device list after the loop, whether
                    // or not a match was found.
                    Marshal.FreeHGlobal(buffer);
                    SetupDiDestroyDeviceInfoList(devicesHandle);
                }
            }
            catch (Exception ex)
            {
                // Only the stack trace is logged, and only when the app has a logger.
                App app = Application.Current as App;
                if (app.m_logger != null)
                    app.m_logger.Log(psy.Severity.Error, string.Format("Exception in GetFriendlyName with detailed {0}", ex.StackTrace));
            }
            return result;
        }
    }
}
