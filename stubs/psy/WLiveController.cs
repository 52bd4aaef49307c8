// Stand-in for psy.WLiveController (the maker's native camera/segmentation/avatar engine): one stand-in camera that delivers blank BGRA frames.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace psy
{
    public class WLiveController
    {
        public const string StandInCameraName = "Stand-in Camera";

        // name FenvoZa.Presenter.TELMERIO_LMBUF_SHAREDMEMORY_NAME, which LandmarkHelpers opens (AppMode.Sended)
        private const string LANDMARK_SHAREDMEMORY_NAME = @"Local\TELMERIO_LMBUF_SM_A0807E1E-A2C9-4E35-ABC7-258322670A89";
        private const int LANDMARK_SHAREDMEMORY_SIZE = 4096;
        private const int FEEDBACK_FLAG_NO_USER = 0x0010;

        public event Action<BitmapSource> OnFrameReady;
        public event Action<long, int, int> OnDxFrameReady;
        public event Action<bool> OnCameraConnectedStateChanged;
        public event Action<bool> OnAvatarFrameReady;
        public event Action<int, float, float> OnUeFeedback;

        private readonly object m_lock = new object();
        private string m_cameraName = "";
        private int m_width = 1280;
        private int m_height = 720;
        private uint m_fps = 30;
        private volatile int m_generation;
        private volatile bool m_running;
        private volatile bool m_paused;
        private volatile bool m_dxRenderer;
        private volatile bool m_ueFeedback;
        private volatile bool m_checkingUE;
        private volatile bool m_captured;
        private volatile bool m_benchmarkCanceled;
        private long m_lastFrameTicks;
        private int m_framesCounted;
        private int m_framesLastSecond;
        private bool m_avatarEnabled;
        private MemoryMappedFile m_landmarkMemory;

        // a dump file (recorded camera session) is not played back: the stand-in camera is used
        public WLiveController(string dumpFilename)
        {
        }

        public void Init(AppType appType)
        {
        }

        public void SetPsySegCacheDir(string dir)
        {
        }

        public void SetDxRenderer(bool enable)
        {
            m_dxRenderer = enable;
        }

        #region cameras

        public void EnumerateCameras()
        {
            // the stand-in camera is the only camera, nothing to look up
        }

        public List<string> GetCameraNames()
        {
            return new List<string> { StandInCameraName };
        }

        public string GetCameraName()
        {
            return m_cameraName;
        }

        public int GetCameraErrorCode(int cameraFamily)
        {
            return 0;
        }

        public bool StartCamera(string cameraName)
        {
            return StartCamera(cameraName, m_width, m_height);
        }

        public bool StartCamera(string cameraName, int width, int height)
        {
            if (!string.IsNullOrEmpty(cameraName) && cameraName != StandInCameraName)
            {
                return false;
            }
            StopCamera();
            lock (m_lock)
            {
                if (width > 0 && height > 0)
                {
                    m_width = width;
                    m_height = height;
                }
                m_cameraName = StandInCameraName;
                m_captured = false;
                m_paused = false;
                m_running = true;
                m_lastFrameTicks = Stopwatch.GetTimestamp();
                int generation = ++m_generation;
                new Thread(() => CameraLoop(generation)) { IsBackground = true, Name = "Stand-in camera" }.Start();
            }
            OnCameraConnectedStateChanged?.Invoke(true);
            return true;
        }

        // the frame thread ends by itself (no join: its handlers may be waiting for the caller's thread)
        public void StopCamera()
        {
            lock (m_lock)
            {
                m_running = false;
                m_generation++;
            }
        }

        public void PauseCamera(bool pause)
        {
            m_paused = pause;
        }

        public bool IsRunning()
        {
            return m_running;
        }

        public bool IsConnected()
        {
            return m_running;
        }

        public bool IsCaptured()
        {
            return m_captured;
        }

        public bool SetResolution(int width, int height)
        {
            if (width <= 0 || height <= 0)
            {
                return false;
            }
            lock (m_lock)
            {
                m_width = width;
                m_height = height;
            }
            return true;
        }

        public void SetFPS(uint fps)
        {
            m_fps = fps;
        }

        public int FPS()
        {
            return (int)m_fps;
        }

        public int TotalFPS()
        {
            return m_framesLastSecond;
        }

        public bool HasAutoGainSupported()
        {
            return false;
        }

        public bool SetCameraAutoGain(bool enable)
        {
            return false;
        }

        public bool GetCameraAutoGain()
        {
            return false;
        }

        public int GetNumDeviceFrames10Sec()
        {
            m_benchmarkCanceled = false;
            Interlocked.Exchange(ref m_framesCounted, 0);
            for (int i = 0; i < 100 && !m_benchmarkCanceled; i++)
            {
                Thread.Sleep(100);
            }
            return Interlocked.Exchange(ref m_framesCounted, 0);
        }

        public void CancelBenchmark()
        {
            m_benchmarkCanceled = true;
        }

        public void SetCheckingUE(bool checking)
        {
            m_checkingUE = checking;
        }

        // false when the camera runs but has stopped delivering frames for 5 seconds
        public bool IsUEIsStillGood()
        {
            if (!m_checkingUE || !m_running || m_paused)
            {
                return true;
            }
            long elapsed = Stopwatch.GetTimestamp() - Interlocked.Read(ref m_lastFrameTicks);
            return elapsed < Stopwatch.Frequency * 5;
        }

        public void Reset()
        {
            StopCamera();
            m_avatarEnabled = false;
        }

        private void CameraLoop(int generation)
        {
            Stopwatch clock = Stopwatch.StartNew();
            long nextFrameMs = 0;
            long secondStartMs = 0;
            int framesThisSecond = 0;
            IntPtr dxBuffer = IntPtr.Zero;
            int dxBufferSize = 0;
            BitmapSource blankFrame = null;
            try
            {
                while (generation == m_generation)
                {
                    long now = clock.ElapsedMilliseconds;
                    if (now < nextFrameMs)
                    {
                        Thread.Sleep((int)Math.Min(nextFrameMs - now, 100));
                        continue;
                    }
                    nextFrameMs = now + 1000 / Math.Max(1, m_fps);
                    if (now - secondStartMs >= 1000)
                    {
                        m_framesLastSecond = framesThisSecond;
                        framesThisSecond = 0;
                        secondStartMs = now;
                        if (m_ueFeedback)
                        {
                            OnUeFeedback?.Invoke(FEEDBACK_FLAG_NO_USER, 0f, 0f);
                        }
                    }
                    if (m_paused)
                    {
                        continue;
                    }

                    int width;
                    int height;
                    lock (m_lock)
                    {
                        width = m_width;
                        height = m_height;
                    }
                    if (m_dxRenderer)
                    {
                        if (dxBufferSize != width * height * 4)
                        {
                            Marshal.FreeHGlobal(dxBuffer);
                            dxBufferSize = width * height * 4;
                            dxBuffer = Marshal.AllocHGlobal(dxBufferSize);
                            Marshal.Copy(new byte[dxBufferSize], 0, dxBuffer, dxBufferSize);
                        }
                        OnDxFrameReady?.Invoke(dxBuffer.ToInt64(), width, height);
                    }
                    else
                    {
                        if (blankFrame == null || blankFrame.PixelWidth != width || blankFrame.PixelHeight != height)
                        {
                            blankFrame = BitmapSource.Create(width, height, 96, 96, PixelFormats.Bgra32, null, new byte[width * height * 4], width * 4);
                            blankFrame.Freeze();
                        }
                        OnFrameReady?.Invoke(blankFrame);
                    }

                    framesThisSecond++;
                    Interlocked.Increment(ref m_framesCounted);
                    Interlocked.Exchange(ref m_lastFrameTicks, Stopwatch.GetTimestamp());
                    m_captured = true;
                    if (m_avatarEnabled)
                    {
                        OnAvatarFrameReady?.Invoke(true);
                    }
                }
            }
            finally
            {
                Marshal.FreeHGlobal(dxBuffer);
            }
        }

        #endregion

        #region effects, status and avatar settings: nothing to apply to a blank frame

        public void SetEffect(WEffect effect)
        {
        }

        public void SetMirror(bool mirror)
        {
        }

        public void SetAutoGE(bool enable)
        {
        }

        public void SetDisableChair(bool disable)
        {
        }

        public void ShowBackground(bool show)
        {
        }

        public void SetUeFeedback(bool enable)
        {
            m_ueFeedback = enable;
        }

        public void SetRecordingStatus(bool recording)
        {
        }

        #endregion

        #region avatar

        public void InitializeAvatarHelper()
        {
            CreateLandmarkMemory();
        }

        // the avatar program (Unity) is not part of this build: nothing to start
        public void RunUnityAvatarService()
        {
        }

        public void SetEnableAvatar(bool enable)
        {
            m_avatarEnabled = enable;
        }

        public bool IsAvatarEnabled()
        {
            return m_avatarEnabled;
        }

        public void SetAvatarModelPath(string path)
        {
        }

        public void TriggerAvatarCalibration()
        {
        }

        public void SetAnimationState(string state)
        {
        }

        public void SetDefaultIdleAnimation(string state)
        {
        }

        public void SetAvatarCameraPosition(double width, double height, double zoom)
        {
        }

        public void SetAvatarMouthSmoothing(double smoothing)
        {
        }

        public void SetAvatarEnableHandTracker(bool enable)
        {
        }

        public void SetAvatarLipSyncMicrophoneIndex(int index)
        {
        }

        public void SetAvatarEnableEyeTracker(bool enable)
        {
        }

        public void SetAvatarAdjustment(double width, double height, double zoom, double mouthSmoothing, int lipSyncMicIndex, bool handTracker, bool eyeTracker)
        {
        }

        public void SetSendAvatarDataToEditor()
        {
        }

        public void SetAvatarServiceBatchMode()
        {
        }

        // LandmarkHelpers calls it on open and on close; no face is ever found in a blank frame,
        // so the shared landmarks stay zero (no tracking)
        public void SetAvatarSharedLandmarks()
        {
            CreateLandmarkMemory();
        }

        private void CreateLandmarkMemory()
        {
            if (m_landmarkMemory == null)
            {
                m_landmarkMemory = MemoryMappedFile.CreateOrOpen(LANDMARK_SHAREDMEMORY_NAME, LANDMARK_SHAREDMEMORY_SIZE);
            }
        }

        #endregion
    }
}
