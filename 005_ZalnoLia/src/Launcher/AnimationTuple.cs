using System.Windows.Controls;

namespace Launcher
{
    /// <summary>
    /// The expander whose header the record/stream animation writes, and the text it writes
    /// </summary>
    public class AnimationTuple
    {
        public AnimationTuple(Expander expander, string message)
        {
            Expander = expander;
            Message = message;
        }

        public Expander Expander { get; private set; }
        public string Message { get; private set; }
    }
}
