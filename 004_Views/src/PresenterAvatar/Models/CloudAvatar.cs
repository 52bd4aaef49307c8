/*
 * Pairs an Id with a FileName. The parameterless constructor and the XML serialization attribute
 * let a list of these be stored in user settings.
 */
using System.Configuration;

namespace PresenterAvatar.Models
{
    [SettingsSerializeAs(SettingsSerializeAs.Xml)]
    public class CloudAvatar
    {
        public string Id { get; set; }
        public string FileName { get; set; }
        public CloudAvatar()
        {

        }
        public CloudAvatar(string id, string fileName)
        {
            this.Id = id;
            this.FileName = fileName;
        }

        public override string ToString() {
            return "Id: " + this.Id + ", FileName: " + this.FileName;
        }
    }
}
