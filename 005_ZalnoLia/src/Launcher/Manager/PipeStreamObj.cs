/*
 * Wraps a stream for line-based text exchange: Receive reads one line, and Send writes one line
 * and flushes it at once. The nested Reader and Writer override Dispose to pass false, so
 * disposing them leaves the shared stream open. Dispose closes the stream itself, last.
 */
using System;
using System.IO;

namespace Launcher.Manager
{
    
    public class PipeStreamObj : IDisposable
    {
        private readonly Stream _stream;
        private readonly Reader _reader;
        private readonly Writer _writer;
        public PipeStreamObj(Stream stream)
        {
            _stream = stream;
            _reader = new Reader(_stream);
            _writer = new Writer(_stream);
        }

        public string Receive()
        {
            // Returns null once the stream has ended.
            return _reader.ReadLine();
        }

        public void Send(string message)
        {
            _writer.WriteLine(message);
            // Without this Flush the line could sit in the writer's buffer and never reach the
            // other side.
            _writer.Flush();
        }

        public void Dispose()
        {
            _reader.Dispose();
            _writer.Dispose();
            _stream.Dispose();
        }

        private class Reader : StreamReader
        {
            public Reader(Stream stream) : base(stream) { }

            protected override void Dispose(bool disposing) { base.Dispose(false); }
        }

        private class Writer : StreamWriter
        {
            public Writer(Stream stream) : base(stream) { }

            /// <summary>
            /// Since Send flushes after every line, the writer holds no pending text when it is
            /// disposed.
            /// </summary>
            protected override void Dispose(bool disposing) { base.Dispose(false); }
        }

    }
}
