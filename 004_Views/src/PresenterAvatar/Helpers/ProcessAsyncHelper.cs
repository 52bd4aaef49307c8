using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace PresenterAvatar.Helpers
{
    public class ProcessResult
    {
        public int ExitCode { get; set; }
    }

    public static class ProcessAsyncHelper
    {
        /// <summary>
        /// Start a process and wait for its exit. Kill it when the timeout (ms) passes or the token is cancelled.
        /// </summary>
        public static async Task<ProcessResult> RunAsync(ProcessStartInfo startInfo, CancellationTokenSource cancellationTokenSource, int timeout)
        {
            var token = cancellationTokenSource?.Token ?? CancellationToken.None;
            token.ThrowIfCancellationRequested();
            using (var process = new Process() { StartInfo = startInfo, EnableRaisingEvents = true })
            {
                var exited = new TaskCompletionSource<bool>();
                process.Exited += (sender, e) => exited.TrySetResult(true);
                process.Start();

                var finished = await Task.WhenAny(exited.Task, Task.Delay(timeout, token));
                if (finished != exited.Task)
                {
                    try
                    {
                        process.Kill();
                    }
                    catch (InvalidOperationException)
                    {
                    }
                    token.ThrowIfCancellationRequested();
                    return new ProcessResult() { ExitCode = -1 };
                }
                return new ProcessResult() { ExitCode = process.ExitCode };
            }
        }
    }
}
