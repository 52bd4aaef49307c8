using System;
using System.IO;
using System.Net;
using System.Windows;
using Launcher.Studio.Common;
using Launcher.Studio.Models;
using Newtonsoft.Json;

namespace Launcher.Manager
{
    public class UnsplashManager
    {
        private static readonly App app = Application.Current as App;
        public static UnsplashDataModel Query(string keywords, int currentPage = 0, int pageSize = 19)
        {
            try
            {

                if (string.IsNullOrWhiteSpace(keywords) || currentPage < 0 || pageSize < 0)
                {
                    return null;
                }

                object obj = null;
                if (app.m_cloud != null && app.m_cloud.QueryUnsplashImages(keywords, currentPage, pageSize, ref obj))
                {
                    var resultDataString = obj as string;
                    if (!string.IsNullOrWhiteSpace(resultDataString))
                    {
                        resultDataString = resultDataString.Replace("\r\n", "");
                        var deserializeObject = JsonConvert.DeserializeObject<UnsplashDataModel>(resultDataString);
                        return deserializeObject;
                    }
                }
            }
            catch (Exception e)
            {
                Global.LogError(string.Format("Unable to search image with ex: {0}", e.Message));
            }
            return null;
        }

        public static string DownloadFile(string url, string id, bool isThumb)
        {
            try
            {
                var saveToPath = Path.GetTempPath()+ @"PP4UnsplashTemp\";

                if (isThumb)
                {
                    saveToPath += @"Thumb\";
                }

                if (!Directory.Exists(saveToPath))
                {
                    Directory.CreateDirectory(saveToPath);
                }
                var filePath = saveToPath + id + ".png";
                if (!File.Exists(filePath))
                {
                    using (WebClient client = new WebClient())
                    {
                        client.DownloadFile(url, filePath);
                    }
                }
                return File.Exists(filePath) ? filePath : null;
            }
            catch (Exception ex)
            {
                Global.LogError(string.Format("Unable to download image with ex: {0}", ex.Message));
            }
            return null;
        }

        public static string DownloadFile(string id)
        {
            try
            {
                var resultString = string.Empty;
                var url = Properties.Settings.Default.CloudServerPrefix?.TrimEnd('/') + "/api/unsplash/" + id;
                Global.LogInfo("DownloadFile() -> url: "+ url+",  id:"+id);
                if (!string.IsNullOrWhiteSpace(id))
                {
                    using (WebClient client = new WebClient())
                    {
                        resultString = client.DownloadString(url);
                    }

                }
                Global.LogInfo("DownloadFile() -> result:" + resultString);
                return resultString;
            }
            catch (Exception ex)
            {
                Global.LogError(string.Format("Unable to download image with ex: {0}", ex.Message));
            }
            
            return null;
        }

        public static bool NotifyImageUsed(string id)
        {
            var result = app.m_cloud?.NotifyUnsplashImageUsed(id);
            return result.GetValueOrDefault();
        }
    }
}
