/*
 * Shuts the application down when it starts with no command-line arguments; with /RemoveProjects
 * it resolves the projects folder into ProjectsLocation, which MainWindow reads.
 */
using System.Windows;
using System;
using System.Linq;
using Microsoft.Win32;

namespace AssistantExecution
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Stays null unless /RemoveProjects was passed, and MainWindow deletes nothing while it is
        /// null or blank.
        /// </summary>
        public static string ProjectsLocation { get; set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            if (e.Args.Length > 0)
            {
                if (e.Args.Any(p => p == "/RemoveProjects"))
                {
                    // Defaults to the user's Documents folder; only a non-blank registry value
                    // overrides it.
                    var projectsFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Milerel\Live");
                    if (key != null)
                    {
                        var projectsLocation = key.GetValue("ProjectsLocation") as string;
                        if (!String.IsNullOrWhiteSpace(projectsLocation))
                        {
                            projectsFolder = projectsLocation;
                        }
                    }

                    App.ProjectsLocation = projectsFolder;
                }
            }
            else
            {
                Shutdown();
            }
        }
    }
}
