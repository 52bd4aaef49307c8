/*
 * Drives ffmpeg through two long-lived cmd.exe shells to record either the screen or a composed
 * studio scene with microphone audio, and then to trim, split, join and thumbnail the resulting
 * videos. Every command is written as a text line to a shell's standard input, so each call only
 * queues work and returns at once. Output and error lines from both shells flow into shared
 * handlers that log them, collect DirectShow device lines and parse ffmpeg's frame counter into
 * ProcessedFrameCount. Desktop recording uses ffmpeg's own screen grabber on one shell. Studio
 * recording has ffmpeg listen on a local TCP port while a background loop pushes raw frames to it.
 * Windows shell properties supply durations and frame rates for progress tracking and for deciding
 * when split files are ready.
 */
using Launcher.Properties;
using Launcher.Studio.Common;
using Launcher.Studio.Views.HomePage;
using Microsoft.Win32;
using psy;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using static Launcher.Studio.Common.Global;
using Microsoft.WindowsAPICodePack.Shell;
using Microsoft.WindowsAPICodePack.Shell.PropertySystem;

namespace Launcher.Manager
{
    /// <summary>
    /// One instance owns both shells for its whole lifetime because the constructor starts them.
    /// The static MicName and CurrentScreen values are shared by every instance.
    /// </summary>
    public class RecordingManager
    {
        /// <summary>
        /// This shell receives the device listing and the desktop recording commands. It also
        /// receives trim commands while isStartImageRecord is true.
        /// </summary>
        private Process p;
        /// <summary>
        /// This shell runs studio recording, the commands that stop it and thumbnail it, and the
        /// preview-strip commands. It also receives trim commands while isStartImageRecord is
        /// false.
        /// </summary>
        private Process imgProcess;
        /// <summary>
        /// AppDomain BaseDirectory normally ends with a separator, so this path points into the
        /// ffmpeg folder beside the application.
        /// </summary>
        private string ffmpegFile = $@"{AppDomain.CurrentDomain.BaseDirectory}ffmpeg\ffmpeg.exe";
        /// <summary>
        /// Set by preventPower and released by AllowPower. It is null whenever no request is held.
        /// </summary>
        private PowerRequest displaypowerrequest;
        private PowerRequest systempowerrequest;
        private bool _IsRecording = false;
        private bool _IsStudioRecording = false;
        /// <summary>
        /// This is the path ffmpeg writes to and that the thumbnail command reads from. The start
        /// methods set it and the stop methods read it, so a stop without a start uses the empty
        /// initial value.
        /// </summary>
        private string saveFile = "";
        /// <summary>
        /// This is the path stored in RecordingData, used to name the thumbnail and preview files
        /// and deleted when a recording is discarded.
        /// </summary>
        private string reallySaveFile = "";
        /// <summary>
        /// Loop condition of the frame-sending task in StartImageRecord. It starts as true, becomes
        /// false only after the TCP connection succeeds, and while it is true no frames are sent.
        /// </summary>
        public bool isStudioModeStop = true;
        /// <summary>
        /// Holds the distinct ffmpeg error lines that contain "dshow @", kept in arrival order.
        /// getAliasMicophoneName relies on that order because it reads the line that follows a
        /// match.
        /// </summary>
        private List<string> deviceList = new List<string>();
        private IntPtr mainWindowHandle = IntPtr.Zero;
        /// <summary>
        /// TCP client connected to the raw-video input that ffmpeg listens on. The stream in ns is
        /// written by the Send methods from the background task.
        /// </summary>
        private TcpClient tcpClient;
        private NetworkStream ns;
        private DpiScale currentDPI;
        private DrawingVisual dv;
        /// <summary>
        /// Cursor icon, extracted on first need and then reused for every composed frame.
        /// </summary>
        private Icon mouseIcon;
        /// <summary>
        /// Static backing field, so all instances share one microphone name. The name is passed
        /// through getAliasMicophoneName before it goes into any command.
        /// </summary>
        public static string MicName { get => micName; set => micName = value; }
        public static System.Windows.Forms.Screen CurrentScreen { get => currentScreen; set => currentScreen = value; }
        /// <summary>
        /// A single dialog that ShowRecordingMsg reuses while it stays visible.
        /// </summary>
        private static RecordingUsingMsg recordingUsingMsg;
        /// <summary>
        /// Together with testCount, this counts the frames handled per wall-clock second so
        /// SendBitmapImage can log a rate when RecordEnableLog is on.
        /// </summary>
        private DateTime testDate = DateTime.Now;
        private int testCount = 1;
        private bool isHighQulity = true;
        /// <summary>
        /// Fallback frame as BMP pixel bytes, sent whenever no scene is available. StartImageRecord
        /// builds it and StopImageRecord clears it back to null.
        /// </summary>
        private Byte[] defaultImage = null;

        /// <summary>
        /// Set to true by StartRecord and to false by StopRecord, the desktop-recording pair.
        /// </summary>
        public bool IsRecording { get => _IsRecording; set => _IsRecording = value; }
        /// <summary>
        /// Set to true by StartImageRecord. StopImageRecord only acts while this flag is true, so a
        /// second stop does nothing.
        /// </summary>
        public bool IsStudioRecording { get => _IsStudioRecording; set => _IsStudioRecording = value; }

        /// <summary>
        /// Placeholders are {0} ffmpeg path, {1} input, {2} video codec, {3} the graph built from
        /// FilterTrimCutCommandPattern and {4} output. The streams pass through filter_complex, so
        /// video and audio are decoded and re-encoded rather than copied.
        /// </summary>
        private const string TrimConcatCommandPattern = "\"{0}\" -y -i \"{1}\" -b:v 2M -vcodec {2} -filter_complex {3} -map \"[outv]\" -map \"[outa]\" \"{4}\"";
        /// <summary>
        /// {0} receives every trim and atrim chain, {1} the [vN][aN] labels in piece order and {2}
        /// the piece count. The concat filter needs exactly two labels per piece to match n.
        /// </summary>
        private const string FilterTrimCutCommandPattern = "\"{0}{1}concat=n={2}:v=1:a=1[outv][outa]\"";
        /// <summary>
        /// setpts restarts each piece's timestamps at zero so that concat can place the pieces back
        /// to back. For example, piece 1 from 3.0000 to 5.0000 becomes
        /// "[0:v]trim=3.0000:5.0000,setpts=PTS-STARTPTS[v1];".
        /// </summary>
        private const string FilterTrimVideoCommandPattern = "[0:v]trim={0}:{1},setpts=PTS-STARTPTS[v{2}];";
        private const string FilterTrimAudioCommandPattern = "[0:a]atrim={0}:{1},asetpts=PTS-STARTPTS[a{2}];";
        private const string FilterConcatVideoCommandPattern = "[v{0}]";
        private const string FilterConcatAudioCommandPattern = "[a{0}]";

        /// <summary>
        /// This prefix marks split parts and concat lists inside the temp folder. The suffix below
        /// marks files that DeleteTempPaths removes from a recording folder.
        /// </summary>
        public const string TempFilePrefix = "temp_";
        public const string TempFilePosfix = "_temp";
        public const string TempFolderName = "PP4RecordingsTemp\\";
        // {0}: ffmpeg.exe path, {1}: inputFile, {2}: part command list
        private const string TrimMultiCommandPattern = "\"{0}\" -i \"{1}\" -y {2}";

        // {0}: startTime, {1}: trimLength, {2}: outputfile
        private const string SinglePartTrimCommandPattern = "-ss {0} -t {1} -c copy -y \"{2}\"";

        // {0}: ffmpeg.exe path, {1}: inputfile, {2}: startTime, {3}: trimLength, {4}: outputFile
        private const string TrimCommandPattern = "\"{0}\" -i \"{1}\" -ss {2} -t {3} -c copy -y \"{4}\"";

        // {0}: part file path
        private const string SinglePartConcatFilePattern = "file '{0}'";
        /// <summary>
        /// Takes the place of ".mp4" in the input's name to form the concat list file that is
        /// handed to ffmpeg's concat demuxer.
        /// </summary>
        private const string MultPartConcatFilePosfix = "_concat.txt";
        // {0}: ffmpeg.exe path, {1}: filelist path, {2}: outputfile
        private const string ConcatMultiCommandPattern = "\"{0}\" -f concat -safe 0 -i \"{1}\" -c copy -y \"{2}\"";

        /// <summary>
        /// Both the kill loops and IsProcessRunning match by this name, so any process called
        /// ffmpeg counts, not only those started here.
        /// </summary>
        private const string ProcessName = "ffmpeg";

        /// <summary>
        /// Measured in seconds. Parts shorter than this are lengthened when they are split, and any
        /// part still shorter when measured is left out of the join.
        /// </summary>
        private const double MinSplitDuration = 0.7;

        /// <summary>
        /// Number of tiles in a preview strip. It is also the retry budget in
        /// GeneratePreviewThumbnail.
        /// </summary>
        private const int PreviewThumbnailFrameCount = 30;
        private const string VideoFileExt = ".mp4";
        /// <summary>
        /// Takes the place of ".mp4" in a video's name to form its preview-strip path.
        /// </summary>
        private const string PreviewThumnailPosfix = "_preview.png";
        // {0}: ffmpeg.exe path, {1}: inputfile, {2}: frame step, {3}: tile count, {4}: outputFile
        private const string GenPreviewImageCommandPattern = "\"{0}\" -i \"{1}\" -frames:v 1 -q:v 0 -vf select=not(mod(n\\,{2})),scale=200:-1,tile={3}x1 \"{4}\"";

        /// <summary>
        /// Parsed from any shell's stderr "frame=" lines and reset to 0 when a trim starts.
        /// </summary>
        public int ProcessedFrameCount { get; private set; } = 0;
        /// <summary>
        /// Progress from 0 to 70 for TrimCutRecordWithTempFiles: 20 once the split is queued, 20 to
        /// 70 while the parts appear, and 70 when the join is queued.
        /// </summary>
        public int ProcessedPercent { get; private set; } = 0;
        /// <summary>
        /// Becomes true when a trim method reaches its end. Early returns, including the plain-trim
        /// shortcut and forced stops, leave it false.
        /// </summary>
        public bool FinishedProcessing { get; private set; } = false;
        /// <summary>
        /// Set by callers to abandon TrimCutRecordWithTempFiles between steps. It cannot stop an
        /// ffmpeg command that has already been queued.
        /// </summary>
        public bool ForceStopProcessing { get; set; } = false;
        /// <summary>
        /// Keyed by preview-strip path. GeneratePreviewThumbnailByPlayer and the player callbacks
        /// move each entry from 1 to 2.
        /// </summary>
        public Dictionary<string, int> GeneratingPreviewStatusList { get; private set; } = new Dictionary<string, int>();
        // 0: not found 1: processing 2: done
        private Dictionary<string, ExtendedMediaPlayer> GeneratingPreviewProcessorList = new Dictionary<string, ExtendedMediaPlayer>();

        /// <summary>
        /// Construction has side effects: it launches two shells, queues a device listing and kills
        /// any running ffmpeg processes.
        /// </summary>
        public RecordingManager()
        {
            Init();
        }
        private void Init()
        {
            // UseShellExecute must be false for the standard streams to be redirected. Output and
            // error are both decoded as UTF-8.
            p = new Process();
            p.StartInfo.FileName = "cmd.exe";
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.RedirectStandardInput = true;
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.RedirectStandardError = true;
            p.StartInfo.CreateNoWindow = true;
            p.StartInfo.StandardOutputEncoding = Encoding.UTF8;
            p.StartInfo.StandardErrorEncoding = Encoding.UTF8;
            p.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
            // Both shells share these handlers, so deviceList and ProcessedFrameCount can be fed
            // by either one.
            p.OutputDataReceived += P_OutputDataReceived;
            p.ErrorDataReceived += P_ErrorDataReceived;
            p.Start();
            // Asynchronous reading must start after Start. It keeps draining the pipes so a chatty
            // ffmpeg does not block on a full buffer.
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            // Queued first, so the DirectShow device lines reach deviceList before a recording
            // resolves the microphone name.
            initFfmpeg();
            imgProcess = new Process();
            imgProcess.StartInfo.FileName = "cmd.exe";
            imgProcess.StartInfo.UseShellExecute = false;
            imgProcess.StartInfo.RedirectStandardInput = true;
            imgProcess.StartInfo.RedirectStandardOutput = true;
            imgProcess.StartInfo.RedirectStandardError = true;
            // Only standard output gets an explicit encoding here. Standard error keeps the
            // process default, unlike on p.
            imgProcess.StartInfo.StandardOutputEncoding = Encoding.Default;
            imgProcess.StartInfo.CreateNoWindow = true;
            imgProcess.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
            imgProcess.OutputDataReceived += P_OutputDataReceived;
            imgProcess.ErrorDataReceived += P_ErrorDataReceived;
            imgProcess.Start();
            imgProcess.BeginOutputReadLine();
            imgProcess.BeginErrorReadLine();
            try
            {
                // Kills every process named ffmpeg that is running at this moment. Any failure,
                // such as denied access or a process that has already exited, is swallowed.
                Process[] processList = Process.GetProcessesByName(ProcessName);
                foreach (Process tempProcess in processList)
                {
                    tempProcess.Kill();
                }
            }catch { }
        }
        private void RegisterApp(string app)
        {
            // Blank or null paths are ignored. Otherwise a per-user AppCompatFlags Layers value
            // named after the executable path gets the HIGHDPIAWARE layer, so Windows treats that
            // program as DPI aware.
            if (!String.IsNullOrWhiteSpace(app))
            {
                RegistryKey autorun = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\AppCompatFlags\Layers");
                autorun.SetValue($"{app}", "~ HIGHDPIAWARE");
            }
        }

        private void initFfmpeg()
        {
            // "dummy" is never opened as a real input. Only the device listing that ffmpeg prints
            // to stderr is used, and it is collected by P_ErrorDataReceived.
            string strCommand = string.Format($"\"{ffmpegFile}\" -list_devices true -f dshow -i dummy");
            p.StandardInput.WriteLine(strCommand);
            p.StandardInput.AutoFlush = true;
        }

        /// <summary>
        /// Queues an ffmpeg listener for raw 24-bit BGR frames that pairs with SendBitmapImage. The
        /// frame size must equal width times height times 3 bytes for the stream to stay aligned.
        /// </summary>
        private void ServerByWindowHandle(string outFile)
        {
            uint recordResolution = Settings.Default.RecordResolution;
            // This is uint arithmetic, so the result truncates. For example 720 gives 720*16/9 =
            // 1280, 1080 gives 1920 and 480 gives 853.
            int videoWidth = Convert.ToInt32(recordResolution * 16 / 9);
            int videoHeight = Convert.ToInt32(recordResolution);
            string newMicName = getAliasMicophoneName(MicName);

            App app = Application.Current as App;
            // With listen=1 ffmpeg acts as the TCP server, so this command must be running before
            // any client connects. Wall-clock timestamps stamp each frame on arrival. vflip turns
            // the bottom-up BMP rows upright. The -itsoffset value shifts the audio input that
            // follows it, so a RecordOffset of 0.2 delays it by 0.7 seconds.
            string strCommand = string.Format($"\"{ffmpegFile}\" -f rawvideo -pixel_format bgr24 -framerate {Settings.Default.RecordFPS} -video_size {videoWidth}x{videoHeight} -use_wallclock_as_timestamps 1 " +
                $"-i tcp://127.0.0.1:12888?\"recv_buffer_size=2000000&listen=1&tcp_nodelay=1\" -f dshow -itsoffset {Settings.Default.RecordOffset + 0.5} " +
                $"-i audio=\"{newMicName}\" -vf vflip -y -vcodec {(string.IsNullOrWhiteSpace(Settings.Default.RecordCodes) ? "mpeg4" : Settings.Default.RecordCodes)} -r {Settings.Default.RecordFPS} -b:v 2M -preset 5 -g {Settings.Default.RecordFPS} -acodec aac -y \"{outFile}\"");
            Console.WriteLine(strCommand);
            app.m_logger.Log(Severity.RecordData, "Record ffmpeg: studio mode: " + strCommand);
            imgProcess.StandardInput.WriteLine(strCommand);
            imgProcess.StandardInput.AutoFlush = true;
        }

        /// <summary>
        /// Same listener as ServerByWindowHandle, but it expects 4-byte bgra pixels and adds 0.4
        /// seconds instead of 0.5. StartImageRecord uses it, and at 1280x720 each frame must be
        /// 1280*720*4 = 3,686,400 bytes.
        /// </summary>
        private void ServerByWPF(string outFile)
        {
            uint recordResolution = Settings.Default.RecordResolution;
            int videoWidth = Convert.ToInt32(recordResolution * 16 / 9);
            int videoHeight = Convert.ToInt32(recordResolution);
            string newMicName = getAliasMicophoneName(MicName);

            App app = Application.Current as App;
            string strCommand = string.Format($"\"{ffmpegFile}\" -f rawvideo -pixel_format bgra -framerate {Settings.Default.RecordFPS} -video_size {videoWidth}x{videoHeight} -use_wallclock_as_timestamps 1 " +
                $"-i tcp://127.0.0.1:12888?\"recv_buffer_size=2000000&listen=1&tcp_nodelay=1\" -f dshow -itsoffset {Settings.Default.RecordOffset + 0.4} " +
                $"-i audio=\"{newMicName}\" -vf vflip  -y -vcodec {(string.IsNullOrWhiteSpace(Settings.Default.RecordCodes) ? "mpeg4" : Settings.Default.RecordCodes)} -r {Settings.Default.RecordFPS} -b:v 2M -preset 5 -g {Settings.Default.RecordFPS} -acodec aac -y \"{outFile}\"");
            Console.WriteLine(strCommand);
            app.m_logger.Log(Severity.RecordData, "Record ffmpeg: studio mode: " + strCommand);
            imgProcess.StandardInput.WriteLine(strCommand);
            imgProcess.StandardInput.AutoFlush = true;
        }

        /// <summary>
        /// Encodes the bitmap in the given format and returns everything after the first skip
        /// bytes. Callers pass 54 with BMP, which is the 14-byte file header plus the 40-byte info
        /// header, leaving only the pixel rows, which BMP stores bottom-up.
        /// </summary>
        public byte[] BitmapByte(Bitmap bitmap, int skip, ImageFormat iFormat)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                bitmap.Save(stream, iFormat);
                byte[] result_bytes = new byte[stream.Length - skip];
                stream.Seek(skip, SeekOrigin.Begin);
                stream.Read(result_bytes, 0, Convert.ToInt32(stream.Length - skip));
                return result_bytes;
            }
        }

        /// <summary>
        /// Captures the window behind mainWindowHandle, crops the recording rectangle scaled by
        /// DpiScaleX, and stretches it into a cx by cy 24-bit frame. PageIndex increases on every
        /// call, but a frame is written only while WindowManager is stopped and PageIndex has
        /// passed StopIndex. Errors go only to the console.
        /// </summary>
        private void SendBitmapImage()
        {
            uint recordResolution = Settings.Default.RecordResolution;
            int videoWidth = Convert.ToInt32(recordResolution * 16 / 9);
            int videoHeight = Convert.ToInt32(recordResolution);
            int cx = videoWidth;
            int cy = videoHeight;
            WindowManager.PageIndex++;
            App app = Application.Current as App;
            try
            {
                if (ns.CanWrite)
                {
                    DateTime tm = DateTime.Now;
                    if (Settings.Default.RecordEnableLog)
                    {
                        // Counts the calls within the same second. At the first call of a new
                        // second, it logs the previous second's count and restarts at 1. For
                        // example, 12 calls during 10:00:01 produce one log line "10:00:01, 12"
                        // when 10:00:02 begins.
                        if (testDate.Hour == tm.Hour && testDate.Minute == tm.Minute && testDate.Second == tm.Second)
                        {
                            testCount++;
                        }
                        else
                        {
                            app.m_logger.Log(Severity.RecordData, string.Format("Date: {0}, image count：{1}", testDate.ToLongTimeString().ToString(), testCount));
                            testDate = tm;
                            testCount = 1;
                        }
                    }

                    Bitmap bitmap = ImgManager.GetWindow(mainWindowHandle);
                    Bitmap Result = new Bitmap(cx, cy, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                    Result.SetResolution(bitmap.HorizontalResolution, bitmap.VerticalResolution);
                    Graphics g = System.Drawing.Graphics.FromImage(Result);
                    // RecordHigh chooses high-quality bicubic scaling. Otherwise nearest-neighbour
                    // scaling is used, which costs less per frame.
                    if (Settings.Default.RecordHigh)
                    {
                        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                        g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                        g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    }
                    else
                    {
                        g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                    }
                    g.DrawImage(bitmap, new Rectangle(0, 0, cx, cy),
                                   new Rectangle(Convert.ToInt32(RecordingDatasManager.RecordingRec.Left * currentDPI.DpiScaleX),
                                   Convert.ToInt32(RecordingDatasManager.RecordingRec.Top * currentDPI.DpiScaleX),
                                   Convert.ToInt32(RecordingDatasManager.RecordingRec.Width * currentDPI.DpiScaleX),
                                   Convert.ToInt32(RecordingDatasManager.RecordingRec.Height * currentDPI.DpiScaleX)), GraphicsUnit.Pixel);

                    g.Dispose();
                    // BMP pads each row to four bytes. At 1280 wide a 24-bit row is 3840 bytes and
                    // needs no padding, so the payload is exactly width*height*3, which matches
                    // the bgr24 size ffmpeg expects.
                    Byte[] dataResult = BitmapByte(Result, 54, System.Drawing.Imaging.ImageFormat.Bmp);
                    bitmap.Dispose();
                    Result.Dispose();
                    if (WindowManager.CurrentState == WinState.Stop && WindowManager.PageIndex > WindowManager.StopIndex)
                    {
                        ns.Write(dataResult, 0, dataResult.Length);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Renders the visual dv to a Pbgra32 bitmap on the UI thread at SystemIdle priority.
        /// Dispatcher.Invoke blocks the calling task until the dispatcher gets to it. Without a
        /// scene, the default frame is sent instead.
        /// </summary>
        private void SendWPFImage()
        {
            int w = Convert.ToInt32(Settings.Default.RecordResolution * 16 / 9);
            int h = Convert.ToInt32(Settings.Default.RecordResolution);
            int cx = w;
            int cy = h;
            byte[] imgs = null;
            App app = Application.Current as App;
            try
            {
                if (RecordingDatasManager.hasScene)
                {
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.SystemIdle, new Action(() =>
                    {
                        RenderTargetBitmap mbitmap = new RenderTargetBitmap(w, h, 96, 96, PixelFormats.Pbgra32);
                        mbitmap.Render(dv);
                        imgs = ConvertToByteArray(mbitmap);
                        mbitmap.Clear();
                    }));
                }
                else
                {
                    imgs = defaultImage;
                }


                if (ns.CanWrite)
                {
                    // Writes the whole frame at once. A short or missing frame would shift every
                    // frame after it, because the raw input has no frame markers.
                    ns.Write(imgs, 0, imgs.Length);
                }
            }
            catch (Exception e)
            {
                app.m_logger.Log(Severity.DebugLogging, "SendWPFImage Error :  " + e.Data);
            }
        }

        /// <summary>
        /// Used by the StartImageRecord loop. It composes the current background, the persona image
        /// and the cursor into one frame, then writes it to ffmpeg. Any exception is logged and
        /// that frame is skipped.
        /// </summary>
        private void SendImageByCombine()
        {
            int cx = Convert.ToInt32(Settings.Default.RecordResolution * 16 / 9);
            int cy = Convert.ToInt32(Settings.Default.RecordResolution);
            Byte[] dataResult = null;
            App app = Application.Current as App;
            try
            {
                if (RecordingDatasManager.hasScene)
                {
                    // Each call takes at most the first queued background stream. It turns that
                    // stream into the current BackgroundBitmap, disposing the previous one, and
                    // removes it from the queue. With nothing queued, the previous background is
                    // reused.
                    MemoryStream firstBackgroud = RecordingDatasManager.Backgrounds.FirstOrDefault();
                    if (firstBackgroud != null)
                    {
                        if (RecordingDatasManager.BackgroundBitmap != null)
                        {
                            RecordingDatasManager.BackgroundBitmap.Dispose();
                        }
                        RecordingDatasManager.BackgroundBitmap = new Bitmap(firstBackgroud);
                        RecordingDatasManager.Backgrounds.Remove(firstBackgroud);
                    }

                    // Works on a copy so that drawing the persona and cursor never changes the
                    // stored background used by later frames.
                    Bitmap result = RecordingDatasManager.BackgroundBitmap.Clone(new System.Drawing.Rectangle(0, 0, RecordingDatasManager.BackgroundBitmap.Width, RecordingDatasManager.BackgroundBitmap.Height), RecordingDatasManager.BackgroundBitmap.PixelFormat); ;
                    bool showPersona = true;
                    // The persona is hidden when a scene list exists but has no selected scene.
                    // Otherwise the current scene's ShowPersona flag decides.
                    if (Global.currentSceneList != null && Global.currentSceneList.SelectedScene == null)
                    {
                        showPersona = false;
                    }
                    else
                    {
                        showPersona = Global.currentScene.ShowPersona;
                    }
                    if (showPersona)
                    {
                        if (RecordingDatasManager.Persona != null)
                        {
                            Bitmap bitmapPersona = ImgManager.BitmapFromBitmapSource(RecordingDatasManager.Persona);
                            // Target rectangle in video pixels, computed by GetPersonaSize from
                            // the canvas layout.
                            System.Windows.Rect personaSize = GetPersonaSize();
                            System.Drawing.Graphics drawing = System.Drawing.Graphics.FromImage(result);

                            drawing.InterpolationMode = InterpolationMode.HighQualityBicubic;
                            drawing.DrawImage(bitmapPersona, new System.Drawing.Rectangle((int)personaSize.Left, (int)personaSize.Top, (int)personaSize.Width, (int)personaSize.Height), new System.Drawing.Rectangle(0, 0, bitmapPersona.Width, bitmapPersona.Height), System.Drawing.GraphicsUnit.Pixel);
                            //draw mouseImg
                            if (Global.CurrentMousePoint.X != -1 && Global.CurrentMousePoint.Y != -1)
                            {
                                if (mouseIcon is null)
                                {
                                    mouseIcon = Icon.ExtractAssociatedIcon(GetMousePointerImage());
                                }
                                drawing.DrawIcon(mouseIcon, (int)Global.CurrentMousePoint.X, (int)Global.CurrentMousePoint.Y);
                            }
                            drawing.Dispose();
                            bitmapPersona.Dispose();

                        }
                    }
                    else
                    {
                        // When the persona is hidden, the stored persona is dropped, so it stays
                        // absent until something sets it again.
                        RecordingDatasManager.Persona = null;
                    }

                    // Uses the same 54-byte header skip. The pixel layout follows the background
                    // bitmap's own PixelFormat, since the frame is a clone of it.
                    dataResult = BitmapByte(result, 54, System.Drawing.Imaging.ImageFormat.Bmp);
                    result.Dispose();
                }
                else
                {
                    dataResult = defaultImage;
                }

                if (ns.CanWrite)
                {
                    ns.Write(dataResult, 0, dataResult.Length);
                }
            }
            catch (Exception e)
            {
                app.m_logger.Log(Severity.DebugLogging, "SendWPFImage Error :  " + e.Message);
            }
        }

        /// <summary>
        /// Maps the persona box from canvas coordinates to video pixels. The personaSize and canvas
        /// values come from Global through the static using. A source that rounds to a 1.33 ratio
        /// gets a narrower box, centred in the original width.
        /// </summary>
        private System.Windows.Rect GetPersonaSize()
        {
            uint recordResolution = Settings.Default.RecordResolution;
            int videoWidth = Convert.ToInt32(recordResolution * 16 / 9);
            int videoHeight = Convert.ToInt32(recordResolution);
            double actualPersonaWidth = Global.PersonaWidth;
            double actualPersonaHeight = Global.PersonaHeight;

            double ratio = Math.Round((actualPersonaWidth / (actualPersonaHeight * 1.000)), 2);
            double width = personaSizeWidth;
            double height = personaSizeHeight;
            double left = personaSizeLeft;


            if (ratio == 1.33)
            {
                // Example: a 640x480 source gives a ratio of 1.33. For a 400x225 box at left 100,
                // the width becomes 225*1.33 = 299.25 and the left edge becomes 100 + (400 -
                // 299.25)/2 = 150.375.
                width = personaSizeHeight * ratio;
                left = personaSizeLeft + (personaSizeWidth - width) / 2;
            }

            // The casts happen before the multiplication, so fractions are dropped. Continuing the
            // example with a 640-wide canvas and a 1280-wide video, 150 * 1280 / 640 = 300. A
            // canvas width or height below 1 makes this divide by zero.
            int Left = (int)left * videoWidth / (int)canvasWidth;
            int Top = (int)personaSizeTop * videoHeight / (int)canvasHeight;
            int width1 = (int)width * videoWidth / (int)canvasWidth;
            int height1 = (int)height * videoHeight / (int)canvasHeight;

            return new System.Windows.Rect(Left, Top, width1, height1);
        }

        /// <summary>
        /// Returns null for a missing or empty bitmap. Otherwise it copies the raw pixels with a
        /// stride of width times bytes per pixel. For Pbgra32 at 1280 wide, the stride is 5120
        /// bytes and the buffer holds 5120 * 720 bytes.
        /// </summary>
        private byte[] ConvertToByteArray(RenderTargetBitmap renderTarget)
        {
            if (renderTarget == null ||
                renderTarget.PixelHeight == 0 ||
                renderTarget.PixelWidth == 0)
                return null;
            var width = renderTarget.PixelWidth;
            var height = renderTarget.PixelHeight;
            var stride = width * renderTarget.Format.BitsPerPixel / 8;
            var pixels = new byte[height * stride];
            renderTarget.CopyPixels(pixels, stride, 0);
            return pixels;
        }

        /// <summary>
        /// Logs stdout lines only when the app and its logger exist and RecordEnableLog is on.
        /// ffmpeg sends most of its text to stderr, which the next handler handles.
        /// </summary>
        private void P_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            App app = Application.Current as App;
            if (e.Data != null && app != null && app.m_logger != null)
            {
                Console.WriteLine(e.Data);
                if (Settings.Default.RecordEnableLog)
                {
                    app.m_logger.Log(Severity.RecordData, "Record StartRecord Data Output:  " + e.Data);
                }
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread for both shells. It collects device lines, stops recording
        /// on a capture failure, tracks the frame counter and logs. The UI update is marshalled
        /// through the dispatcher because this is not the UI thread.
        /// </summary>
        private void P_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            App app = Application.Current as App;
            if (e.Data != null)
            {
                Console.WriteLine(e.Data);
                // Duplicate lines are skipped, so repeated device listings do not grow the list.
                if (e.Data.Contains("dshow @") && deviceList.IndexOf(e.Data) == -1)
                {
                    deviceList.Add(e.Data);
                }

                if (e.Data.Contains("Failed to capture image (error 5)"))
                {
                    // When ffmpeg reports this capture failure, the app stops recording, and the
                    // control panel is then updated on the UI thread.
                    app.StopFFmpegRecording(true);
                    Application.Current.Dispatcher.Invoke(() => {
                        app.m_newControlPanel.StopRecordStreamUI();
                        app.m_newControlPanel.UpdateStopRecording();
                    });
                }

                // update ProcessedFrameCount
                if (e.Data.Contains("frame=") && e.Data.Contains("fps="))
                {
                    string frameToken = "frame=";
                    string fpsToken = "fps=";
                    // Takes the text between the two tokens. For example, "frame=  250 fps= 30
                    // q=2.0" trims to "250". Text that does not parse leaves the previous count in
                    // place.
                    int frameStartIdx = e.Data.IndexOf(frameToken) + frameToken.Length;
                    int frameEndIdx = e.Data.IndexOf(fpsToken);
                    string frameCountTextStr = e.Data.Substring(frameStartIdx, frameEndIdx - frameStartIdx).Trim();
                    int frameCountRes = 0;
                    if (int.TryParse(frameCountTextStr, out frameCountRes))
                    {
                        ProcessedFrameCount = frameCountRes;
                    }
                }

                if (app != null && app.m_logger != null)
                {
                    if (Settings.Default.RecordEnableLog)
                    {
                        app.m_logger.Log(Severity.RecordData, "Record StartRecord Error Output:  " + e.Data);
                    }
                }
            }
        }

        /// <summary>
        /// Starts desktop recording on p. It first clears isStartImageRecord so later trims are
        /// routed to imgProcess. It then prevents sleep, records the paths, marks ffmpeg as DPI
        /// aware and queues a gdigrab command. If anything throws before the command is written,
        /// the power requests are released.
        /// </summary>
        public void StartRecord(double left, double top, double width, double height, string outFile, string reallyOutFile)
        {
            isStartImageRecord = false;
            App app = Application.Current as App;
            try
            {
                string newMicName = getAliasMicophoneName(MicName);
                preventPower();
                app.m_logger.Log(Severity.RecordData, $"StartRecord: newMicName: {newMicName}, fps: {Settings.Default.RecordFPS}, RecommendFPS: {Settings.Default.RecommendFPS}, DefaultFPS: {Settings.Default.FPS}, MicName: {MicName}");
                IsRecording = true;
                saveFile = outFile;
                reallySaveFile = reallyOutFile;
                app.m_logger.Log(Severity.RecordData, $"Record ffmpeg: start to register app.");
                RegisterApp(ffmpegFile);
                app.m_logger.Log(Severity.RecordData, $"Record ffmpeg: end to register app.");

                // Audio comes first, then the screen region, with RecordOffset shifting the video
                // input. Output width keeps the region's aspect ratio: a 1600x900 region at
                // RecordResolution 720 scales to 1280x720. Convert.ToInt32 rounds to the nearest
                // integer.
                string strCommand = string.Format($"\"{ffmpegFile}\" -r {Settings.Default.RecordFPS} -f dshow -i audio=\"{newMicName}\" -f gdigrab -framerate {Settings.Default.RecordFPS} -offset_x {left} -offset_y {top} -video_size {width}x{height} -itsoffset {Settings.Default.RecordOffset} -i desktop -vsync 1 -vf scale={Convert.ToInt32(Settings.Default.RecordResolution * width / height)}x{Settings.Default.RecordResolution} -b:v 2M -preset 5 -g {Settings.Default.RecordFPS} -vcodec {(string.IsNullOrWhiteSpace(Settings.Default.RecordCodes) ? "mpeg4" : Settings.Default.RecordCodes)} \"{outFile}\"");
    
                app.m_logger.Log(Severity.RecordData, $"Record ffmpeg: command: {strCommand}");
                p.StandardInput.WriteLine(strCommand);
                p.StandardInput.AutoFlush = true;
            }
            catch (Exception e)
            {
                AllowPower();
                app.m_logger.Log(Severity.DebugLogging, "Record StartRecord  Exception:  " + e.Message);
            }
        }

        /// <summary>
        /// Releases the power requests, sends "q" so the running ffmpeg finishes the file, then
        /// queues a thumbnail command on the same shell. Because the shell runs its commands in
        /// order, the thumbnail command runs only after the recording ffmpeg exits.
        /// </summary>
        public void StopRecord(bool isDelete = false)
        {
            App app = Application.Current as App;
            try
            {
                AllowPower();
                app.m_logger.Log(Severity.RecordData, $"Record ffmpeg: start to stop record.");
                IsRecording = false;
                p.StandardInput.WriteLine("q");
                Thread.Sleep(200);
                // The registered thumbnail path and the path ffmpeg writes to share a file name,
                // the video name with .png, but sit under the two recording roots that
                // RecordingDatasManager supplies.
                string ThumbnailFile = System.IO.Path.Combine(RecordingDatasManager.RecordingsPath, new FileInfo(reallySaveFile).Name.Replace(VideoFileExt, ".png"));
                string thumbnailSavePath = System.IO.Path.Combine(RecordingDatasManager.CmdVarRecordingsPath, new FileInfo(reallySaveFile).Name.Replace(VideoFileExt, ".png"));
                string command = string.Format($"\"{ffmpegFile}\" -i \"{saveFile}\"  -vf thumbnail,scale=960:540 -frames:v 1 \"{thumbnailSavePath}\"");
                p.StandardInput.WriteLine(command);
                // Starts a background thread and returns the preview path immediately, before the
                // preview file exists.
                string previewThumb = GeneratePreviewThumbnail(reallySaveFile);

                if (isDelete)
                {
                    // Waits a second before deleting. File.Delete does not throw when a file is
                    // missing.
                    Thread.Sleep(1000);
                    File.Delete(ThumbnailFile);
                    File.Delete(reallySaveFile);
                    File.Delete(previewThumb);
                }
                else
                {
                    // The Id is taken from TimerHelper's timestamp, and the start time recorded is
                    // the stop moment.
                    RecordingData recordData = new RecordingData() { FilePath = reallySaveFile, Id = Convert.ToInt64(TimerHelper.GetTimeStamp()), ThumbnailFile = ThumbnailFile, StartRecodingTime = DateTime.Now, PreviewThumbnailFile = previewThumb };
                    RecordingDatasManager.Add(recordData);
                }
                app.m_logger.Log(Severity.RecordData, $"Record ffmpeg: end to stop record.");
            }
            catch (Exception e)
            {
                app.m_logger.Log(Severity.DebugLogging, "Record StopRecord  Exception:  " + e.Message);
                Console.WriteLine(e);
            }
        }

        /// <summary>
        /// Queues a stream-copy trim and returns true once it is queued, not when it completes.
        /// Only the file name of inputFile is used, resolved under CmdVarRecordingsPath. startTime
        /// and trimTimeLength pass through to ffmpeg as given.
        /// </summary>
        public bool TrimRecord(string startTime, string trimTimeLength, string inputFile, string outputFile)
        {
            ProcessedFrameCount = 0;
            App app = Application.Current as App;
            bool result = false;
            try
            {
                string filePath = Path.Combine(RecordingDatasManager.CmdVarRecordingsPath, Path.GetFileName(inputFile));

                string strCommand = string.Format($"\"{AppDomain.CurrentDomain.BaseDirectory}\\ffmpeg\\ffmpeg.exe\" -ss {startTime} -i \"{filePath}\" -t {trimTimeLength} -c copy -y \"{outputFile}\"");

                app.m_logger.Log(Severity.RecordData, $"ffmpeg TrimRecord: command: " + strCommand);
                // Trims go to the shell that the most recent recording mode did not use: p after
                // StartImageRecord, and imgProcess after StartRecord.
                if (isStartImageRecord)
                {
                    p.StandardInput.WriteLine(strCommand);
                }
                else
                {
                    imgProcess.StandardInput.WriteLine(strCommand);
                }

                result = true;
            }
            catch (Exception e)
            {
                app.m_logger.Log(Severity.DebugLogging, "ffmpeg TrimRecord Exception: " + e.Message);
                Console.WriteLine(e);
            }
            return result;
        }

        /// <summary>
        /// Keeps the gaps between cut ranges and re-encodes them into one output in a single ffmpeg
        /// run. cutPairs must be sorted by start, and an overlapping or touching pair yields no
        /// piece between them. With no cuts at all, it falls back to TrimRecord with the times
        /// truncated to whole seconds, for example 3.7 to 10.9 gives "3" and "7".
        /// </summary>
        public bool TrimCutRecord(double startTime, double endTime, List<Tuple<double, double>> cutPairs, string inputFile, string outputFile)
        {
            ProcessedFrameCount = 0;
            FinishedProcessing = false;
            App app = Application.Current as App;
            bool result = false;
            try
            {
                if (cutPairs == null || cutPairs.Count == 0)
                {
                    // Returning from inside the try skips the line that sets FinishedProcessing to
                    // true at the end.
                    return TrimRecord(((int)startTime).ToString(), ((int)(endTime - startTime)).ToString(), inputFile, outputFile);
                }
                List<Tuple<double, double>> trimPairs = new List<Tuple<double, double>>();
                // Example: start 0, end 10 and cuts (2,3) and (5,6) produce the keep ranges (0,2),
                // (3,5) and (6,10).
                if (startTime < cutPairs[0].Item1)
                {
                    trimPairs.Add(new Tuple<double, double>(startTime, cutPairs[0].Item1));
                }

                for (int i = 0; i < cutPairs.Count - 1; i++)
                {
                    if (cutPairs[i].Item2 < cutPairs[i + 1].Item1)
                    {
                        trimPairs.Add(new Tuple<double, double>(cutPairs[i].Item2, cutPairs[i + 1].Item1));
                    }
                }

                if (cutPairs[cutPairs.Count - 1].Item2 < endTime)
                {
                    trimPairs.Add(new Tuple<double, double>(cutPairs[cutPairs.Count - 1].Item2, endTime));
                }

                List<string> filterList = new List<string>();
                List<string> concatList = new List<string>();
                for (int i = 0; i < trimPairs.Count; i++)
                {
                    // N4 formats with four decimals and the culture's group separator. Removing
                    // commas turns 1,234.5000 into 1234.5000, as ffmpeg requires.
                    string start = string.Format("{0:N4}", trimPairs[i].Item1);
                    string end = string.Format("{0:N4}", trimPairs[i].Item2);
                    start = start.Replace(",", "");
                    end = end.Replace(",", "");
                    filterList.Add(string.Format(FilterTrimVideoCommandPattern, start, end, i)); filterList.Add(string.Format(FilterTrimAudioCommandPattern, start, end, i));
                    concatList.Add(string.Format(FilterConcatVideoCommandPattern, i)); concatList.Add(string.Format(FilterConcatAudioCommandPattern, i));
                }

                string filter = string.Join("", filterList);
                string concat = string.Join("", concatList);
                // For three pieces, this yields the three trim and atrim pairs followed by
                // "[v0][a0][v1][a1][v2][a2]concat=n=3:v=1:a=1[outv][outa]", all wrapped in quotes.
                string filterCmd = string.Format(FilterTrimCutCommandPattern, filter, concat, trimPairs.Count);

                string ffmpegPath = string.Format($"{AppDomain.CurrentDomain.BaseDirectory}\\ffmpeg\\ffmpeg.exe");
                string file = Path.Combine(RecordingDatasManager.CmdVarRecordingsPath, Path.GetFileName(inputFile));
                string recordingCodes = string.IsNullOrWhiteSpace(Settings.Default.RecordCodes) ? "mpeg4" : Settings.Default.RecordCodes;
                string strCommand = string.Format(TrimConcatCommandPattern, ffmpegPath, file, recordingCodes, filterCmd, outputFile);
                app.m_logger.Log(Severity.RecordData, $"ffmpeg TrimCutRecord: command: " + strCommand);
                if (isStartImageRecord)
                {
                    p.StandardInput.WriteLine(strCommand);
                }
                else
                {
                    imgProcess.StandardInput.WriteLine(strCommand);
                }
                result = true;
            }
            catch (Exception e)
            {
                app.m_logger.Log(Severity.DebugLogging, "ffmpeg TrimCutRecord Exception: " + e.Message);
                Console.WriteLine(e);
            }
            // Set as soon as the command is queued, so it does not show that ffmpeg has finished.
            FinishedProcessing = true;
            return result;
        }

        /// <summary>
        /// For FFmpeg trimming tasks, temp folder path
        /// </summary>
        private string TempFolderPath
        {
            get
            {
                // The folder lives under the user's temp path. Every access creates it if it is
                // missing, so callers never see a nonexistent folder.
                string tempFolderPath = System.IO.Path.GetTempPath() + TempFolderName;
                if (!System.IO.Directory.Exists(tempFolderPath))
                {
                    System.IO.Directory.CreateDirectory(tempFolderPath);
                }
                return tempFolderPath;
            }
        }

        private bool IsProcessRunning()
        {
            // Reports true when any process named ffmpeg exists, including ones this class did not
            // start.
            Process[] processList = Process.GetProcessesByName(ProcessName);
            if (processList.Length > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Deletes every temp_ file in the temp folder. If a recording folder is given and exists,
        /// it also deletes every *_temp.mp4 file there. A file that cannot be deleted is logged and
        /// skipped, and the rest continue.
        /// </summary>
        public void DeleteTempPaths(string recordFolder = null)
        {
            System.IO.DirectoryInfo directory = new System.IO.DirectoryInfo(TempFolderPath);
            System.IO.FileInfo[] files = directory.GetFiles($"{TempFilePrefix}*");
            foreach (var file in files)
            {
                try
                {
                    file.Delete();
                }
                catch (Exception e)
                {
                    App app = Application.Current as App;
                    app.m_logger.Log(Severity.DebugLogging, $"Delete temp file {file.FullName} error:" + e.Message);
                }
            }
            if (recordFolder != null && Directory.Exists(recordFolder))
            {
                DirectoryInfo recordDirectory = new DirectoryInfo(recordFolder);
                files = recordDirectory.GetFiles($"*{TempFilePosfix}.mp4");
                foreach (var file in files)
                {
                    try
                    {
                        file.Delete();
                    }
                    catch (Exception e)
                    {
                        App app = Application.Current as App;
                        app.m_logger.Log(Severity.DebugLogging, $"Delete temp file {file.FullName} error:" + e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Splits the kept ranges into stream-copied temp files with one ffmpeg run, polls until
        /// they are readable, then joins the valid ones with the concat demuxer. Progress runs from
        /// 20 to 70 percent, and ForceStopProcessing is checked between each stage. It returns true
        /// once the join is queued.
        /// </summary>
        public bool TrimCutRecordWithTempFiles(double startTime, double endTime, List<Tuple<double, double>> cutPairs, string inputFile, string outputFile, Action<int> UpdateProgressAction = null)
        {
            void UpdateProgress(int percent)
            {
                ProcessedPercent = percent;
                UpdateProgressAction?.Invoke(ProcessedPercent);
            }

            string mediaFolder = Directory.GetParent(inputFile).ToString();
            // Clears leftover temp_ parts from earlier runs, so that parts with matching names
            // cannot be mistaken for new output.
            DeleteTempPaths(null);
            ForceStopProcessing = false;
            FinishedProcessing = false;
            ProcessedFrameCount = 0;
            ProcessedPercent = 0;
            App app = Application.Current as App;
            bool result = false;
            try
            {
                if (cutPairs == null || cutPairs.Count == 0)
                {
                    // With no cuts, the plain trim is used, its times truncated to whole seconds,
                    // and it returns before FinishedProcessing is set.
                    return TrimRecord(((int)startTime).ToString(), ((int)(endTime - startTime)).ToString(), inputFile, outputFile);
                }
                List<Tuple<double, double>> trimPairs = new List<Tuple<double, double>>();
                if (startTime < cutPairs[0].Item1)
                {
                    trimPairs.Add(new Tuple<double, double>(startTime, cutPairs[0].Item1));
                }

                for (int i = 0; i < cutPairs.Count - 1; i++)
                {
                    if (cutPairs[i].Item2 < cutPairs[i + 1].Item1)
                    {
                        trimPairs.Add(new Tuple<double, double>(cutPairs[i].Item2, cutPairs[i + 1].Item1));
                    }
                }

                if (cutPairs[cutPairs.Count - 1].Item2 < endTime)
                {
                    trimPairs.Add(new Tuple<double, double>(cutPairs[cutPairs.Count - 1].Item2, endTime));
                }

                // Create temp files
                string file = Path.Combine(RecordingDatasManager.CmdVarRecordingsPath, Path.GetFileName(inputFile));
                string ffmpegPath = string.Format($"{AppDomain.CurrentDomain.BaseDirectory}\\ffmpeg\\ffmpeg.exe");
                List<string> splitCommandList = new List<string>();
                List<string> partFileList = new List<string>();
                List<string> deletePartList = new List<string>();
                double totalDuration = 0.0;
                for (int i = 0; i < trimPairs.Count; i++)
                {
                    string start = string.Format("{0:N4}", trimPairs[i].Item1);
                    // Fix audio lost issue when adjacent cut block duration is too short
                    double duration = trimPairs[i].Item2 - trimPairs[i].Item1;
                    if (duration < MinSplitDuration)
                    {
                        duration = MinSplitDuration;
                    }
                    totalDuration += duration;
                    string durationStr = string.Format("{0:N4}", duration);
                    start = start.Replace(",", "");
                    durationStr = durationStr.Replace(",", "");
                    // For example, rec.mp4 starting at 3.0000 for 0.7000 seconds becomes
                    // temp_rec_3.0000_0.7000.mp4 in the temp folder.
                    string tempfile = Path.Combine(TempFolderPath, TempFilePrefix + Path.GetFileName(inputFile).Replace(VideoFileExt, $"_{start}_{durationStr}.mp4"));
                    partFileList.Add(tempfile);
                    splitCommandList.Add(string.Format(SinglePartTrimCommandPattern, start, durationStr, tempfile));
                }
                string splitCommandStr = string.Join(" ", splitCommandList);
                // Per-output options let one ffmpeg run write every part, each with its own -ss
                // and -t and stream copy. The input only has to be opened once.
                string strCommand = string.Format(TrimMultiCommandPattern, ffmpegPath, file, splitCommandStr);
                UpdateProgress(20);
                if (ForceStopProcessing)
                {
                    return result;
                }
                app.m_logger.Log(Severity.RecordData, $"ffmpeg TrimCutRecord split: command: " + strCommand);
                // Split files
                if (isStartImageRecord)
                {
                    p.StandardInput.WriteLine(strCommand);
                }
                else
                {
                    imgProcess.StandardInput.WriteLine(strCommand);
                }

                if (ForceStopProcessing)
                {
                    return result;
                }

                // Polls until every part reports a duration. Reading a duration throws until the
                // file is readable, and the catch treats that as not ready yet. The loop also ends
                // as soon as no ffmpeg process is running.
                bool splitDone = false;
                var partDurations = new Dictionary<string, double>();
                double processedPartDuration = 0.0;
                while (!splitDone)
                {
                    if (ForceStopProcessing == true)
                    {
                        return result;
                    }

                    foreach (string tempFile in partFileList)
                    {
                        if (ForceStopProcessing == true)
                        {
                            return result;
                        }
                        try
                        {
                            var partDuration = GetVideoDuration(tempFile);
                            partDurations[tempFile] = partDuration.TotalSeconds;
                            processedPartDuration += partDuration.TotalSeconds;
                            // Maps the durations read so far onto the 20 to 70 range. For example,
                            // 4 of 10 total seconds gives 20 + 4/10*50 = 40. The result is capped
                            // at 70.
                            int mediaPercent = 20 + (int)(processedPartDuration / totalDuration * 100 * 0.5);
                            mediaPercent = (mediaPercent > 70) ? 70 : mediaPercent;
                            UpdateProgress(mediaPercent);

                            if (partDurations.Count == partFileList.Count())
                            {
                                splitDone = true;
                                break;
                            }
                        }
                        catch
                        {
                            // Sleep 0.2 sec to check if file is created.
                            Thread.Sleep(200);
                        }
                    }
                    if (!IsProcessRunning())
                    {
                        break;
                    }
                    Thread.Sleep(200);
                }

                // After the loop, it tries once more on each part that never reported a duration.
                // Failures here are ignored.
                if (partDurations.Count < partFileList.Count())
                {
                    foreach (var tempFile in partFileList)
                    {
                        if (!partDurations.Keys.Contains(tempFile))
                        {
                            try
                            {
                                var partDuration = GetVideoDuration(tempFile);
                                partDurations[tempFile] = partDuration.TotalSeconds;
                                processedPartDuration += partDuration.TotalSeconds;
                                int mediaPercent = 20 + (int)(processedPartDuration / totalDuration * 100 * 0.5);
                                mediaPercent = (mediaPercent > 70) ? 70 : mediaPercent;
                                UpdateProgress(mediaPercent);
                            }
                            catch (Exception) { }
                        }
                    }
                }

                UpdateProgress(70);
                if (ForceStopProcessing)
                {
                    return result;
                }
                List<string> concatFileList = new List<string>();
                for (int i = 0; i < partFileList.Count(); i++)
                {
                    // A part joins the output only if it reported a duration, still exists, yields
                    // a readable frame rate and lasted at least MinSplitDuration. Every other part
                    // is logged and left out.
                    if (partDurations.Keys.Contains(partFileList[i]) && System.IO.File.Exists(partFileList[i])
                        // Get video fame rate is the final check if video file is valid.
                        )
                    {
                        bool hasException = false;
                        try
                        {
                            uint tmp = GetVideoFrameRate(partFileList[i]);
                        }
                        catch
                        {
                            hasException = true;
                        }
                        if (!hasException && partDurations[partFileList[i]] >= MinSplitDuration)
                        {
                            concatFileList.Add(string.Format(SinglePartConcatFilePattern, partFileList[i]));
                        }
                        else
                        {
                            app.m_logger.Log(Severity.DebugLogging, $"ffmpeg TrimCutRecord concat: split file is too short {partFileList[i]}: {partDurations[partFileList[i]]}");
                        }
                    }
                    else
                    {
                        app.m_logger.Log(Severity.DebugLogging, $"ffmpeg TrimCutRecord concat: split file not finish {partFileList[i]}");
                    }
                }

                // Create concat file
                string concatFileContent = string.Join("\n", concatFileList);
                string concatFilePath = Path.Combine(TempFolderPath, TempFilePrefix + Path.GetFileName(inputFile).Replace(VideoFileExt, MultPartConcatFilePosfix));
                app.m_logger.Log(Severity.RecordData, $"ffmpeg TrimCutRecord concat: file list: " + concatFileContent);
                System.IO.File.WriteAllText(concatFilePath, concatFileContent);
                if (ForceStopProcessing)
                {
                    return result;
                }
                // Concat split files
                string strPartCatCommand = string.Format(ConcatMultiCommandPattern, ffmpegPath, concatFilePath, outputFile);
                app.m_logger.Log(Severity.RecordData, $"ffmpeg TrimCutRecord concat: command: " + strPartCatCommand);
                if (isStartImageRecord)
                {
                    p.StandardInput.WriteLine(strPartCatCommand);
                }
                else
                {
                    imgProcess.StandardInput.WriteLine(strPartCatCommand);
                }

                result = true;
            }
            catch (Exception e)
            {
                app.m_logger.Log(Severity.DebugLogging, "ffmpeg TrimCutRecord Exception: " + e.Message);
                Console.WriteLine(e);
            }
            FinishedProcessing = true;
            return result;
        }

        /// <summary>
        /// Per-frame pause in milliseconds for the studio loop: 15 fps gives 30, 20 gives 20, 25
        /// gives 10, 30 gives 0, and any other rate gives 5.
        /// </summary>
        private int GetSleepTime()
        {
            uint fps = Properties.Settings.Default.RecordFPS;
            int retSleepTime = 5;
            switch (fps)
            {
                case 15:
                    retSleepTime = 30;
                    break;
                case 20:
                    retSleepTime = 20;
                    break;
                case 25:
                    retSleepTime = 10;
                    break;
                case 30:
                    retSleepTime = 0;
                    break;
            }
            return retSleepTime;
        }


        /// <summary>
        /// The flag of start image recording.
        /// </summary>
        private bool isStartImageRecord = false;

        /// <summary>
        /// Starts studio recording. It sets the flags and paths, prevents sleep, builds the
        /// fallback frame, queues the ffmpeg listener on imgProcess, connects to it and starts the
        /// frame loop. If connecting fails, it releases power and clears IsStudioRecording, but the
        /// queued ffmpeg command stays on the shell.
        /// </summary>
        public void StartImageRecord(string outFile, string reallyOutFile)
        {
            isStartImageRecord = true;
            uint recordResolution = Settings.Default.RecordResolution;
            int videoWidth = Convert.ToInt32(recordResolution * 16 / 9);
            int videoHeight = Convert.ToInt32(recordResolution);
            IsStudioRecording = true;
            saveFile = outFile;
            reallySaveFile = reallyOutFile;

            preventPower();
            PPCanvasHelper.UpdateVisualImage();
            // The default image comes from the videoFile folder. Rotate180FlipX amounts to a
            // vertical flip and is applied before the frame is converted to BMP bytes.
            System.Drawing.Image tempDefault = System.Drawing.Image.FromFile($@"{AppDomain.CurrentDomain.BaseDirectory}videoFile\Default.png");
            tempDefault.RotateFlip(System.Drawing.RotateFlipType.Rotate180FlipX);
            Bitmap defaultRecord = new Bitmap(videoWidth, videoHeight, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
            Graphics drawing = System.Drawing.Graphics.FromImage(defaultRecord);
            drawing.InterpolationMode = InterpolationMode.HighQualityBicubic;
            drawing.DrawImage(tempDefault, 0, 0, videoWidth, videoHeight);
            drawing.Dispose();
            // Drawn at the output size, so the bytes match the raw frame size ffmpeg expects.
            defaultImage = BitmapByte(defaultRecord, 54, System.Drawing.Imaging.ImageFormat.Bmp);
            tempDefault.Dispose();
            defaultRecord.Dispose();
            // Must be queued before the connect below, because ffmpeg has to be listening on the
            // port for the connection to succeed.
            ServerByWPF(outFile);
            try
            {
                // Throws if nothing is listening yet, and the catch below handles that case.
                tcpClient = new TcpClient("127.0.0.1", 12888);
                if (tcpClient.Connected)
                {
                    ns = tcpClient.GetStream();
                    isStudioModeStop = false;
                    // Runs on a pool thread until StopImageRecord sets isStudioModeStop. Each pass
                    // optionally refreshes the visual, sends one composed frame and then pauses.
                    Task.Factory.StartNew(new Action(() =>
                    {
                        while (!isStudioModeStop)
                        {
                            int sleepTime = GetSleepTime();

                            if (RecordingDatasManager.HasShareOrVideo == true)
                            {
                                // When sharing or video is active, the visual is refreshed on the
                                // UI thread before the frame is composed.
                                Application.Current.Dispatcher.Invoke(DispatcherPriority.SystemIdle, new Action(() =>
                                {
                                    PPCanvasHelper.UpdateVisualImage();
                                }));
                                sleepTime = 120;
                            }
                            SendImageByCombine();
                            Thread.Sleep(GetSleepTime());
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                AllowPower();
                IsStudioRecording = false;
                Console.WriteLine(ex);
            }

        }

        /// <summary>
        /// Stops the frame loop, resets the cursor and WindowManager counters, closes the socket
        /// and sends "q" to ffmpeg. After a short pause it queues the thumbnail command. It then
        /// either deletes the outputs or registers the recording. Any exception is swallowed.
        /// </summary>
        public void StopImageRecord(bool isDelete = false)
        {
            try
            {
                if (IsStudioRecording)
                {
                    CurrentMousePoint = new System.Drawing.PointF(-1, -1);
                    isStudioModeStop = true;
                    IsStudioRecording = false;
                    WindowManager.PageIndex = 0;
                    WindowManager.StopIndex = -1;
                    defaultImage = null;
                    // Closing the socket ends ffmpeg's raw-video input. Because isStudioModeStop
                    // is already true, the loop stops writing frames.
                    tcpClient.Close();
                    if (imgProcess != null)
                    {
                        imgProcess.StandardInput.WriteLine("q");
                    }
                    Thread.Sleep(100);
                    string ThumbnailFile = System.IO.Path.Combine(RecordingDatasManager.RecordingsPath, new FileInfo(reallySaveFile).Name.Replace(VideoFileExt, ".png"));
                    string thumbnailSavePath = System.IO.Path.Combine(RecordingDatasManager.CmdVarRecordingsPath, new FileInfo(reallySaveFile).Name.Replace(VideoFileExt, ".png"));
                    string command = string.Format($"\"{ffmpegFile}\" -i \"{saveFile}\"  -vf thumbnail,scale=960:540 -frames:v 1 \"{thumbnailSavePath}\"");
                    // Queued on the same shell as the recording, so the thumbnail command runs
                    // once that ffmpeg has exited.
                    imgProcess.StandardInput.WriteLine(command);
                    string previewThumb = GeneratePreviewThumbnail(reallySaveFile);

                    if (isDelete)
                    {
                        // Kills every process named ffmpeg, which also ends the thumbnail and
                        // preview commands that were just queued, before the files are deleted.
                        foreach (Process temp in Process.GetProcessesByName(ProcessName))
                        {
                            temp.Kill();
                        }
                        Thread.Sleep(1000);
                        if (File.Exists(ThumbnailFile))
                        {
                            File.Delete(ThumbnailFile);
                        }
                        if (File.Exists(reallySaveFile))
                        {
                            File.Delete(reallySaveFile);
                        }
                        if (!String.IsNullOrEmpty(previewThumb) && File.Exists(previewThumb))
                        {
                            File.Delete(previewThumb);
                        }
                    }
                    else
                    {
                        RecordingData recordData = new RecordingData() { FilePath = reallySaveFile, Id = Convert.ToInt64(TimerHelper.GetTimeStamp()), ThumbnailFile = ThumbnailFile, StartRecodingTime = DateTime.Now, PreviewThumbnailFile = previewThumb }; ;
                        RecordingDatasManager.Add(recordData);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Takes the drive letter from the application directory, so "C:\App\" gives "C". It
        /// reports true when GetHardDiskFreeSpace returns more than 1 for that drive. The directory
        /// must contain a ':' for Substring to succeed.
        /// </summary>
        public bool CanRecord()
        {
            App app = Application.Current as App;
            String path = AppDomain.CurrentDomain.BaseDirectory;
            String drive = path.Substring(0, AppDomain.CurrentDomain.BaseDirectory.IndexOf(':'));
            double Free = GetHardDiskFreeSpace(drive);
            if (Settings.Default.RecordEnableLog)
            {
                app.m_logger.Log(Severity.RecordData, "canRecord  disk FreeSpace : " + Free);
            }
            if (Free > 1)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Finds the first device line that contains the given name, then returns the text between
        /// the first two double quotes of the line after it. If no line matches, or the next line
        /// has no quotes, the name is returned unchanged.
        /// </summary>
        private string getAliasMicophoneName(string micophoneName)
        {
            string audioName = micophoneName;
            foreach (string audio in this.deviceList)
            {
                if (audio.Contains(micophoneName))
                {
                    int index = deviceList.IndexOf(audio);
                    string tmp = deviceList[index + 1];
                    string[] tmpList = tmp.Split('"');
                    if (tmpList.Length > 1)
                    {
                        audioName = tmpList[1];
                    }
                    break;
                }
            }

            return audioName;
        }

        /// <summary>
        /// Creates two requests, one marked DisplayRequired and one marked SystemRequired, and
        /// keeps them until AllowPower runs.
        /// </summary>
        private void preventPower()
        {
            displaypowerrequest = new PowerRequest("PP3 powerrequest...");
            displaypowerrequest.DisplayRequired = true;

            systempowerrequest = new PowerRequest("PP3 powerrequest...");
            systempowerrequest.SystemRequired = true;


        }

        /// <summary>
        /// Clears and disposes each request only if it is held, then sets it to null, so repeated
        /// calls do nothing.
        /// </summary>
        private void AllowPower()
        {
            if (displaypowerrequest != null)
            {
                displaypowerrequest.DisplayRequired = false;
                displaypowerrequest.Dispose();
                displaypowerrequest = null;
            }

            if (systempowerrequest != null)
            {
                systempowerrequest.SystemRequired = false;
                systempowerrequest.Dispose();
                systempowerrequest = null;
            }


        }
        /// <summary>
        /// Reuses the dialog unless it was never created or is no longer visible. The dialog is
        /// sized and placed over the main window, found by its title, and owned by win.
        /// </summary>
        public static void ShowRecordingMsg(Window win)
        {
            Window MainWin = Global.GetWindow("Milerel Presenter Studio");
            if (recordingUsingMsg == null || (recordingUsingMsg != null && !recordingUsingMsg.IsVisible))
            {
                recordingUsingMsg = new RecordingUsingMsg();
            }
            recordingUsingMsg.Width = MainWin.Width;
            recordingUsingMsg.Height = MainWin.Height;
            recordingUsingMsg.Left = MainWin.Left;
            recordingUsingMsg.Top = MainWin.Top;
            recordingUsingMsg.Owner = win;
            recordingUsingMsg.Show();
        }

        /// <summary>
        /// Reads the shell's encoding bitrate and divides it by 1000 with integer division.
        /// </summary>
        public static uint GetVideoBitrate(String filePath)
        {
            using (var mediaShell = ShellObject.FromParsingName(filePath))
            {
                IShellProperty prop = mediaShell.Properties.System.Video.EncodingBitrate;
                var bitRate = (UInt32)prop.ValueAsObject / 1000;
                return bitRate;
            }

        }

        /// <summary>
        /// Converts the shell's duration value, which counts 100-nanosecond units, to a TimeSpan.
        /// It throws while the file is unreadable or has no duration yet, which the split wait loop
        /// relies on.
        /// </summary>
        public static TimeSpan GetVideoDuration(String filePath)
        {
            using (var mediaShell = ShellObject.FromParsingName(filePath))
            {
                IShellProperty prop = mediaShell.Properties.System.Media.Duration;
                var durationTicks = (UInt64)prop.ValueAsObject;
                var duration = TimeSpan.FromTicks((long)durationTicks);
                return duration;
            }
        }

        /// <summary>
        /// The shell's frame rate counts frames per thousand seconds. For example, 30000 gives 30.0
        /// fps, and over a 10-second video that is 300 frames, truncated.
        /// </summary>
        public static uint GetVideoFrameCount(String filePath)
        {
            using (var mediaShell = ShellObject.FromParsingName(filePath))
            {
                IShellProperty durationProp = mediaShell.Properties.System.Media.Duration;
                IShellProperty frameRateProp = mediaShell.Properties.System.Video.FrameRate;
                var frameRate = (UInt32)frameRateProp.ValueAsObject;
                var framesPerSecond = frameRate / 1000.0;
                var durationTicks = (UInt64)durationProp.ValueAsObject;
                var duration = new TimeSpan((long)durationTicks);
                var framesCount = (uint)(framesPerSecond * duration.TotalSeconds);
                return framesCount;
            }
        }

        /// <summary>
        /// Uses integer division, so a stored value of 29970 returns 29. Callers use the thrown
        /// exception, rather than the value, to judge whether a file is valid.
        /// </summary>
        public static uint GetVideoFrameRate(String filePath)
        {
            using (var mediaShell = ShellObject.FromParsingName(filePath))
            {
                IShellProperty frameRateProp = mediaShell.Properties.System.Video.FrameRate;
                var frameRate = (UInt32)frameRateProp.ValueAsObject;
                var framesPerSecond = frameRate / 1000;
                return framesPerSecond;
            }
        }

        /// <summary>
        /// Places the strip beside the video: folder\rec.mp4 maps to folder\rec_preview.png.
        /// </summary>
        public string GetPreviewThumbnailPath(String filePath)
        {
            string mediaFolder = Directory.GetParent(filePath).ToString();
            string previewThumbFile = System.IO.Path.Combine(mediaFolder, new FileInfo(filePath).Name.Replace(VideoFileExt, PreviewThumnailPosfix));
            return previewThumbFile;
        }

        /// <summary>
        /// Returns the existing path when generation is in progress, or when it finished and the
        /// file exists. Otherwise it marks the entry as processing and opens a muted,
        /// scrubbing-enabled player on the video. The MediaOpened and MediaFailed handlers finish
        /// the job.
        /// </summary>
        public string GeneratePreviewThumbnailByPlayer(String filePath)
        {
            string previewThumbFile = GetPreviewThumbnailPath(filePath);

            if (GeneratingPreviewStatusList.ContainsKey(previewThumbFile) &&
                (GeneratingPreviewStatusList[previewThumbFile] < 2 ||
                (GeneratingPreviewStatusList[previewThumbFile] == 2 && File.Exists(previewThumbFile)))
                )
            {
                return previewThumbFile;
            }
            GeneratingPreviewStatusList[previewThumbFile] = 1;
            GeneratingPreviewProcessorList[previewThumbFile] = new ExtendedMediaPlayer();
            GeneratingPreviewProcessorList[previewThumbFile].IsMuted = true;
            GeneratingPreviewProcessorList[previewThumbFile].ScrubbingEnabled = true;
            GeneratingPreviewProcessorList[previewThumbFile].OutputFilePath = previewThumbFile;
            GeneratingPreviewProcessorList[previewThumbFile].MediaOpened += new EventHandler(OnPreviewMediaOpended);
            GeneratingPreviewProcessorList[previewThumbFile].MediaFailed += new EventHandler<ExceptionEventArgs>(OnPreviewMediaOpendedFailed);
            GeneratingPreviewProcessorList[previewThumbFile].Open(new Uri(filePath));
            return previewThumbFile;
        }

        /// <summary>
        /// Marks the entry as done and drops its player, so a later request can try again once it
        /// sees the file is missing.
        /// </summary>
        private void OnPreviewMediaOpendedFailed(object sender, ExceptionEventArgs args)
        {
            App app = Application.Current as App;
            try
            {
                ExtendedMediaPlayer player = sender as ExtendedMediaPlayer;
                if (player != null)
                {
                    GeneratingPreviewStatusList[player.OutputFilePath] = 2;
                    GeneratingPreviewProcessorList[player.OutputFilePath] = null;
                }
                app.m_logger.Log(Severity.DebugLogging, $"OnPreviewMediaOpendedFailed: {args.ErrorException.Message}");
            }
            catch (Exception ex)
            {
                app.m_logger.Log(Severity.DebugLogging, $"OnPreviewMediaOpendedFailed: ex {ex.Message}");
            }

        }

        /// <summary>
        /// On the UI thread, seeks the player to the given time, draws the video into a visual,
        /// renders it and round-trips it through BMP into a GDI bitmap. It then adds a scaled
        /// thumbnail to thumbList. A failure is logged, and that frame is simply missing from the
        /// list.
        /// </summary>
        private async Task DrawVideoFrame(ExtendedMediaPlayer player, int videoWidth, int videoHeight, int scaleWidth, int scaleHeight, double time, List<System.Drawing.Image> thumbList)
        {
            await Application.Current.Dispatcher.InvokeAsync(new System.Action(() =>
            {
                try
                {
                    DrawingVisual dv = new DrawingVisual();
                    player.Position = TimeSpan.FromSeconds(time);
                    using (DrawingContext dc = dv.RenderOpen())
                    {
                        dc.DrawVideo(player, new Rect(0, 0, videoWidth, videoHeight));
                    }
                    RenderTargetBitmap mbitmap = new RenderTargetBitmap(videoWidth, videoHeight, 96, 96, PixelFormats.Pbgra32);
                    mbitmap.Render(dv);
                    using (MemoryStream stream = new MemoryStream())
                    {
                        BitmapEncoder encoder = new BmpBitmapEncoder();
                        encoder.Frames.Add(BitmapFrame.Create(mbitmap));
                        encoder.Save(stream);
                        Bitmap bitmap = new Bitmap(stream);
                        var img = bitmap.GetThumbnailImage(scaleWidth, scaleHeight, () => false, IntPtr.Zero);
                        thumbList.Add(img);
                    }
                }
                catch (Exception ex)
                {
                    Launcher.Studio.Common.Global.LogError("Generating preview thumbnail DrawVideoFrame fail: " + ex.StackTrace);
                }
            }));
        }

        /// <summary>
        /// Marks the player as opened and builds the strip on a background thread. Duration and
        /// size are read on the UI thread. If the size is zero nothing is drawn, but the entry is
        /// still marked done.
        /// </summary>
        private void OnPreviewMediaOpended(object sender, EventArgs args)
        {
            App app = Application.Current as App;
            ExtendedMediaPlayer player = sender as ExtendedMediaPlayer;
            if (player != null)
            {
                player.IsOpened = true;
                Thread asyncGenerateThread = new Thread(async () =>
                {
                    try
                    {
                        TimeSpan ts = new TimeSpan();
                        int videoWidth = 0;
                        int videoHeight = 0;

                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            ts = player.NaturalDuration.TimeSpan;
                            videoWidth = player.NaturalVideoWidth;
                            videoHeight = player.NaturalVideoHeight;
                        }));

                        if (videoWidth > 0 && videoHeight > 0)
                        {
                            double seconds = ts.TotalSeconds;
                            // Samples 30 evenly spaced times starting at 0. A 60-second video is
                            // sampled every 2 seconds, from 0 to 58.
                            double timeStep = seconds / PreviewThumbnailFrameCount;
                            int scaleWidth = 200;
                            // Keeps the aspect ratio at 200 pixels wide. For 1920x1080,
                            // 200/1920*1080 = 112.5 truncates to 112.
                            int scaleHeight = (int)((scaleWidth * (1.0 / videoWidth)) * videoHeight);

                            List<System.Drawing.Image> thumbList = new List<System.Drawing.Image>();
                            DrawingVisual dv = new DrawingVisual();

                            for (int i = 0; i < PreviewThumbnailFrameCount; i++)
                            {
                                // Awaited one after another, so the thumbnails are added in time
                                // order.
                                await Task.Run(() => DrawVideoFrame(player, videoWidth, videoHeight, scaleWidth, scaleHeight, timeStep * i, thumbList));
                            }

                            // The strip is 30 * 200 = 6000 pixels wide. Slots left by failed
                            // frames keep the AppWorkspace fill colour.
                            int totalWidth = scaleWidth * PreviewThumbnailFrameCount;
                            Bitmap img = new Bitmap(totalWidth, scaleHeight);
                            Graphics drawing = System.Drawing.Graphics.FromImage(img);
                            drawing.Clear(System.Drawing.SystemColors.AppWorkspace);
                            for (int j = 0; j < thumbList.Count; j++)
                            {
                                if (thumbList[j] != null)
                                {
                                    drawing.DrawImage(thumbList[j], new System.Drawing.Point(j * scaleWidth, 0));
                                }
                            }
                            img.Save(player.OutputFilePath, System.Drawing.Imaging.ImageFormat.Png);
                            img.Dispose();
                            if (!System.IO.File.Exists(player.OutputFilePath))
                            {
                                app.m_logger.Log(Severity.DebugLogging, $"Generating preview thumbnail image fail: {player.OutputFilePath}");
                            }

                            thumbList = null;
                            dv = null;
                            img = null;
                            drawing = null;
                        }

                        // Both success and failure end in state 2, which lets
                        // GeneratePreviewThumbnailByPlayer decide by checking whether the file
                        // exists.
                        GeneratingPreviewStatusList[player.OutputFilePath] = 2;
                        GeneratingPreviewProcessorList[player.OutputFilePath] = null;
                    }
                    catch (Exception ex)
                    {
                        GeneratingPreviewStatusList[player.OutputFilePath] = 2;
                        GeneratingPreviewProcessorList[player.OutputFilePath] = null;
                        Launcher.Studio.Common.Global.LogError($"Generating preview thumbnail image fail: {player.OutputFilePath}: {ex.StackTrace}");
                    }
                })
                { IsBackground = true };
                asyncGenerateThread.Start();
            }
        }

        /// <summary>
        /// Returns the preview path at once and works on a background thread. For up to 30 rounds,
        /// one second apart, it stops as soon as the file exists. Otherwise it reads the frame
        /// count, retrying if that fails, and queues a tiling command on imgProcess. If the file
        /// still does not exist after the last round, that is logged.
        /// </summary>
        public string GeneratePreviewThumbnail(String filePath)
        {
            string outputFilePreviewThumbnail = GetPreviewThumbnailPath(filePath);
            Thread generateThread = new Thread(() =>
            {
                int retryCount = PreviewThumbnailFrameCount;
                while (retryCount > 0)
                {
                    if (File.Exists(outputFilePreviewThumbnail))
                    {
                        break;
                    }
                    uint frameCount = 0;
                    try
                    {
                        frameCount = GetVideoFrameCount(filePath);
                    }
                    catch
                    {
                        Thread.Sleep(1000);
                        retryCount--;
                        continue;
                    }
                    // For example, 900 frames give a step of 30. The select filter keeps frames 0,
                    // 30 and onward up to 870, and tile 30x1 packs them into a single image 200
                    // pixels per tile wide.
                    uint frameStep = frameCount / 30;
                    string command = string.Format(GenPreviewImageCommandPattern, ffmpegFile, filePath, frameStep, PreviewThumbnailFrameCount, outputFilePreviewThumbnail);
                    imgProcess.StandardInput.WriteLine(command);
                    Thread.Sleep(1000);
                    retryCount--;
                }
                if (!File.Exists(outputFilePreviewThumbnail))
                {
                    App app = Application.Current as App;
                    app.m_logger.Log(Severity.DebugLogging, "Generating preview thumbnail image time out");
                }
            })
            { IsBackground = true };
            generateThread.Start();
            return outputFilePreviewThumbnail;
        }

        /// <summary>
        /// Backs the static MicName property, starting empty.
        /// </summary>
        private static string micName = "";
        /// <summary>
        /// Backs CurrentScreen, starting at the primary screen.
        /// </summary>
        private static System.Windows.Forms.Screen currentScreen = System.Windows.Forms.Screen.PrimaryScreen;
    }
}
