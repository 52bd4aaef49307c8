// Stand-in for the Downloader package (bezzad/Downloader): downloads one file over HTTP with HttpWebRequest, with progress, retries and cancel.
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Downloader
{
    public enum DownloadStatus
    {
        None,
        Running
    }

    public class DownloadConfiguration
    {
        public int ParallelCount { get; set; }
        public bool ParallelDownload { get; set; }
        public int MaxTryAgainOnFailover { get; set; }
        public bool ClearPackageOnCompletionWithFailure { get; set; }
    }

    public class DownloadProgressChangedEventArgs : EventArgs
    {
        public DownloadProgressChangedEventArgs(long received, long total)
        {
            ProgressPercentage = total > 0 ? 100.0 * received / total : 0;
        }

        public double ProgressPercentage { get; }
    }

    public class DownloadService : IDisposable
    {
        private readonly DownloadConfiguration m_options;
        private CancellationTokenSource m_cancel;

        public DownloadService(DownloadConfiguration options)
        {
            m_options = options ?? new DownloadConfiguration();
        }

        public DownloadStatus Status { get; private set; }

        public event EventHandler<DownloadProgressChangedEventArgs> DownloadProgressChanged;
        public event EventHandler<AsyncCompletedEventArgs> DownloadFileCompleted;

        public async Task DownloadFileTaskAsync(string address, string fileName)
        {
            m_cancel = new CancellationTokenSource();
            var token = m_cancel.Token;
            Status = DownloadStatus.Running;
            Exception error = null;
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    await Task.Run(() => Download(address, fileName, token), token).ConfigureAwait(false);
                    error = null;
                    break;
                }
                catch (Exception ex) when (!token.IsCancellationRequested && attempt < m_options.MaxTryAgainOnFailover)
                {
                    error = ex;
                }
                catch (Exception ex)
                {
                    error = ex;
                    break;
                }
            }
            bool cancelled = token.IsCancellationRequested;
            Status = DownloadStatus.None;
            if ((cancelled || error != null) && m_options.ClearPackageOnCompletionWithFailure && File.Exists(fileName))
            {
                File.Delete(fileName);
            }
            DownloadFileCompleted?.Invoke(this, new AsyncCompletedEventArgs(cancelled ? null : error, cancelled, null));
        }

        private void Download(string address, string fileName, CancellationToken token)
        {
            var request = (HttpWebRequest)WebRequest.Create(address);
            using (token.Register(request.Abort))
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var input = response.GetResponseStream())
            using (var output = File.Create(fileName))
            {
                long total = response.ContentLength;
                long received = 0;
                var buffer = new byte[81920];
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    token.ThrowIfCancellationRequested();
                    output.Write(buffer, 0, read);
                    received += read;
                    DownloadProgressChanged?.Invoke(this, new DownloadProgressChangedEventArgs(received, total));
                }
            }
        }

        public void CancelAsync()
        {
            m_cancel?.Cancel();
        }

        public void Dispose()
        {
            m_cancel?.Dispose();
        }
    }
}
