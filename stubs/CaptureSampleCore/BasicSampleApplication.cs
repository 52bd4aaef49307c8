// Stand-in for CaptureSampleCore (the Windows.Graphics.Capture sample library): only its support check.
using Microsoft.Win32;

namespace CaptureSampleCore
{
    public class BasicSampleApplication
    {
        // Windows.Graphics.Capture came with Windows 10 version 1803 (build 17134)
        public static bool IsSupportedGraphicsCapture()
        {
            object build = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentBuildNumber", null);
            int number;
            return build != null && int.TryParse(build.ToString(), out number) && number >= 17134;
        }
    }
}
