/*
 * Serializes camera start and stop requests onto one background worker thread and blocks each
 * caller until the worker reports a result. A public call takes the static lock, writes the
 * requested action and its parameters into shared static fields, and then waits on a running flag.
 * The worker, polling every 300 ms, clears that flag after it has called the controller. Before a
 * start request, a graphics adapter and cache folder check may show a loading window on the UI
 * thread, which is closed once the action finishes. A failed start stops later starts from doing
 * that check.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using Microsoft.WindowsAPICodePack.Shell;
using System.Windows.Controls;
using System.Windows;
using Microsoft.WindowsAPICodePack.Shell.PropertySystem;
using psy;
using System.IO;

namespace Launcher.Studio.Common
{
    public class CameraManager
    {
        /// <summary>
        /// Held by every start and stop call for its whole run, so only one request at a time
        /// writes the shared action fields and waits on the worker.
        /// </summary>
        private static object locker = new object();
        private static Thread cameraThread = null;

        private static WLiveController wliveController = null;

        /// <summary>
        /// Outcome of the last action the worker ran. Start callers return it, and a false value
        /// forces the worker to run the next request even when it repeats the last one.
        /// </summary>
        private static bool cameraActionResult = false;
        /// <summary>
        /// Handshake flag: the waiting caller sets it, and the worker clears it after it handles or
        /// skips the request, or after an exception.
        /// </summary>
        private static bool cameraActionRunning = false;

        private static EnumCameraActionType cameraActionType = EnumCameraActionType.None;
        private static string cameraName;
        private static int cameraWidth;
        private static int cameraHeight;

        /// <summary>
        /// Parameters of the last request the worker dispatched, compared with the current ones so
        /// that a repeat of a request that already succeeded can be skipped.
        /// </summary>
        private static EnumCameraActionType previousCameraActionType = EnumCameraActionType.None;
        private static string previousCameraName;
        private static int previousCameraWidth;
        private static int previousCameraHeight;

        /// <summary>
        /// Mirrors the result of the last action the worker actually ran; StopCamera also sets it
        /// to false after its wait.
        /// </summary>
        public static bool HasCameraRunning = false;

        private static Launcher.Studio.Views.InitializePsySegCacheView initializePsySegCacheView = null;

        /// <summary>
        /// Root folder whose cache subfolder is examined to decide whether the loading window is
        /// needed.
        /// </summary>
        public static string PsySegCacheDir = "C:\\Windows\\Temp\\ov_cache_presenter";
        /// <summary>
        /// When true, start requests skip the adapter and cache check and the loading window. This
        /// class only ever sets it to true, after a failed start.
        /// </summary>
        public static bool IsNoShowLoadingWinForOpenVino = false;

        /// <summary>
        /// Starting the worker here means it exists before the first public call can post a
        /// request.
        /// </summary>
        static CameraManager()
        {
            InitCameraThread();
        }

        private static void InitCameraThread()
        {
            cameraThread = new Thread(() =>
            {
                Global.LogInfo("Camera action thread is running now.");
                // Runs for the life of the process; being a background thread, it does not keep
                // the process alive on exit.
                while (true)
                {
                    Thread.Sleep(300);

                    try
                    {
                        // A request is handled only once a controller has been stored, which every
                        // public call does before it waits.
                        if (wliveController != null)
                        {
                            if (cameraActionRunning)
                            {
                                // Repeat suppression: the controller is called only if the last
                                // action failed or the action type, name, width or height changed.
                                // For example, after a successful start at 1280x720 with some
                                // name, an identical call skips the controller and returns the
                                // stored true. After a failed start, the same call runs again.
                                if (!cameraActionResult ||
                                    cameraActionType != previousCameraActionType ||
                                    cameraName != previousCameraName ||
                                    cameraWidth != previousCameraWidth ||
                                    cameraHeight != previousCameraHeight)
                                {
                                    // The new parameters are recorded before the action runs. If
                                    // the action throws, the false result set in the catch still
                                    // forces the same request to run again next time.
                                    previousCameraActionType = cameraActionType;
                                    previousCameraName = cameraName;
                                    previousCameraWidth = cameraWidth;
                                    previousCameraHeight = cameraHeight;

                                    switch (cameraActionType)
                                    {
                                        // This action passes whatever name and size earlier calls
                                        // left in the shared fields, which are null and 0 before
                                        // any named or sized start.
                                        case EnumCameraActionType.StartCameraByNone:
                                            cameraActionResult = wliveController.StartCamera(cameraName, cameraWidth, cameraHeight);
                                            break;
                                        // A stop always counts as a success, so a repeated stop
                                        // with unchanged fields is skipped.
                                        case EnumCameraActionType.StopCamera:
                                            wliveController.StopCamera();
                                            cameraActionResult = true;
                                            break;
                                        case EnumCameraActionType.StartCameraByName:
                                            cameraActionResult = wliveController.StartCamera(cameraName);
                                            break;
                                        case EnumCameraActionType.StartCameraByNameAndSize:
                                            cameraActionResult = wliveController.StartCamera(cameraName, cameraWidth, cameraHeight);
                                            break;
                                    }
                                    HasCameraRunning = cameraActionResult;
                                }
                                // Cleared whether or not the controller was called, which releases
                                // the waiting caller.
                                cameraActionRunning = false;
                            }
                        }
                    }
                    catch (Exception error)
                    {
                        // Clearing the flag here keeps the caller from waiting forever when the
                        // controller throws, and the caller returns the false result.
                        Global.LogError("cameraAction error: " + error);
                        cameraActionResult = false;
                        cameraActionRunning = false;
                    }

                }
            })
            { IsBackground = true };

            cameraThread.Start();
        }

        /// <summary>
        /// Hands the current request to the worker and blocks the calling thread, polling every 200
        /// ms, until the worker clears the flag. The caller must hold locker and must have written
        /// the request fields first.
        /// </summary>
        private static void WaitCameraActionResult()
        {
            // The flag is set before the adapter and cache check, so the worker may already be
            // starting the camera while that check and the window run.
            cameraActionRunning = true;
            bool needToClosePsyCacheWin = false;
            if (!IsNoShowLoadingWinForOpenVino)
            {
                if (cameraActionType == EnumCameraActionType.StartCameraByNone ||
                        cameraActionType == EnumCameraActionType.StartCameraByName ||
                        cameraActionType == EnumCameraActionType.StartCameraByNameAndSize)
                {
                    needToClosePsyCacheWin = InitializeOpenVino();
                }
            }

            while (cameraActionRunning)
            {
                Thread.Sleep(200);
            }

            // The loading window is created by a separate task, so this task polls every 100 ms
            // until that reference appears, then closes the window on the UI thread and clears the
            // reference.
            if (needToClosePsyCacheWin)
            {
                Task.Factory.StartNew(() => 
                {
                    while(true)
                    {
                        if (initializePsySegCacheView != null)
                        {
                            Thread.Sleep(100);
                            System.Windows.Application.Current.Dispatcher.Invoke(() =>
                            {
                                initializePsySegCacheView.Close();
                            });
                            initializePsySegCacheView = null;
                            break;
                        }
                        else
                        {
                            Thread.Sleep(100);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Starts the camera with no explicit name or size and returns the worker's result. A null
        /// controller returns false without touching the shared fields.
        /// </summary>
        public static bool StartCamera(WLiveController liveController)
        {
            lock (locker)
            {
                try
                {
                    if (liveController != null)
                    {
                        Global.LogInfo("CameraManager StartCamera() Start...");
                        wliveController = liveController;
                        cameraActionType = EnumCameraActionType.StartCameraByNone;
                        WaitCameraActionResult();

                        Global.LogInfo("CameraManager StartCamera() End...");
                        // A failed start turns off the loading window for every later start
                        // request.
                        if (!cameraActionResult)
                            IsNoShowLoadingWinForOpenVino = true;
                        return cameraActionResult;
                    }
                }
                catch (Exception error)
                {
                    Global.LogError("CameraManager StartCamera() error: " + error);
                }
            }
            return false;
        }

        /// <summary>
        /// Returns false at once for a null or empty name, before taking the lock; otherwise it
        /// stores the name and size and waits for the worker.
        /// </summary>
        public static bool StartCamera(WLiveController liveController, string liveCameraName, int width, int height)
        {
            if(string.IsNullOrEmpty(liveCameraName))
            {
                return false;
            }
            lock (locker)
            {
                try
                {
                    if (liveController != null)
                    {
                        Global.LogInfo(String.Format("CameraManager StartCamera({0}, {1}, {2}) Start...", liveCameraName, width, height));
                        wliveController = liveController;
                        cameraActionType = EnumCameraActionType.StartCameraByNameAndSize;
                        cameraName = liveCameraName;
                        cameraWidth = width;
                        cameraHeight = height;

                        WaitCameraActionResult();
                        Global.LogInfo(String.Format("CameraManager StartCamera({0}, {1}, {2}) End...", liveCameraName, width, height));
                        if (!cameraActionResult)
                            IsNoShowLoadingWinForOpenVino = true;
                        return cameraActionResult;
                    }
                }
                catch (Exception error)
                {
                    Global.LogError(String.Format("CameraManager StartCamera({0}, {1}, {2}) error: {3}", liveCameraName, width, height, error));
                }
            }
            return false;
        }

        /// <summary>
        /// Works like the sized overload but leaves the stored width and height as they were; the
        /// worker calls the controller's name-only start.
        /// </summary>
        public static bool StartCamera(WLiveController liveController, string liveCameraName)
        {
            if (string.IsNullOrEmpty(liveCameraName))
            {
                return false;
            }
            lock (locker)
            {
                try
                {
                    if (liveController != null)
                    {
                        Global.LogInfo("CameraManager StartCamera(" + liveCameraName + ") Start...");
                        wliveController = liveController;
                        cameraActionType = EnumCameraActionType.StartCameraByName;
                        cameraName = liveCameraName;
                        WaitCameraActionResult();
                        Global.LogInfo("CameraManager StartCamera(" + liveCameraName + ") End...");
                        if (!cameraActionResult)
                            IsNoShowLoadingWinForOpenVino = true;
                        return cameraActionResult;
                    }
                }
                catch (Exception error)
                {
                    Global.LogError(String.Format("CameraManager StartCamera({0}) error: {1}", liveCameraName, error));
                }
            }
            return false;
        }

        /// <summary>
        /// Requests a stop and waits for it. A null controller does nothing, and exceptions are
        /// logged and swallowed.
        /// </summary>
        public static void StopCamera(WLiveController liveController)
        {
            lock (locker)
            {
                try
                {
                    if (liveController != null)
                    {
                        Global.LogInfo("CameraManager StopCamera() Start...");
                        wliveController = liveController;
                        cameraActionType = EnumCameraActionType.StopCamera;
                        WaitCameraActionResult();
                        // Set after the wait whatever the outcome, even when the worker skipped a
                        // repeated stop.
                        HasCameraRunning = false;
                        Global.LogInfo("CameraManager StopCamera() End...");
                    }
                }
                catch (Exception error)
                {
                    Global.LogError("CameraManager StopCamera() error: " + error);
                }
            }
        }

        /// <summary>
        /// Queries WMI for video controllers and considers only those whose Status contains "ok".
        /// The result is false as soon as any name contains one of two excluded vendor strings.
        /// Otherwise it is true only if at least one name contains the accepted vendor string. No
        /// controllers, or only unrecognized names, give false. On an exception, the value found so
        /// far is returned.
        /// </summary>
        public static bool IsNeedToSetOpenVinoCacheDir()
        {
            bool result = false;
            try
            {
                using (System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher("select * from Win32_VideoController"))
                {
                    foreach (System.Management.ManagementObject mo in searcher.Get())
                    {
                        if (mo["Status"] != null && mo["Status"].ToString().ToLower().Contains("ok"))
                        {
                            if (mo["Name"] != null)
                            {
                                string name = mo["Name"].ToString().ToLower();
                                Global.LogInfo("Detect GPU for openvino: " + name);
                                if (name.Contains("nvidia") || name.Contains("radeon"))
                                {
                                    result = false;
                                    Global.LogInfo("Detect GPU for openvino: not only intel GPU");
                                    break;
                                }
                                else if (name.Contains("intel"))
                                {
                                    result = true;
                                    Global.LogInfo("Detect GPU for openvino: detected intel gpu");
                                }
                                else
                                {
                                    Global.LogInfo("Detect GPU for openvino: cannot idenify GPU");
                                }
                            }
                        }
                    }
                }

                if (result == true)
                {
                    Global.LogInfo("Detect GPU for openvino: Only intel GPU");
                }

            }
            catch (Exception ex)
            {
                Global.LogError("Detect GPU for openvino: " + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Returns true only when the adapter check passes and the cache subfolder is missing or
        /// holds fewer than two subdirectories. For example, one subdirectory gives 1 &lt; 2, so
        /// initialization is needed. Errors give false.
        /// </summary>
        public static bool IsNeedInitializeOpenVino()
        {
            bool result = false;
            try
            {
                if(IsNeedToSetOpenVinoCacheDir())
                {
                    Global.LogInfo("Detect GPU for openvino: Only intel GPU");
                    if (!Directory.Exists(PsySegCacheDir + "\\ov_cache"))
                    {
                        result = true;
                        Global.LogInfo("Detect GPU for openvino: OPENVINO_CACHE_PATH not existing -> init");
                    }
                    else
                    {
                        string[] directories = Directory.GetDirectories(PsySegCacheDir + "\\ov_cache");
                        if (directories.Count() < 2)
                        {
                            result = true;
                            Global.LogInfo("Detect GPU for openvino: OPENVINO_CACHE_PATH not contain cache -> init");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Global.LogError("Detect GPU for openvino: " + ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Returns the decision at once. When it is true, a background task creates and shows the
        /// window on the UI thread, so the window may appear only after this method returns.
        /// </summary>
        private static bool InitializeOpenVino()
        {
            bool result = IsNeedInitializeOpenVino();
            if (result)
            {
                Task.Factory.StartNew(() =>
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                    {
                        initializePsySegCacheView = new Launcher.Studio.Views.InitializePsySegCacheView();
                        initializePsySegCacheView.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                        initializePsySegCacheView.Topmost = true;
                        initializePsySegCacheView.Show();
                    }));
                });
            }
            return result;
        }
    }
}
