/*
 * Groups a byte buffer, a pipe stream, a memory stream and a manual-reset event into one mutable
 * object.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Security.Principal;
using System.Threading;

namespace Launcher.Manager
{
    public class AsyncState
    {
        public byte[] Buffer { get; set; }
        public PipeStream Stream { get; set; }
        public MemoryStream MemoryStream { get; set; }
        public ManualResetEvent EvtHandle { get; set; }
    }
}
