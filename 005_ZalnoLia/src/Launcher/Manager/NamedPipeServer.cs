/*
 * Runs a named pipe that serves one client at a time and answers each request with the text
 * returned by the Readed handler. Start blocks in an endless loop: it waits for a connection,
 * reads the whole request through chained asynchronous reads, passes the text to Readed, writes
 * the reply and disconnects. ReadCallback and Start share the InputStr builder and coordinate
 * through a ManualResetEvent carried in the per-connection AsyncState, so Start continues only
 * after the callback has appended the full request. Because Start never returns, it needs its own
 * thread.
 */
using System.IO;
using System.IO.Pipes;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System;

namespace Launcher.Manager
{
    class NamedPipeServer
    {
        byte[] Buffer;
        NamedPipeServerStream Server { get; set; }
        StringBuilder InputStr { get; set; }
        /// <summary>
        /// 10240 bytes: both the size of each read chunk and the number of spaces put in front of
        /// every reply.
        /// </summary>
        int BufferSize = 1024 * 10;
        public NamedPipeServer(string name)
        {
            
            //server
            Server = new NamedPipeServerStream(name, PipeDirection.InOut, 1, PipeTransmissionMode.Message, PipeOptions.None);
            InputStr = new StringBuilder();
            Buffer = new byte[BufferSize];
        }
        //start server 
        public void Start()
        {
            while (true)
            {
                Server.WaitForConnection();
                // A fresh state for each connection holds the chunk buffer, the MemoryStream that
                // collects chunks, and the event the callback sets once the request is complete.
                AsyncState state = new AsyncState() { Buffer = new byte[BufferSize], EvtHandle = new ManualResetEvent(false), Stream = Server };
                Server.BeginRead(state.Buffer, 0, state.Buffer.Length, ReadCallback, state);
                // Blocks until ReadCallback sees a read shorter than BufferSize, including a
                // 0-byte read at end of stream.
                state.EvtHandle.WaitOne();
                if (InputStr.Length == 0)
                {
                    // the client closed without sending anything: no request to answer
                    Server.Disconnect();
                    continue;
                }
                var output = "";
                if (Readed != null)
                    output = Readed(InputStr.ToString().Replace("\0", " ").Trim()).Trim();
                // InputStr is shared with ReadCallback, which only appends to it, so without this
                // Clear the next request would still contain this one.
                InputStr.Clear();
                // output result 
                for (int i = 0; i < BufferSize; i++)
                {
                    output = " " + output;
                }
                using (MemoryStream ms = new MemoryStream())
                {
                    using (StreamWriter sw = new StreamWriter(ms))
                    {
                        // StreamWriter over a stream encodes as UTF-8 without a byte order mark.
                        sw.Write(output);//output to pipeClient
                        sw.Flush();
                        ms.Flush();
                        //send result
                        int outCount = 0;
                        ms.Position = 0;
                        var tempBuffter = new byte[BufferSize];
                        // Sends the encoded reply in chunks of at most 10240 bytes.
                        while ((outCount = ms.Read(tempBuffter, 0, Buffer.Length)) != 0)
                        {
                            Server.Write(tempBuffter, 0, outCount);
                        }
                    }
                }
                // Waits until the client has read every byte, so Disconnect does not drop unread
                // reply data.
                Server.WaitForPipeDrain();
                Server.Flush();
                Server.Disconnect();
                
            }
        }

        /// <summary>
        /// Appends each chunk to state.MemoryStream. A full 10240-byte read means more may follow,
        /// so it issues another BeginRead. A shorter read ends the request: the collected bytes are
        /// decoded, appended to InputStr, and the event is set. For example, a 25000-byte request
        /// arrives as 10240, 10240 and 4520 bytes, and only the third callback releases Start. A
        /// request of exactly 10240 bytes waits for one more read, which returns 0 when the client
        /// finishes.
        /// </summary>
        void ReadCallback(IAsyncResult arg)
        {
            var state = arg.AsyncState as AsyncState;
            int bytesRead = state.Stream.EndRead(arg);
            if (bytesRead > 0)
            {
                byte[] tempBuffer;
                // A full chunk is written as is; a shorter one is copied so that only the bytes
                // actually read are kept.
                if (bytesRead == BufferSize)
                    tempBuffer = state.Buffer;
                else
                {
                    tempBuffer = new byte[bytesRead];
                    Array.Copy(state.Buffer, 0, tempBuffer, 0, bytesRead);
                }
                if (state.MemoryStream == null)
                    state.MemoryStream = new MemoryStream();
                state.MemoryStream.Write(tempBuffer, 0, tempBuffer.Length);
                state.MemoryStream.Flush();
            }
            // This also covers a 0-byte read with nothing collected: an empty stream is created,
            // InputStr stays empty, and Start disconnects without replying.
            if (bytesRead < BufferSize)
            {
                if (state.MemoryStream == null)
                    state.MemoryStream = new MemoryStream();
                state.MemoryStream.Position = 0;
                using (StreamReader sr = new StreamReader(state.MemoryStream))
                {
                    InputStr.Append(sr.ReadToEnd());
                }
                state.MemoryStream.Close();
                state.MemoryStream.Dispose();
                state.MemoryStream = null;
                state.EvtHandle.Set();
            }
            else
            {
                Array.Clear(state.Buffer,0, BufferSize);
                state.Stream.BeginRead(state.Buffer, 0, BufferSize, ReadCallback, state);
            }
        }

        /// <summary>
        /// Receives the cleaned request and returns the reply. If several handlers are attached,
        /// the value returned by the last one invoked is the one sent.
        /// </summary>
        public event Func<string, string> Readed;
    }
}
