using Launcher.Properties;

using Launcher.Studio.Common;
using Newtonsoft.Json;
using psy;
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;


namespace Launcher.Manager
{
    public class ShareMemoryHelper
    {

        #region ldnR shared memory
        private MemoryMappedFile _hSharedMemMap;
        private MemoryMappedViewAccessor _hSharedMemMapViewProcessor;
        private Mutex _hSharedMemMtx;
        public const string PSY_IMGBUF_SHAREDMEMORY_NAME = "Global\\PRESENT_DRIVER";
        public const string PSY_IMGBUF_MUTEX_PROTECT_SM_NAME = "Global\\PRESENT_DRIVER_MUTEX_CLIENT";
        private const int PSY_VIEW_SIZE = 1024 * 1024 * 10;


        private const int PERSONA_PP_BUFFERSIZE = 10;

        private MemoryMappedFile _presentPPMap;
        private MemoryMappedViewAccessor _presentPPAccessor;
        private Mutex _presentPPMutex;
        public const string PSY_IMGBUF_STREAMING_NAME = "Global\\PSY_IMGBUF_STREAMING_NAME";
        public const string PSY_IMGBUF_MUTEX_STREAMING = "Global\\PSY_IMGBUF_MUTEX_STREAMING_READER";
        #endregion

        private byte[] _frameBuffer;
        int frameSize = 0;

        public ShareMemoryHelper()
        {

            var app = Application.Current as App;
            //init shared memory for persona
            Task.Factory.StartNew(
                () =>
                {
                    try
                    {
                        //init shared memory

                        MemoryMappedFileSecurity sec = new MemoryMappedFileSecurity();
                        sec.AddAccessRule(new AccessRule<MemoryMappedFileRights>(new SecurityIdentifier(WellKnownSidType.WorldSid, null), MemoryMappedFileRights.FullControl, AccessControlType.Allow));
                        _hSharedMemMap = MemoryMappedFile.CreateOrOpen(
                            PSY_IMGBUF_SHAREDMEMORY_NAME,
                             PSY_VIEW_SIZE,
                             MemoryMappedFileAccess.ReadWriteExecute, MemoryMappedFileOptions.None, sec, HandleInheritability.Inheritable);
                        _hSharedMemMapViewProcessor = _hSharedMemMap.CreateViewAccessor();
                        _hSharedMemMtx = new Mutex(false, PSY_IMGBUF_MUTEX_PROTECT_SM_NAME);

                        _presentPPMap = MemoryMappedFile.CreateOrOpen(PSY_IMGBUF_STREAMING_NAME, 10, MemoryMappedFileAccess.ReadWriteExecute, MemoryMappedFileOptions.None, sec, HandleInheritability.Inheritable);
                        _presentPPAccessor = _presentPPMap.CreateViewAccessor();
                        _presentPPMutex = new Mutex(false, PSY_IMGBUF_MUTEX_STREAMING);
                        frameSize = Marshal.SizeOf(typeof(PresentData));
                        PPDriverManager.Inited = true;
                    }
                    catch (Exception e)
                    {
                        app.m_logger.Log(Severity.MAJOR, "ShareMemoryHelper Error :  " + e.Data);
                    }
                });

        }

        public void Dispose()
        {
            _hSharedMemMap?.Dispose();
            _hSharedMemMapViewProcessor?.Dispose();
            _hSharedMemMtx?.Dispose();

            if (_presentPPMap != null)
                _presentPPMap.Dispose();

            if (_presentPPMutex != null)
                _presentPPMutex.Dispose();

            if (_presentPPAccessor != null)
                _presentPPAccessor.Dispose();
        }

        public void Write(PresentData data)
        {
            byte[] bytes = getBytes(data);
            _hSharedMemMtx.WaitOne();
            try
            {
                _hSharedMemMapViewProcessor.WriteArray(0, bytes, 0, bytes.Length);
            }
            finally
            {
                _hSharedMemMtx.ReleaseMutex();
            }
        }

        /// <summary>
        /// the driver marks its streaming state in the first byte of the streaming memory
        /// </summary>
        public bool IsDriverStarted()
        {
            if (_presentPPAccessor == null)
                return false;
            _presentPPMutex.WaitOne();
            try
            {
                return _presentPPAccessor.ReadByte(0) != 0;
            }
            finally
            {
                _presentPPMutex.ReleaseMutex();
            }
        }

        private byte[] getBytes(PresentData str)
        {
            string mystring = str.Width.ToString() + "|" + str.Height.ToString() + "|" + str.PersonaWidth.ToString() + "|" + str.PersonaHeight.ToString() + "|" + str.PersonaLeft.ToString() + "|" + str.PersonaTop.ToString() + "|" + str.CanvasWidth.ToString() + "|" + str.CanvasHeight.ToString() + "|" + str.Action.ToString() + "|" + str.BufferSize.ToString() + "|" + str.PersonaOn.ToString() + "|" + str.Background.ToString() + "|" + str.Id.ToString() + "|" + str.Data.Length + "|" + str.Canvas.Length + "|" + str.Opacity + "|" + str.FlipMode + "|" + str.ShowSplashBg;
            byte[] bytes = Encoding.Default.GetBytes(mystring);
            var fixed_header = new byte[200];
            bytes.CopyTo(fixed_header, 0);



            var total_data = new byte[str.Data.Length + fixed_header.Length + str.Canvas.Length];
            fixed_header.CopyTo(total_data, 0);
            str.Data.CopyTo(total_data, fixed_header.Length);
            str.Canvas.CopyTo(total_data, fixed_header.Length + str.Data.Length);
            return total_data;
        }
    }

}
