/*
 * Pairs a version string with a checksum string, both freely settable.
 */
namespace PresenterAvatar.Models
{
    public class AvatarBuildInfo
    {
        public string Version { get; set; }
        public string Checksum { get; set; }
    }
}
