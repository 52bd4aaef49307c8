/*
 * Turns XML replies rooted at a resp element into objects: a generic XmlSerializer wrapper for
 * typed replies, a flat name-to-text map that Uploader reads for confirm replies, a map of named
 * capability flags, and an OrgSetting built field by field. Each parser turns malformed XML into
 * an empty or default result instead of throwing. External resolution is switched off on every
 * document or reader.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Diagnostics;
using System.IO;

using System;

namespace RalbeRex
{
    /// <summary>
    /// T needs a parameterless constructor so a default instance exists to return when
    /// deserialization fails.
    /// </summary>
    public class ResponseXmlParser<T> where T:  new() 
    {
        /// <summary>
        /// Any exception, from bad XML, a DTD refused by the default reader settings or a shape
        /// that doesn't match T, is swallowed and the fresh new T() is returned, so a failure looks
        /// like an empty reply.
        /// </summary>
        public T Process(string text)
        {
            XmlDocument doc = new XmlDocument();
            T result = new T();

            try
            {
                XmlSerializer ser = new XmlSerializer(typeof(T));
                using (TextReader tr = new StringReader(text))
                {
                    result = (T)ser.Deserialize(XmlReader.Create(tr, new XmlReaderSettings { XmlResolver = null }));
                }           
            }
            catch (Exception)
            {
            }

            return result;
        }
    }
    public class ResponseParser
    {
        /// <summary>
        /// Maps each direct child of the resp root to its inner text; for example
        /// &lt;resp&gt;&lt;status&gt;SUCCESS&lt;/status&gt;&lt;url&gt;u&lt;/url&gt;&lt;/resp&gt;
        /// gives status SUCCESS and url u. A repeated name keeps the last value, nested markup is
        /// flattened to its text, and a root other than resp or unparsable input yields an empty
        /// map.
        /// </summary>
        public Dictionary<string, string> ProcessXML(string text)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            Dictionary<string, string> resultMap = new Dictionary<string, string>();

            try
            {
                doc.LoadXml(text);
            }
            catch (XmlException)
            {
                return resultMap;
            }

            foreach (XmlNode node in doc.DocumentElement.SelectNodes("/resp/*"))
            {
                resultMap[node.Name] = node.InnerText;
            }

            return resultMap;

        }

        /// <summary>
        /// Reads the children of resp/capabilities, keyed by their name attribute; the value is
        /// true only for the exact text true, so True or 1 become false. Each child must carry a
        /// name attribute, since GetNamedItem returns null otherwise and the lookup throws, which
        /// isn't caught here.
        /// </summary>
        public Dictionary<string, bool> ProcessCapabilitiesXML(string text)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            Dictionary<string, bool> resultMap = new Dictionary<string, bool>();

            try
            {
                doc.LoadXml(text);
            }
            catch (XmlException)
            {
                return resultMap;
            }

            foreach (XmlNode node in doc.DocumentElement.SelectNodes("/resp/capabilities/*"))
            {
                resultMap[node.Attributes.GetNamedItem("name").InnerText] = (node.InnerText == "true" ? true : false) ;
            }

            return resultMap;
        }


        /// <summary>
        /// Starts from the OrgSetting defaults and overwrites only elements present with non-empty
        /// text. Flags are true only for the text 1, so lock_logo with 0 or yes gives false.
        /// Unknown elements, including the backgrounds and logos containers, fall through the chain
        /// and are read by the two loops below.
        /// </summary>
        public OrgSetting ProcessOrgSettingXML(string text)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            OrgSetting orgSetting = new OrgSetting();

            try
            {
                doc.LoadXml(text);
            }
            catch (XmlException)
            {
                return orgSetting;
            }

            foreach (XmlNode node in doc.DocumentElement.SelectNodes("/resp/org_setting/*"))
            {
                if (node.Name == "lock_background" && !string.IsNullOrEmpty(node.InnerText))
                {
                    orgSetting.LockBackground = node.InnerText.Equals("1");
                }
                else if (node.Name == "access_local_image" && !string.IsNullOrEmpty(node.InnerText))
                {
                    orgSetting.AccessLocalImage = node.InnerText.Equals("1");
                }
                else if (node.Name == "default_background" && !string.IsNullOrEmpty(node.InnerText))
                {
                    // int.Parse throws FormatException on non-numeric text, and only XmlException
                    // is caught above, so such a value reaches the caller.
                    orgSetting.DefaultBackgroundIndex = int.Parse(node.InnerText);
                }
                else if (node.Name == "default_logo" && !string.IsNullOrEmpty(node.InnerText))
                {
                    orgSetting.DefaultLogoIndex = int.Parse(node.InnerText);
                }
                else if (node.Name == "lock_logo" && !string.IsNullOrEmpty(node.InnerText))
                {
                    orgSetting.LockLogo = node.InnerText.Equals("1");
                }
                else if (node.Name == "access_local_logo" && !string.IsNullOrEmpty(node.InnerText))
                {
                    orgSetting.AccessLocalLogo = node.InnerText.Equals("1");
                }
                else if (node.Name == "lock_effect" && !string.IsNullOrEmpty(node.InnerText))
                {
                    orgSetting.LockEffect = node.InnerText.Equals("1");
                }
                else if (node.Name == "lock_unsplash" && !string.IsNullOrEmpty(node.InnerText))
                {
                    orgSetting.LockUnsplash = node.InnerText.Equals("1");
                }
                else if (node.Name == "lock_avatar" && !string.IsNullOrEmpty(node.InnerText))
                {
                    orgSetting.LockAvatar = node.InnerText.Equals("1");
                }
                else if (node.Name == "lock_filter" && !string.IsNullOrEmpty(node.InnerText))
                {
                    orgSetting.LockFilter = node.InnerText.Equals("1");
                }
                else if (node.Name == "lock_video_background" && !string.IsNullOrEmpty(node.InnerText))
                {
                    orgSetting.LockVideoBackground = node.InnerText.Equals("1");
                }
                else if (node.Name == "lock_slide" && !string.IsNullOrEmpty(node.InnerText))
                {
                    orgSetting.LockSlide = node.InnerText.Equals("1");
                }
                else if (node.Name == "lock_splash_screen" && !string.IsNullOrEmpty(node.InnerText))
                {
                    orgSetting.LockSplashScreen = node.InnerText.Equals("1");
                }
                else if (node.Name == "lock_twitch_login" && !string.IsNullOrEmpty(node.InnerText))
                {
                    orgSetting.LockTwitchLogin = node.InnerText.Equals("1");
                }
                else if (node.Name == "lock_azure_login" && !string.IsNullOrEmpty(node.InnerText))
                {
                    orgSetting.LockAzureLogin = node.InnerText.Equals("1");
                }
                else if (node.Name == "lock_google_login" && !string.IsNullOrEmpty(node.InnerText))
                {
                    orgSetting.LockGoogleLogin = node.InnerText.Equals("1");
                }
            }

                // Each child of backgrounds becomes one OrgBackground with its url and id; Name is
                // not read, and an entry with neither child is still added with Id 0 and a null
                // URL.
                foreach (XmlNode node in doc.DocumentElement.SelectNodes("/resp/org_setting/backgrounds/*"))
            {
                var background = new OrgBackground();
                
                foreach (XmlNode childNode in node.ChildNodes)
                {
                    if (childNode.Name == "url" && !string.IsNullOrEmpty(node.InnerText))
                    {
                        background.URL = childNode.InnerText;
                    }
                    else if (childNode.Name == "id" && !string.IsNullOrEmpty(childNode.InnerText))
                    {
                        background.Id = int.Parse(childNode.InnerText);
                    }
                }
                orgSetting.OrgBackgrounds.Add(background);
            }

            // Each child of logos becomes one OrgLogo; id and zoom are parsed without an emptiness
            // check, so both must hold numbers, and Name is not read.
            foreach (XmlNode node in doc.DocumentElement.SelectNodes("/resp/org_setting/logos/*"))
            {
                var logo = new OrgLogo();

                foreach (XmlNode childNode in node.ChildNodes)
                {
                    if (childNode.Name == "id")
                    {
                        logo.Id = int.Parse(childNode.InnerText);
                    }
                    else if (childNode.Name == "zoom")
                    {
                        // The invariant culture makes 1.5 read as one and a half whatever the
                        // machine's locale, including locales that use a comma as the decimal
                        // mark.
                        logo.Zoom = double.Parse(childNode.InnerText, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else if (childNode.Name == "position")
                    {
                        logo.Position = childNode.InnerText;
                    }
                    else if (childNode.Name == "url")
                    {
                        logo.URL = childNode.InnerText;
                    }
                }
                orgSetting.OrgLogos.Add(logo);
            }

            return orgSetting;
        }
    }
}
