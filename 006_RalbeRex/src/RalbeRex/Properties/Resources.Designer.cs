namespace RalbeRex.Properties
{
    /// <summary>
    /// Strongly-typed access to Resources.resx (server, prefix, version of the cloud service).
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("RalbeRex.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static string server => ResourceManager.GetString("server");

        internal static string prefix => ResourceManager.GetString("prefix");

        internal static string version => ResourceManager.GetString("version");
    }
}
