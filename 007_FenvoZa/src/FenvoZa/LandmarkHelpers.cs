/*
 * Reads face, hand, pupil and pose landmarks that another process writes into a named
 * memory-mapped region, and holds the index tables used to draw them. The constructor runs
 * Initialize. Initialize picks the region name from SharedLandmarkMemNames by AppMode, opens the
 * existing mapping and a view over it, then runs the supplied callback through OpenLandMark. After
 * that, each GetLandmark call copies the start of the view into one reused byte buffer and
 * marshals it into a LandmarkSharedMemoryData value. The struct's field order and sizes must
 * therefore match the bytes in the region.
 */
using System;
using System.Collections.Generic;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using System.Windows.Media;

namespace FenvoZa
{
    public class LandmarkHelpers
    {
        public const int nHandPosPoints = 2;

        /// <summary>
        /// The struct has no StructLayout attribute, so it uses sequential layout, each bool
        /// marshals as a four-byte Win32 BOOL and each array is inlined at its SizeConst.
        /// Marshal.SizeOf then gives 698 floats and 5 bools: 698*4 + 5*4 = 2812 bytes, with no
        /// padding, since every field is four bytes wide. Reordering, resizing or adding a field
        /// moves every later field in the bytes that are read.
        /// </summary>
        public struct LandmarkSharedMemoryData
        {
            public const int nPoints = 68;
            public const int nHandLandmarkPoints = 21;
            public const int nFace3DLandmarkPoint = 70;
            public const int nFace3DPupilLandmarkPoint = 2;
            public const int nPoseLandmarkPoints = 37;



            [MarshalAs(UnmanagedType.ByValArray, SizeConst = nPoints * 3)]
            public float[] landmarks; // 68x3: x, y, visibility

            public bool hasLeftHand;
            public bool hasRightHand;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = nHandPosPoints)]
            public float[] leftHandPos; // { x, y }
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = nHandPosPoints)]
            public float[] rightHandPos; // { x, y }
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = nHandLandmarkPoints * 3)]
            public float[] leftHandLandmarks; // 3x21: x, y, visibility
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = nHandLandmarkPoints * 3)]
            public float[] rightHandLandmarks; // 3x21: x, y, visibility
            public bool hasPupil;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = nFace3DLandmarkPoint * 3)]
            public float[] nFace3DLandmark; // 70x3: x, y, z
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = nFace3DPupilLandmarkPoint * 3)]
            public float[] nFace3DPupilLandmark; // 2x3: x, y, z
            public bool hasPose;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = nPoseLandmarkPoints * 4)]
            public float[] poseLandmarks; // 37x4: x, y, z, visibility
            public bool enableTracking;
        }


        /// <summary>
        /// These are indices into nFace3DLandmark, not into the 68-point array, and the eye drawing
        /// loops over them. Each list holds the matching rightmost and leftmost index below; the
        /// eye line's ends start at the origin and are set only when those indices come up.
        /// </summary>
        public static readonly List<int> left_eye_idxs = new List<int> { 36, 37, 38, 39, 40, 41 };
        public static readonly List<int> right_eye_idxs = new List<int> { 42, 43, 44, 45, 46, 47 };
        public static int left_eye_rightmost = 36;
        public static int right_eye_rightmost = 42;
        public static int left_eye_leftmost = 39;
        public static int right_eye_leftmost = 45;
        /// <summary>
        /// Each value pairs a shared-memory name (first item) with a mutex name (second item), and
        /// Initialize reads only the first item. Sended maps to the same pair as Presenter.
        /// </summary>
        public static Dictionary<AppMode, (string chromacam, string presenter)> SharedLandmarkMemNames = new Dictionary<AppMode, (string chromacam, string presenter)>
        {
            {
                AppMode.ChromaCam,
                (
                    Chromacam.TELMERIO_LMBUF_SHAREDMEMORY_NAME,
                    Chromacam.TELMERIO_LMBUF_MUTEX_PROTECT_SM_NAME
                )
            },
            {
                AppMode.Presenter,
                (
                    Presenter.TELMERIO_LMBUF_SHAREDMEMORY_NAME,
                    Presenter.TELMERIO_LMBUF_MUTEX_PROTECT_SM_NAME
                )
            },
            {
                AppMode.Sended,
                (
                    Presenter.TELMERIO_LMBUF_SHAREDMEMORY_NAME,
                    Presenter.TELMERIO_LMBUF_MUTEX_PROTECT_SM_NAME
                )
            },
        };
        public static readonly float pose_threshold = 0.5f;
        /// <summary>
        /// Each entry joins two pose point indices, read at idx*4 in poseLandmarks, with the brush
        /// for their line; every index here is below 37. Index 11 appears in three entries, so it
        /// can get three dots.
        /// </summary>
        public static readonly List<(int, int, Brush)> pose_connections = new List<(int, int, Brush)>
    {
        (11, 12, Brushes.Green),
        (11, 13, Brushes.Green),
        (13, 15, Brushes.Green),
        (12, 14, Brushes.Green),
        (14, 16, Brushes.Green),
        (11, 23, Brushes.Green),
        (12, 24, Brushes.Green),
        (23, 24, Brushes.Green),
        (23, 25, Brushes.Green),
        (25, 27, Brushes.Green),
        (27, 29, Brushes.Blue),
        (27, 31, Brushes.Blue),
        (29, 31, Brushes.Blue),
        (24, 26, Brushes.Green),
        (26, 28, Brushes.Green),
        (28, 30, Brushes.Blue),
        (28, 32, Brushes.Blue),
        (30, 32, Brushes.Blue)
    };

        private MemoryMappedFile _hLandmarkBuff;
        private MemoryMappedViewAccessor _hLandmarkBufViewProcessor;
        private IntPtr _hTurnOnLandMarkEvent = IntPtr.Zero;
        private IntPtr _hTurnOffLandMarkEvent = IntPtr.Zero;
        private byte[] _buffer;

        private Action _sharedLandmarksInvoke;

        /// <summary>
        /// Set only after the mapping, the view and the callback have all run, so GetLandmark may
        /// be used once IsInitialize returns true.
        /// </summary>
        private bool _isInitialized = false;

        public LandmarkHelpers(AppMode appMode, Action sharedLandmarksInvoke)
        {
            Initialize(appMode, sharedLandmarksInvoke);
        }

        /// <summary>
        /// Once it has succeeded, later calls do nothing. If the mode has no entry or its name is
        /// blank, it returns without setting the flag, so a later call can try again. If no mapping
        /// has that name, OpenExisting throws FileNotFoundException, which passes out through the
        /// constructor.
        /// </summary>
        public void Initialize(AppMode appMode, Action sharedLandmarksInvoke)
        {
            if (_isInitialized)
            {
                return; // Prevent reinitialization
            }

            _hTurnOnLandMarkEvent = IntPtr.Zero;
            _hTurnOffLandMarkEvent = IntPtr.Zero;

            _sharedLandmarksInvoke = sharedLandmarksInvoke;

            string memoryName = string.Empty;
            if (SharedLandmarkMemNames.ContainsKey(appMode))
            {
                memoryName = SharedLandmarkMemNames[appMode].chromacam;
            }

            if (string.IsNullOrWhiteSpace(memoryName))
            {
                return;
            }

            int size = Marshal.SizeOf(typeof(LandmarkSharedMemoryData));
            _buffer = new byte[size];

            _hLandmarkBuff = MemoryMappedFile.OpenExisting(memoryName);
            _hLandmarkBufViewProcessor = _hLandmarkBuff.CreateViewAccessor();

            OpenLandMark();

            _isInitialized = true; // Set the initialized flag
        }

        /// <summary>
        /// Pins the array so its address cannot move while Marshal.PtrToStructure fills a new T
        /// from it. The array must be non-empty, since bytes[0] throws otherwise, and must hold at
        /// least Marshal.SizeOf(T) bytes.
        /// </summary>
        public T ByteArrayToStructure<T>(byte[] bytes) where T : struct
        {
            unsafe
            {
                fixed (byte* ptr = &bytes[0])
                {
                    return (T)Marshal.PtrToStructure((IntPtr)ptr, typeof(T));
                }
            }
        }

        /// <summary>
        /// Needs a successful Initialize, because the view is null before that. If the view cannot
        /// be read, it returns a default struct with every flag false and every array null; the
        /// drawing code turns this into an empty frame, since each of its array reads sits behind a
        /// flag.
        /// </summary>
        public LandmarkSharedMemoryData GetLandmark()
        {
            unsafe
            {
                if (_hLandmarkBufViewProcessor.CanRead)
                {
                    // Get address
                    byte* pBuffProcessor = null;
                    _hLandmarkBufViewProcessor.SafeMemoryMappedViewHandle.AcquirePointer(ref pBuffProcessor);
                    Marshal.Copy((IntPtr)pBuffProcessor, _buffer, 0, _buffer.Length);
                    _hLandmarkBufViewProcessor.SafeMemoryMappedViewHandle.ReleasePointer();

                    return ByteArrayToStructure<LandmarkSharedMemoryData>(_buffer);
                }

                return new LandmarkSharedMemoryData { };
            }
        }

        public void OpenLandMark()
        {
            _sharedLandmarksInvoke?.Invoke();
        }

        public void CloseLandMark()
        {
            _sharedLandmarksInvoke?.Invoke();
        }

        public bool IsInitialize()
        {
            return _isInitialized;
        }
    }

    /// <summary>
    /// The Global\ prefix puts these names in the kernel's global namespace, which all sessions
    /// share; the Local\ names in Presenter belong to the current session only.
    /// </summary>
    public class Chromacam
    {
        // For Chromacam UWP
        public const string TELMERIO_LMBUF_SHAREDMEMORY_NAME = @"Global\TELMERIO_LMBUF_SM_F9278066-5A9D-4510-9D6D-DC9DA4915A62";
        public const string TELMERIO_LMBUF_MUTEX_PROTECT_SM_NAME = @"Global\TELMERIO_LMBUF_MTSM_153705D7-5F4E-4B13-899C-261A2C659308";
    }

    public class Presenter
    {
        // For Presenter
        public const string TELMERIO_LMBUF_SHAREDMEMORY_NAME = @"Local\TELMERIO_LMBUF_SM_A0807E1E-A2C9-4E35-ABC7-258322670A89";
        public const string TELMERIO_LMBUF_MUTEX_PROTECT_SM_NAME = @"Local\TELMERIO_LMBUF_MTSM_1B9CB58B-1ECB-43F3-A70D-C67804550BEF";
    }
}
