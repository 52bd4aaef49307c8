using psy;
using RalbeRex;

namespace PresenterAvatar.Helpers
{
    public static class Global
    {
        public static WLogger Logger { get; set; }
        public static IRalbeRex RalbeRex { get; set; }
        public static LoginResult LoginResult { get; set; }
        public static string DownloadAvatarUrl { get; set; }
    }
}
