/*
 * Plain data filled by ResponseParser.ProcessOrgSettingXML; the field initializers are the values
 * kept for any setting the reply omits or leaves empty.
 */
using System.Collections.Generic;

namespace RalbeRex
{
    public class OrgBackground {
        public int Id;
        public string Name;
        public string URL;
    }

    public class OrgLogo {
        public int Id;
        public string Name;
        public double Zoom;
        public string Position;
        public string URL;
    }

    /// <summary>
    /// With no elements parsed, every lock flag stays false, both local-access flags stay true and
    /// both indexes stay 0.
    /// </summary>
    public class OrgSetting {
        public int DefaultBackgroundIndex = 0;
        public int DefaultLogoIndex = 0;
        public bool LockBackground = false;
        public bool LockLogo = false;
        public bool AccessLocalImage = true;
        public bool AccessLocalLogo = true;
        public bool LockEffect = false;
        public bool LockUnsplash = false;
        public bool LockAvatar = false;
        public bool LockFilter = false;
        public bool LockVideoBackground = false;
        public bool LockSlide = false;
        public bool LockSplashScreen = false;
        public bool LockTwitchLogin = false;
        public bool LockGoogleLogin = false;
        public bool LockAzureLogin = false;

        /// <summary>
        /// Created empty here, so parsing only appends, and a reply without backgrounds or logos
        /// yields empty lists rather than null.
        /// </summary>
        public List<OrgBackground> OrgBackgrounds = new List<OrgBackground>();
        public List<OrgLogo> OrgLogos = new List<OrgLogo>();
    }
}
