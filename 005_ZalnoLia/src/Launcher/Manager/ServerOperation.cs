using Launcher.Studio.Common;
using System;
using System.Management;
using System.Net.NetworkInformation;
using System.Xml;

namespace Launcher.Manager
{
    public class ServerOperation
    {
        public static void SetMode(bool mode)
        {

            try
            {
                string filename = string.Format("{0}videoFile\\serverData.xml", AppDomain.CurrentDomain.BaseDirectory);

                XmlDocument doc = new XmlDocument();
                doc.Load(filename);
                XmlNodeList nodes = doc.SelectSingleNode("server").ChildNodes;

                string nodeXpath = string.Format("/server");
                XmlElement elmRoot = doc.SelectSingleNode(nodeXpath) as XmlElement;

                XmlNode nmode = elmRoot.GetElementsByTagName("mode").Item(0);
                nmode.InnerText = mode ? "on" : "off";
                doc.Save(filename);
            }
            catch (Exception e)
            {
                Global.LogError("ServerOperation -> SetMode: " + e.Message);
                return;
            }
        }

        public static bool getCameraMode()
        {
            bool status = true;
            try
            {
                string filename = string.Format("{0}videoFile\\serverData.xml", AppDomain.CurrentDomain.BaseDirectory);

                XmlDocument doc = new XmlDocument();
                doc.Load(filename);
                XmlNodeList nodes = doc.SelectSingleNode("server").ChildNodes;

                string nodeXpath = string.Format("/server");
                XmlElement elmRoot = doc.SelectSingleNode(nodeXpath) as XmlElement;
                XmlNode nmode = elmRoot.GetElementsByTagName("mode").Item(0);
                status = nmode.InnerText == "on" ? true : false;
            }
            catch (Exception e)
            {
                Global.LogError("ServerOperation -> getCameraMode: " + e.Message);
                return status;
            }
            return status;
        }

    }

}
