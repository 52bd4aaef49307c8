using Launcher.Studio.Models;
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Launcher.Studio.Common
{
    public class ProjectFilesCleaner
    {
        private static readonly ProjectFilesCleaner _instance = new ProjectFilesCleaner();

        public static ProjectFilesCleaner Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Deletes the files of a project's Scene folder that neither its saved data nor a scene thumbnail names (every project when no ID is given).
        /// </summary>
        public void CleanProjectFiles(string projectID = null)
        {
            var projects = ProjectSettingsModel.Instance.ProjectList.Where(p => projectID == null || p.ProjectID == projectID).ToList();
            foreach (var project in projects)
            {
                try
                {
                    string sceneLocation = Path.Combine(project.ProjectLocation, "Scene");
                    string dataFile = Path.Combine(project.ProjectLocation, "data.ppstd");
                    if (!Directory.Exists(sceneLocation) || !File.Exists(dataFile))
                    {
                        continue;
                    }
                    string data = string.Join("\n", XDocument.Load(dataFile).DescendantNodes().OfType<XText>().Select(t => t.Value));
                    foreach (string file in Directory.GetFiles(sceneLocation))
                    {
                        string name = Path.GetFileName(file);
                        if (!data.Contains(name) && !project.SceneLst.Any(s => s.Thumb == name || s.SmallThumb == name))
                        {
                            File.Delete(file);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Global.LogError("CleanProjectFiles error: " + ex);
                }
            }
        }
    }
}
