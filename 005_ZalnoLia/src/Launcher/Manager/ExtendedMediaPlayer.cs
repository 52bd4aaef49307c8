/*
 * A WPF MediaPlayer that adds a settable output file path and an opened flag.
 */
using System.Windows.Media;

namespace Launcher.Manager
{
    internal class ExtendedMediaPlayer : MediaPlayer
    {
        public string OutputFilePath { get; set; }
        public bool IsOpened { get; set; }
    }
}
