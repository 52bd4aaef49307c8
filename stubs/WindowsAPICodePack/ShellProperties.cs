// Stand-in for Microsoft.WindowsAPICodePack.Shell.PropertySystem: the System.Media.Duration, System.Video.EncodingBitrate and System.Video.FrameRate properties of a ShellObject.
namespace Microsoft.WindowsAPICodePack.Shell.PropertySystem
{
    public interface IShellProperty
    {
        object ValueAsObject { get; }
    }

    public class ShellProperty : IShellProperty
    {
        public ShellProperty(object value)
        {
            ValueAsObject = value;
        }

        public object ValueAsObject { get; private set; }
    }

    public class ShellProperties
    {
        public ShellProperties(ulong? duration, uint? encodingBitrate, uint? frameRate)
        {
            System = new PropertySystem
            {
                Media = new PropertySystemMedia { Duration = new ShellProperty(duration) },
                Video = new PropertySystemVideo { EncodingBitrate = new ShellProperty(encodingBitrate), FrameRate = new ShellProperty(frameRate) },
            };
        }

        public PropertySystem System { get; private set; }
    }

    public class PropertySystem
    {
        public PropertySystemMedia Media { get; set; }
        public PropertySystemVideo Video { get; set; }
    }

    public class PropertySystemMedia
    {
        // 100-nanosecond units (UInt64)
        public IShellProperty Duration { get; set; }
    }

    public class PropertySystemVideo
    {
        // bits per second (UInt32)
        public IShellProperty EncodingBitrate { get; set; }
        // frames per 1000 seconds (UInt32)
        public IShellProperty FrameRate { get; set; }
    }
}
