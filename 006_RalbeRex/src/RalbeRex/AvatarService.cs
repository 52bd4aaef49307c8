/*
 * Shapes for XmlSerializer to map avatar replies onto: a resp root of item elements, each with an
 * id and a list of file type and url pairs, plus a delete reply whose status is success or failed.
 */
using System.Xml.Serialization;

namespace RalbeRex
{
    public class AvatarFile
    {
        [XmlElement("file_type")]
        public string FileType { get; set; }
        [XmlElement("url")]
        public string Url { get; set; }

    }

    public class AvatarFiles
    {
        [XmlElement("item")]
        public AvatarFile[] AvatarFileList { get; set; }
    }

    public class Avatar
    {
        [XmlElement("id")]
        public string Id { get; set; }
        [XmlElement("files")]
        public AvatarFiles Files { get; set; }
    }

    public class AvatarDeleteContent
    {
        [XmlElement("id")]
        public string Id { get; set; }

        [XmlElement("message")]
        public string Message { get; set; } = "Successfully delete avatar";
    }

    public class AvatarDeleteStatus
    {
        [XmlElement("item")]
        public AvatarDeleteContent Content { get; set; }
    }

    public class AvatarDeleteFailed : AvatarDeleteStatus
    {
    }

    [XmlRoot("resp")]
    public class AvatarDeleteResponse
    {
        /// <summary>
        /// A success element becomes an AvatarDeleteStatus and a failed element an
        /// AvatarDeleteFailed, so callers tell the outcome by the runtime type of Status.
        /// </summary>
        [XmlElement("success")]
        [XmlElement("failed", typeof(AvatarDeleteFailed))]
        public AvatarDeleteStatus Status { get; set; }
    }

    [XmlRoot("resp")]
    public class Avatars
    {
        [XmlElement("item")]
        public Avatar[] AvatarList { get; set; }
    }
}
