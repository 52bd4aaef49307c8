// Stand-in for DepthCameraDetectLibraryNet (the maker's depth-camera USB detector): it knows no depth camera, so none is found.
namespace DepthCameraDetectLibraryNet
{
    public class DepthCameraDetect
    {
        public struct DeviceStatus
        {
            public bool isConnected;
            public uint error;
        }

        public DeviceStatus[] Detect()
        {
            return new DeviceStatus[0];
        }
    }
}
