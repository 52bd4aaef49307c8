// Stand-in for the NuvixaLive engine's recording/streaming/subtitle/mic members the Launcher uses: no broadcast server, no encoder; microphones as winmm lists them.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace NuvixaLive
{
    public enum PState
    {
        STOPPED,
        RECORDING
    }

#pragma warning disable CS0067 // signals of a server, encoder or disk watcher this stand-in does not have
    public partial class NuvixaLiveController
    {
        public event Action<int> SignalUploadProgress;
        public event Action SignalUploadSuccess;
        public event Action SignalSaveSuccess;
        public event Action<string> SignalUploadError;
        public event Action SignalDesktopOverlayOpen;
        public event Action<string> SignalSubtilesHasValue;
        public event Action<int> SignalUpdateRecordingTime;
        public event Action<bool> SignalNoDiskSpaceError;
        public event Action<string> SignalRecordError;
        public event Action<string> SignalAudioInputError;
        public event Action SignalLowDiskWarning;
        public event Action SignalDummyWarning;
        public event Action SignalDummyFatalError;
        public event Action SignalStopEvent;
        public event Action SignalUpdateMicList;
#pragma warning restore CS0067

        public bool mUeConnected;
        public int mUeFps;

        private PState m_state = PState.STOPPED;
        private Timer m_recordTimer;
        private int m_recordingSeconds;

        public NuvixaLiveController()
        {
            GetDefaultMic(ref m_currentMic);
        }

        public PState getState()
        {
            return m_state;
        }

        public bool IsRecording()
        {
            return m_state == PState.RECORDING;
        }

        // true from a broadcast's start until Stop (the error handlers stop it)
        public bool IsBroadcasting()
        {
            return m_broadcasting;
        }

        // no broadcast server: the attempt's error, which the StartBroadcastAnimation that follows does not repeat
        public void PrepareToBroadcast()
        {
            BroadcastError();
            m_attemptReported = true;
        }

        // starts a take: the recording time is signalled every second until Stop
        public bool PrepareToRecord(bool desktop, int left, int top, int width, int height)
        {
            Stop(true);
            m_recordingSeconds = 0;
            m_state = PState.RECORDING;
            m_recordTimer = new Timer(_ =>
            {
                int seconds = Interlocked.Increment(ref m_recordingSeconds);
                Raise(() => SignalUpdateRecordingTime?.Invoke(seconds));
            }, null, 1000, 1000);
            return true;
        }

        public void Stop(bool networkAvailable)
        {
            m_recordTimer?.Dispose();
            m_recordTimer = null;
            m_state = PState.STOPPED;
            m_broadcasting = false;
        }

        public void Cleanup()
        {
            Stop(false);
        }

        public void SetCameraName(string name)
        {
        }

        public void setUE_FPS(int totalFps, int fps)
        {
        }

        public void GetCameraResolCaps(string cameraName, ref List<string> resolutions)
        {
            resolutions.AddRange(new[] { "640x360", "640x480", "1280x720" });
        }

        // no hardware encoder
        public uint GetVideoEncoderType()
        {
            return 0;
        }

        // no speech recognizer: no subtitles come
        public void EnableSubtitles(bool enable)
        {
        }

        public void TriggerMicLongPause()
        {
            Raise(() => SignalAudioInputError?.Invoke("The microphone stopped sending sound."));
        }

        public void TriggerMicManyShortPause()
        {
            Raise(() => SignalAudioInputError?.Invoke("The microphone keeps dropping out."));
        }

        public void GetMicNames(ref List<string> micNames)
        {
            micNames.Clear();
            try
            {
                uint count = waveInGetNumDevs();
                for (uint i = 0; i < count; i++)
                {
                    WAVEINCAPS caps = new WAVEINCAPS();
                    if (waveInGetDevCaps(new UIntPtr(i), ref caps, (uint)Marshal.SizeOf(typeof(WAVEINCAPS))) == 0)
                    {
                        micNames.Add(caps.szPname);
                    }
                }
            }
            catch (DllNotFoundException)
            {
            }
        }

        public bool GetDefaultMic(ref string micName)
        {
            List<string> names = new List<string>();
            GetMicNames(ref names);
            if (names.Count == 0)
            {
                return false;
            }
            micName = names[0];
            return true;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct WAVEINCAPS
        {
            public ushort wMid;
            public ushort wPid;
            public uint vDriverVersion;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szPname;
            public uint dwFormats;
            public ushort wChannels;
            public ushort wReserved1;
        }

        [DllImport("winmm.dll")]
        private static extern uint waveInGetNumDevs();

        [DllImport("winmm.dll", CharSet = CharSet.Auto)]
        private static extern uint waveInGetDevCaps(UIntPtr uDeviceID, ref WAVEINCAPS pwic, uint cbwic);
    }
}
