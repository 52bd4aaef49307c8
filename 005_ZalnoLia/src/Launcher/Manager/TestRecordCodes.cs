using psy;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Windows;

namespace Launcher.Manager
{
    public class TestRecordCodes
    {
        private bool isIntel = false;
        private bool isNoError = true;
        private string testRecordingCodes = "";
        private Process p;
        private string ffmpegFile = string.Format("{0}\\ffmpeg\\ffmpeg.exe", AppDomain.CurrentDomain.BaseDirectory);

        private void SetRecordingCodes(string ffmpegFile, string codes, string outFile)
        {
            p = new Process();

            p.StartInfo.FileName = "cmd.exe";
            p.StartInfo.UseShellExecute = false; //important
            p.StartInfo.RedirectStandardInput = true;
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.RedirectStandardError = true;
            p.StartInfo.CreateNoWindow = true;
            p.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
            p.OutputDataReceived += new DataReceivedEventHandler(p_OutputDataReceived);
            p.ErrorDataReceived += new DataReceivedEventHandler(p_ErrorDataReceived);

            p.Start();



            p.BeginOutputReadLine();
            p.BeginErrorReadLine();

            string args = string.Format("\"{0}\" -r 15 -f gdigrab -framerate 15 -offset_x 0 -offset_y 0 -video_size 1280x720 -itsoffset 0.2 -i desktop -vsync 1 -b:v 2M -preset 5 -g 15 -vcodec {1} \"{2}\"", ffmpegFile, codes, outFile);
            p.StandardInput.WriteLine(args);
            p.StandardInput.AutoFlush = true;

        }

        private void Stop()
        {
            if (p != null)
            {
                p.StandardInput.WriteLine("q");
                p.Kill();
            }
        }

        private string getCPUName()
        {
            string cpuName = "";
            ManagementClass mgmt = new ManagementClass("Win32_Processor");
            ManagementObjectCollection objCol = mgmt.GetInstances();
            foreach (ManagementObject obj in objCol)
            {
                foreach (PropertyData pp in obj.Properties)
                {
                    if (obj[pp.Name] != null && obj[pp.Name].ToString() != "")
                    {
                        if (pp.Name == "Name")
                        {
                            cpuName = obj[pp.Name].ToString();
                            break;
                        }
                    }
                }
            }
            return cpuName;
        }

        public bool Testdecoder(string codes)
        {
            bool no_error = false;
            isNoError = true;
            try
            {
                testRecordingCodes = codes;
                string outFile = System.IO.Path.Combine(RecordingDatasManager.RecordingsPath, TimerHelper.GetTimeStamp() + ".mp4");

                SetRecordingCodes(ffmpegFile, codes, outFile);
                System.Threading.Thread.Sleep(5000);
                Stop();

                System.Threading.Thread.Sleep(1000);

                var fi1 = new System.IO.FileInfo(outFile);
                no_error = isNoError;
                fi1.Delete();
            }
            catch (Exception e)
            {
                no_error = false;
                System.Console.WriteLine(e);
            }
            return no_error;
        }

        public void TestCodes(string codes)
        {
            bool no_error = false;
            isNoError = true;
            try
            {
                testRecordingCodes = codes;
                string outFile = System.IO.Path.Combine(RecordingDatasManager.RecordingsPath, TimerHelper.GetTimeStamp() + ".mp4");

                SetRecordingCodes(ffmpegFile, codes, outFile);
                System.Threading.Thread.Sleep(5000);
                Stop();

                System.Threading.Thread.Sleep(1000);

                var fi1 = new System.IO.FileInfo(outFile);
                no_error = isNoError;
                fi1.Delete();


                if (no_error == true)
                {
                    Launcher.Properties.Settings.Default.RecordCodes = codes;
                    Launcher.Properties.Settings.Default.Save();
                }
                else if (codes != "mpeg4")
                {
                    //test software again
                    TestCodes("mpeg4"); 
                }
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e);
            }
        }

        public void CheckRecordingCodes()
        {
            if (string.IsNullOrWhiteSpace(Launcher.Properties.Settings.Default.RecordCodes))
            {
                string cpuName = getCPUName();
                isIntel = cpuName.Contains("i3") || cpuName.Contains("i5") || cpuName.Contains("i7") || cpuName.Contains("i9");

                TestCodes(isIntel ? "h264_qsv" : "mpeg4");
            }
        }

        void p_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (e.Data != null)
            {
                System.Console.WriteLine(e.Data);
            }
        }

        void p_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (e.Data != null)
            {
                System.Console.WriteLine(e.Data);
                if (e.Data.Contains("Error") || e.Data.Contains("Invalid"))
                {
                    isNoError = false;

                    var app = Application.Current as App;
                    app.m_logger.Log(Severity.CRITICAL, "Record Test: Codes: " + testRecordingCodes + "  Error:   " + e.Data);
                }

            }
        }


    }
}
