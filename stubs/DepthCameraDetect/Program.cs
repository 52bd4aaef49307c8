// Stand-in for the maker's DepthCameraDetect.exe, which the Launcher starts at launch and ends 450 ms later: it runs the detector stand-in (no depth camera) and waits to be ended.
using System.Threading;

namespace DepthCameraDetectStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            new DepthCameraDetectLibraryNet.DepthCameraDetect().Detect();
            Thread.Sleep(10000);
        }
    }
}
