/*
 * Deletes a fixed subfolder of App.ProjectsLocation on a background task, then closes the window,
 * sending Close back through the dispatcher because the window belongs to the UI thread.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace AssistantExecution
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
           
            try
            {
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(App.ProjectsLocation))
                        {
                            var assistantDir = System.IO.Path.Combine(App.ProjectsLocation, "Milerel Presenter");
                            if (Directory.Exists(assistantDir))
                            {
                                // The recursive delete removes every file and subfolder; any
                                // failure is swallowed so the window still closes.
                                Directory.Delete(assistantDir, true);
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }

                    Thread.Sleep(1000);
                    Application.Current.Dispatcher.Invoke(() => { Close(); });
                });
            }
            catch (Exception)
            {
                // Reached only if starting the task throws; the constructor is on the UI thread,
                // so Close runs at once.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Close();
                });
            }
        }
    }
}
