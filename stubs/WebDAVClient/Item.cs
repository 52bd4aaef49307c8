// Stand-in for WebDAVClient.Model.Item (the drive's fork of the WebDAVClient library): one file or folder of the drive.
using System;
using System.Collections.Generic;

namespace WebDAVClient.Model
{
    public class Item
    {
        // server path, URL-encoded per segment; folders end with "/"
        public string Href { get; set; }
        public string DisplayName { get; set; }
        public bool IsCollection { get; set; }
        public long? ContentLength { get; set; }
        public DateTime? LastModified { get; set; }
        public long FileId { get; set; }
        public bool Favorite { get; set; }
        public string OwnerId { get; set; }
        public string OwnerDisplayName { get; set; }
        public List<int> ShareTypeList { get; set; }
    }
}
