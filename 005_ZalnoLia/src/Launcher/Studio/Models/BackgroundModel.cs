using System.Windows.Media.Imaging;

namespace Launcher.Studio.Models
{
    public class BackgroundModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string UserName { get; set; }
        public BackgroundType Type { get; set; }
        public string File { get; set; }
        public string OrignalFile { get; set; }
        public bool IsLocal { get; set; }
        public bool Transparent { get; set; }
        public BitmapImage Source { get; set; }
        public string AuthURL { get; set; }
        public string UnSplashURL { get; set; }
    }
}
