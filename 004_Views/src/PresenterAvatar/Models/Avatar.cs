/*
 * Plain data for one avatar: thumbnail, file path, cloud id and a local flag.
 */
namespace PresenterAvatar.Models
{
    public class Avatar
    {
        public string ImageThumb { get; set; }
        public string FilePath { get; set; }
        public string CloudId { get; set; }
        public bool IsLocal { get; set;  }
    }
}
