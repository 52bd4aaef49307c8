// Stand-in for NuvixaLive.Previewer, the engine's take previewer (the Launcher only creates one).
namespace NuvixaLive
{
    public class Previewer
    {
    }
}
