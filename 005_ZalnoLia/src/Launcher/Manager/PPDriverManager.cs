/*
 * Feeds frames to an external driver through shared memory. StartCanvas starts a background loop
 * that, while Started is true and the driver reports itself running, builds a PresentData record
 * from the Global persona and canvas layout plus the current persona bytes, then writes it with
 * ShareMemoryHelper. In canvas mode (DriveringType 1) the loop also takes canvas images that
 * PPCanvasHelper queues in Backgrounds and sends them alongside the persona. In other modes it
 * sends the persona with a background image path. StopCanvas and Dispose push a blank frame. All
 * state is static.
 */
using CaptureSampleCore;
using Launcher.Manager;
using Launcher.Properties;
using Launcher.Studio;
using Launcher.Studio.Common;
using Launcher.Studio.Models;
using psy;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Point = System.Windows.Point;

namespace Launcher.Manager
{
    public class PPDriverManager
    {
        /// <summary>
        /// Gates the two frame-sending overloads. It is set together with Started and cleared only
        /// after StopCanvas has sent its final blank frame.
        /// </summary>
        static bool canPushImage = false;
        /// <summary>
        /// When false, the sending overloads resend the previous curPresentData with only a new Id.
        /// </summary>
        public static bool CanRun = true;
        /// <summary>
        /// start driver
        /// </summary>
        public static bool Started = false;
        static object syncObject = new object();
        static object syncActionObject = new object();
        static ShareMemoryHelper shareMemoryHelper = new ShareMemoryHelper();
        /// <summary>
        /// Each size is width × height × 4 bytes: 3,686,400 for 1280x720, 1,228,800 for 640x480,
        /// and 921,600 for 640x360.
        /// </summary>
        public static int BUFFERSIZE = 1280 * 720 * 4;
        public static int BUFFERSIZE_480 = 640 * 480 * 4;
        public static int BUFFERSIZE_360 = 640 * 360 * 4;
        /// <summary>
        /// Driver frame height. The width is derived from it as 720 × 16 / 9 = 1280.
        /// </summary>
        public static int DRIVER_RESOLUTION = 720;
        public static bool Inited = false;
        /// <summary>
        /// Encoded canvas images appended by PPCanvasHelper and taken from the front by
        /// GetCanvasStream and SendImageByCombine.
        /// </summary>
        public static List<MemoryStream> Backgrounds =
            new List<MemoryStream>();
        /// <summary>
        /// Held by the send loop while it builds and sends each frame.
        /// </summary>
        public static object objLock = new object();
        /// <summary>
        /// 180 = 6 × 30. sendIndex wraps back to 0 at this value while a single queued canvas image
        /// is being resent.
        /// </summary>
        public static int sendCount = 6 * 30;
        public static int sendIndex = 0;
        /// <summary>
        /// Last record built by a sending overload; it is reused when CanRun is false.
        /// </summary>
        public static PresentData curPresentData;
        public static int FlipMode = 0;

        /// <summary>
        /// get buffer size
        /// </summary>
        public static int GetBufferSize(int height)
        {
            switch (height)
            {
                case 360:
                    return BUFFERSIZE_360;
                case 480:
                    return BUFFERSIZE_480;
                default:
                    return BUFFERSIZE;
            }
        }

        /// <summary>
        /// Last decoded background. It is replaced only when a new stream is taken from
        /// Backgrounds, so later composites reuse it otherwise.
        /// </summary>
        public static Bitmap BackgroundBitmap;

        /// <summary>
        /// send message
        /// </summary>
        public static void SendMessage(byte[] writeBytes, string background, int action)
        {
            try
            {
                if (canPushImage && writeBytes != null)
                {
                    // Persona aspect ratio rounded to two decimals. A 1200x900 persona gives 1.33
                    // and takes the branch below; 1280x720 gives 1.78 and keeps the slot
                    // unchanged.
                    var personaRatio = Math.Round(Global.PersonaWidth / (Global.PersonaHeight * 1.0), 2);
                    var personaWidth = Global.personaSizeWidth;
                    var personaHeight = Global.personaSizeHeight;
                    var personaLeft = Global.personaSizeLeft;
                    if (personaRatio == 1.33) // 1200/900=1.33 4:3
                    {
                        // For 4:3 the slot is narrowed to height × 1.33 and shifted right by half
                        // the removed width, keeping it centred. A 400x300 slot at left 100
                        // becomes 399 wide at left 100.5, which the int cast sends as 100.
                        personaWidth = Global.personaSizeHeight * personaRatio;
                        personaLeft = Global.personaSizeLeft + (Global.personaSizeWidth - personaWidth) / 2;
                    }
                    if (CanRun)
                    {
                        curPresentData = new PresentData
                        {
                            Width = Global.PersonaWidth,
                            Height = Global.PersonaHeight,
                            PersonaWidth = (int)personaWidth,
                            PersonaHeight = (int)personaHeight,
                            PersonaLeft = (int)personaLeft,
                            PersonaTop = (int)Global.personaSizeTop,
                            CanvasWidth = (int)Global.canvasWidth,
                            CanvasHeight = (int)Global.canvasHeight,
                            PersonaOn = IsShowPersonaOn(),
                            Action = action,
                            Data = writeBytes,
                            Opacity = Global.currentPersonaOpacity,
                            Canvas = new byte[1],
                            Background = string.IsNullOrWhiteSpace(background) ? "None" : background,
                            Id = Guid.NewGuid().ToString("N"),
                            BufferSize = GetBufferSize(Global.PersonaHeight),
                            FlipMode = FlipMode,
                            ShowSplashBg = Launcher.Studio.Common.Global.ShowSplashBg ? 1 : 2,
                        };
                    } else
                    {
                        curPresentData.Id = Guid.NewGuid().ToString("N");
                    }
                    shareMemoryHelper.Write(curPresentData);
                }
            }
            catch (Exception error)
            {
                Global.LogError("SendMessage -> Exception: " + error.Message);
            }
        }
        /// <summary>
        /// Same layout as SendMessage, but always with Action 1, background "None" and the rendered
        /// canvas bytes. Unlike SendMessage, it does not test the persona bytes for null.
        /// </summary>
        public static void SendMessageForCanvas(byte[] personaBytes, byte[] canvasBytes)
        {
            try
            {
                if (canPushImage)
                {
                    var personaRatio = Math.Round(Global.PersonaWidth / (Global.PersonaHeight * 1.0), 2);
                    var personaWidth = Global.personaSizeWidth;
                    var personaHeight = Global.personaSizeHeight;
                    var personaLeft = Global.personaSizeLeft;
                    if (personaRatio == 1.33) // 1200/900=1.33 4:3
                    {
                        personaWidth = Global.personaSizeHeight * personaRatio;
                        personaLeft = Global.personaSizeLeft + (Global.personaSizeWidth - personaWidth) / 2;
                    }
                    if (CanRun)
                    {
                        curPresentData = new PresentData
                        {
                            Width = Global.PersonaWidth,
                            Height = Global.PersonaHeight,
                            PersonaWidth = (int)personaWidth,
                            PersonaHeight = (int)personaHeight,
                            PersonaLeft = (int)personaLeft,
                            PersonaTop = (int)Global.personaSizeTop,
                            CanvasWidth = (int)Global.canvasWidth,
                            CanvasHeight = (int)Global.canvasHeight,
                            PersonaOn = IsShowPersonaOn(),
                            Action = 1,
                            Data = personaBytes,
                            Opacity = Global.currentPersonaOpacity,
                            Canvas = canvasBytes,
                            Background = "None",
                            Id = Guid.NewGuid().ToString("N"),
                            BufferSize = GetBufferSize(Global.PersonaHeight),
                            FlipMode = FlipMode,
                            ShowSplashBg = Studio.Common.Global.ShowSplashBg ? 1 : 2,
                        };
                    } else
                    {
                        curPresentData.Id = Guid.NewGuid().ToString("N");

                    }
                    shareMemoryHelper.Write(curPresentData);
                }
            }
            catch (Exception error)
            {
                Global.LogError("SendMessageForCanvas -> Exception: " + error.Message);
            }
        }
        /// <summary>
        /// send message
        /// </summary>
        public static void SendMessage()
        {
            try
            {
                var personaRatio = Math.Round(Global.PersonaWidth/(Global.PersonaHeight*1.0),2);
                var personaWidth = Global.personaSizeWidth;
                var personaHeight = Global.personaSizeHeight;
                var personaLeft = Global.personaSizeLeft;
                
                if(personaRatio == 1.33) // 1200/900=1.33 4:3
                {
                    personaWidth = Global.personaSizeHeight * personaRatio;
                    personaLeft = Global.personaSizeLeft + (Global.personaSizeWidth - personaWidth)/2;
                }
#pragma warning disable
                PresentData data = new PresentData
                {
                    Width = Global.PersonaWidth,
                    Height = Global.PersonaHeight,
                    PersonaWidth = (int) personaWidth,
                    PersonaHeight = (int)personaHeight,
                    PersonaLeft = (int)personaLeft,
                    PersonaTop = (int)Global.personaSizeTop,
                    CanvasWidth = (int)Global.canvasWidth,
                    CanvasHeight = (int)Global.canvasHeight,
                    PersonaOn = IsShowPersonaOn(),
                    Action = 0,
                    Data = new byte[333],
                    Opacity = Global.currentPersonaOpacity,
                    Canvas = new byte[1],
                    Background = "None",
                    Id = Guid.NewGuid().ToString("N"),
                    BufferSize = GetBufferSize(Global.PersonaHeight),
                    FlipMode = FlipMode,
                    ShowSplashBg = Launcher.Studio.Common.Global.ShowSplashBg ? 1 : 2,
                };
                shareMemoryHelper.Write(data);
#pragma warning restore
            }
            catch (Exception e)
            {
                Global.LogError("SendMessage -> Exception: " + e.Message);
            }
        }

        /// <summary>
        /// Maps the persona slot from canvas coordinates into the 1280x720 driver frame using
        /// integer arithmetic that truncates. For example, left 100 on a 640-wide canvas becomes
        /// 100 × 1280 / 640 = 200. A canvas width or height that casts to 0 throws
        /// DivideByZeroException.
        /// </summary>
        private static Rect GetPersonaSize()
        {
            int driveWidth = DRIVER_RESOLUTION * 16 / 9;
            int driveHeight = DRIVER_RESOLUTION;
            var personaRatio = Math.Round(Global.PersonaWidth / (Global.PersonaHeight * 1.0), 2);
            var personaWidth = Global.personaSizeWidth;
            var personaHeight = Global.personaSizeHeight;
            var personaLeft = Global.personaSizeLeft;

            if (personaRatio == 1.33) // 1200/900=1.33 4:3
            {
                personaWidth = Global.personaSizeHeight * personaRatio;
                personaLeft = Global.personaSizeLeft + (Global.personaSizeWidth - personaWidth) / 2;
            }

            int left = (int)personaLeft * driveWidth / (int)Global.canvasWidth;
            int top = (int)Global.personaSizeTop * driveHeight / (int)Global.canvasHeight;
            int width = (int)personaWidth * driveWidth / (int)Global.canvasWidth;
            int height = (int)personaHeight * driveHeight / (int)Global.canvasHeight;
            return new Rect(left, top, width, height);
        }
        /// <summary>
        /// Takes the oldest queued background, if any, disposing the previous BackgroundBitmap. It
        /// clones the background, draws the persona into the GetPersonaSize rectangle with
        /// nearest-neighbour scaling, and returns the result as a PNG stream. Any exception,
        /// including a null BackgroundBitmap when nothing has been queued yet, is logged, and the
        /// method then returns null.
        /// </summary>
        private static MemoryStream SendImageByCombine()
        {
            int driveWidth = DRIVER_RESOLUTION * 16 / 9;
            int driveHeight = DRIVER_RESOLUTION;
            int width = driveWidth;
            int height = driveHeight;
            byte[] filesImage = null;
            MemoryStream ms = null;
            App app = (App)Application.Current;
            
            try
            {
                Bitmap personaImg = ImgManager.BitmapFromBitmapSource(RecordingDatasManager.Persona);
                
                var backgroundStream = Backgrounds.FirstOrDefault();
                if(backgroundStream != null)
                {
                    if (BackgroundBitmap != null) {
                        BackgroundBitmap.Dispose();
                    }
                    BackgroundBitmap = new Bitmap(backgroundStream);
                    Backgrounds.Remove(backgroundStream);
                }

                Bitmap backgroundBitmap = BackgroundBitmap.Clone(new Rectangle(0, 0, BackgroundBitmap.Width, BackgroundBitmap.Height),
                    BackgroundBitmap.PixelFormat);
                
                var size = GetPersonaSize();
                
                // use Graphics class to slap 2 images together
                Graphics g = Graphics.FromImage(backgroundBitmap);
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                g.DrawImage(personaImg,
                    new Rectangle((int)size.Left, (int)size.Top, (int)size.Width, (int)size.Height),
                    new Rectangle(0, 0, personaImg.Width, personaImg.Height),
                    GraphicsUnit.Pixel);
                g.Dispose();

                ms = new MemoryStream();
                backgroundBitmap.Save(ms, ImageFormat.Png);

                personaImg.Dispose();
                backgroundBitmap.Dispose();
            }
            catch (Exception e)
            {
                app.m_logger.Log(Severity.Error, "SendWPFImage Error :  " + e.Data);
            }
            return ms;
        }

        /// <summary>
        /// Returns the oldest queued stream itself, not a copy, or null when the queue is empty.
        /// With two or more queued, it removes that stream so the next call moves on, and resets
        /// sendIndex. With exactly one queued, it leaves it in place to be resent every tick and
        /// only advances sendIndex. For example, with [A, B] it returns A and leaves [B]; every
        /// later call returns B.
        /// </summary>
        private static MemoryStream GetCanvasStream()
        {
            int driveWidth = DRIVER_RESOLUTION * 16 / 9;
            int driveHeight = DRIVER_RESOLUTION;
            int width = driveWidth;
            int height = driveHeight;
            byte[] filesImage = null;
            MemoryStream ms = null;
            App app = (App)Application.Current;
            try
            {
                var backgroundStream = Backgrounds.FirstOrDefault();
                if (backgroundStream != null)
                {
                    int cnt = Backgrounds.Count;
                    if (cnt >= 2)
                    {
                        Backgrounds.Remove(backgroundStream);
                        sendIndex = 0;
                    }
                    else if (cnt == 1)
                    {
                        sendIndex++;
                        if (sendIndex >= sendCount)
                        {
                            sendIndex = 0;
                        }
                    }
                    ms = backgroundStream;
                }
            }
            catch (Exception e)
            {
                app.m_logger.Log(Severity.Error, "SendWPFImage Error :  " + e.Data);
            }
            return ms;
        }

        /// <summary>
        /// Does nothing if already started. Otherwise it sets both flags, queues a first canvas
        /// image in canvas mode, and starts the loop on a pool task, returning at once.
        /// </summary>
        public static void StartCanvas()
        {
            if (Started)
                return;

            Started = true;
            canPushImage = true;

            App app = (App)Application.Current;
            DrawingVisual visual = new DrawingVisual();
            int sleep = 10;

            if (Global.DriveringType == 1) 
                PPCanvasHelper.UpdateVisualImage();

            Task.Factory.StartNew(() =>
            {
                try
                {
                    while (Started)
                    {
                        // While the driver is not running, the loop checks again every 2 seconds
                        // and builds no frames.
                        bool bPlugIn = shareMemoryHelper.IsDriverStarted();
                        if (!bPlugIn)
                        {
                            Thread.Sleep(2000);
                            continue;
                        }
                        lock (objLock)
                        {
                            if (Launcher.Studio.Common.Global.currentSceneList == null)
                            {
                                // This sleep happens while objLock is held, and the continue skips
                                // the sleep at the end of the loop.
                                Thread.Sleep(100);
                                continue;
                            }

                            byte[] buffer = new byte[BUFFERSIZE];
                            BackgroundType backgroundType = getCurrentType();
                            string background = GetCurrentBackground();

                            bool drawingCanvas = true;
                            if (Global.DriveringType == 1)
                            {
                                if (Launcher.Studio.Common.Global.currentSceneList != null && Launcher.Studio.Common.Global.currentSceneList.SelectedScene != null)
                                {

                                    // Canvas mode sends no background path; the background arrives
                                    // as canvas image bytes instead.
                                    background = "";
                                    // With shared screen or video, every tick asks the UI
                                    // dispatcher, at SystemIdle priority, to queue a fresh canvas
                                    // render, and the loop slows to 120 ms. Otherwise it runs
                                    // every 26 ms.
                                    if (RecordingDatasManager.HasShareOrVideo)
                                    {
                                        Task.Factory.StartNew(() =>
                                        {
                                            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.SystemIdle, new Action(() =>
                                            {
                                                // refresh visual everytime
                                                PPCanvasHelper.UpdateVisualImage();

                                            }));
                                        });
                                        sleep = 4 * 30;
                                    }
                                    else
                                    {
                                        sleep = 26;
                                    }

                                    MemoryStream canvasStream = GetCanvasStream();

                                    byte[] canvasBytes = new byte[1];
                                    if (canvasStream != null)
                                    {
                                        canvasBytes = canvasStream.ToArray();
                                    }

                                    buffer = Global.PersonaBytes;
                                    // Without a container, canvas mode falls through to a plain
                                    // SendMessage with Action 0 below.
                                    if (RecordingDatasManager.container == null)
                                    {
                                        drawingCanvas = false;
                                    }
                                    else
                                    {
                                        SendMessageForCanvas(buffer, canvasBytes);
                                        // PersonaBytes is set back to PersonaBytesBak after every
                                        // send. The continue below skips the shared reset and
                                        // sleep because both are done here.
                                        Global.PersonaBytes = Global.PersonaBytesBak;

                                        Thread.Sleep(sleep);
                                        continue;
                                    }
                                }
                                else
                                {
                                    drawingCanvas = false;
                                }
                            }
                            else
                            {
                                buffer = Global.PersonaBytes;
                                sleep = 26;
                            }
                            if (drawingCanvas)
                            {
                                // drawingCanvas reaches this point still true only when
                                // DriveringType is not 1, so the Action sent equals that mode
                                // value.
                                SendMessage(buffer, background, Global.DriveringType);
                            }
                            else
                            {
                                SendMessage(buffer, background, 0);
                            }

                            Global.PersonaBytes = Global.PersonaBytesBak;
                        }
                        // sleep keeps its last value across ticks. It starts at 10 and is changed
                        // only by the mode branches to 26 or 120.
                        Thread.Sleep(sleep);
                    }
                }
                catch (Exception e)
                {
                    app.m_logger.Log(Severity.Error, "SendWPFImage Error :  " + e.Data);
                }
            });
        }

        /// <summary>
        /// Clearing Started lets the loop end after its current tick. After 100 ms a blank
        /// 3,686,400-byte frame with Action 0 is sent, and only then is pushing disabled.
        /// SendMessage checks canPushImage, so reversing these two steps would stop the blank frame
        /// from being sent.
        /// </summary>
        public static void StopCanvas()
        {
            if (Started)
            {
                Started = false;
                Task.Factory.StartNew(() =>
                {
                    Thread.Sleep(100);
                    SendMessage(new byte[BUFFERSIZE], "", 0);
                    canPushImage = false;
                });
            }
        }

        /// <summary>
        /// The blank frame is written only if pushing is still enabled, and it must go out before
        /// the shared memory is released.
        /// </summary>
        public static void Dispose()
        {
            SendMessage(new byte[BUFFERSIZE], "", 0);
            shareMemoryHelper.Dispose();
        }

        /// <summary>
        /// Returns Canvas only when the resolved file's name is exactly "bg0_canvas.png"
        /// (case-sensitive). This covers the default path and any configured file with that name.
        /// </summary>
        public static BackgroundType getCurrentType()
        {
            string background = GetCurrentBackground();
            FileInfo fileInfo = new FileInfo(background);
            if (fileInfo.Name == "bg0_canvas.png")
            {
                return BackgroundType.Canvas;
            }
            else
                return BackgroundType.BgImage;
        } 

        /// <summary>
        /// get current background
        /// </summary>
        /// <returns></returns>
        private static string GetCurrentBackground()
        {
            // The default is DriverBackground\bg0_canvas.png under the application base directory.
            // A configured BackgroundImg replaces it only if it is non-blank and the file exists.
            string tempBg = String.Format("{0}DriverBackground\\bg0_canvas.png", AppDomain.CurrentDomain.BaseDirectory);
            string bgPath = Settings.Default.BackgroundImg;
            if (!string.IsNullOrWhiteSpace(bgPath) && File.Exists(bgPath))
            {
                tempBg = bgPath;
            }
            return tempBg;
        }

        /// <summary>
        /// check show persona
        /// </summary>
        /// <returns></returns>
        private static bool IsShowPersonaOn()
        {
            // True only when a scene is current, that scene has ShowPersona set, and
            // Global.IsUECaptured returns true.
            return Global.currentScene != null
                && (Global.currentScene.ShowPersona
                    && Global.IsUECaptured());
        }
    }
}
