using System.Configuration;

namespace Launcher.Studio.Common
{
    public static class ConfigHelper
    {
        public static string GetAppConfig(string key)
        {
            return ConfigurationManager.AppSettings[key];
        }
    }
}
