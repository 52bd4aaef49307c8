/*
 * Downloads, installs and checks the avatar application package. The download command kills
 * running avatar processes and deletes the installed avatar folder. It then has DownloadService
 * fetch a zip into a fresh temp folder, using the version from a build-info JSON embedded in the
 * assembly. When DownloadService reports completion, the zip is extracted, the installed folder is
 * hashed with SHA-512 and compared with the build-info checksum, a mismatching install is removed,
 * and DownloadAvatarCompleted reports whether the hashes matched. ValidateAvatarInstall separately
 * compares the installed version.txt with the build-info version.
 */
namespace PresenterAvatar.ViewModels
{
    using Downloader;
    using Newtonsoft.Json;
    using RelayCommand = LiveResources.RelayCommand;
    using PresenterAvatar.Helpers;
    using PresenterAvatar.Models;
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Net.NetworkInformation;
    using System.Reflection;
    using System.Security.Cryptography;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;

    public class AvatarDownloadViewModel : ViewModelBase
    {
        #region Private constants
        private const string AvatarBuildInfoResource = "PresenterAvatar.Resources.AvatarBuildInfo.json";

        /// <summary>
        /// Progress is capped at 99 while bytes arrive, so 100 appears only after the extraction
        /// and checksum steps finish.
        /// </summary>
        private const double AVATAR_MAX_PROGRESS_PERCENT = 99;
        private const double AVATAR_COMPLETE_PERCENT = 100;
        #endregion
        #region Public properties
        public DownloadService Downloader { get; set; }
        /// <summary>
        /// Holds the full path of avatar.zip inside a temp folder. It is set before each download
        /// and read by the completion handler.
        /// </summary>
        public string AvatarDownloadTempFolder { get; set; }
        /// <summary>
        /// When set, LoadAvatarBuildInfo returns this value instead of reading the embedded
        /// resource.
        /// </summary>
        public AvatarBuildInfo AvatarBuildInfo { get; set; }

        private bool _isDownloading;
        public bool IsDownloading
        {
            get
            {
                return _isDownloading;
            }
            set
            {
                _isDownloading = value;
                OnPropertyChanged(nameof(IsDownloading));
            }
        }

        private bool _isShowNote = true;
        public bool IsShowNote
        {
            get
            {
                return _isShowNote;
            }
            set
            {
                _isShowNote = value;
                OnPropertyChanged(nameof(IsShowNote));
            }
        }

        private double _downloadAvatarProgress;
        public double DownloadAvatarProgress
        {
            get
            {
                return _downloadAvatarProgress;
            }
            set
            {
                _downloadAvatarProgress = value;
                OnPropertyChanged(nameof(DownloadAvatarProgress));
            }
        }

        public RelayCommand DownloadAvatarCommand { get; set; }
        public RelayCommand CloseNoteCommand { get; set; }
        public event EventHandler<bool> DownloadAvatarCompleted;
        #endregion


        #region Private properties
        /// <summary>
        /// The installed avatar folder. It is deleted before each download, re-created by
        /// extraction, hashed for the checksum and read for version.txt.
        /// </summary>
        private string AvatarDefaultFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Milerel" + @"\" + "Avatar");
        private string AvatarDataDefaultFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Milerel" + @"\" + "Avatar" + @"\" + "Avatars");
        private string MilerelAvatarExe = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Milerel" + @"\" + "Avatar" + @"\" + "MilerelAvatar.exe");
        private string AvatarCustomFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Milerel" + @"\" + "AvatarData" + @"\" + "CustomAvatars");
        /// <summary>
        /// Extraction target. The archive is unpacked here, so its contents must produce
        /// AvatarDefaultFolder for the checksum and version checks to find them.
        /// </summary>
        private string MilerelFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Milerel");
        private string MilerelAvatarExeName = "MilerelAvatar";
        private static string ARCH = "x64";

        /// <summary>
        /// Checked before extraction and before DownloadAvatarCompleted is raised.
        /// </summary>
        private CancellationTokenSource CancelTokenSource = new CancellationTokenSource();
        #endregion

        #region Public methods
        public AvatarDownloadViewModel()
        {
            DownloadAvatarCommand = new RelayCommand(OnDownloadAvatarsFromCloudAsync, CanExcuteDownloadAvatar);
            CloseNoteCommand = new RelayCommand(OnCloseNote);

            // Uses four parallel connections per file, and a failed download clears its partial
            // package.
            var downloadOpt = new DownloadConfiguration()
            {
                ParallelCount = 4,
                ParallelDownload = true,
                ClearPackageOnCompletionWithFailure = true,
            };

            Downloader = new DownloadService(downloadOpt);
            // These handlers drive the progress value and the install step. OnCloseWindow and
            // Dispose detach them.
            Downloader.DownloadProgressChanged += OnDownloadAvatarProgressChanged;
            Downloader.DownloadFileCompleted += OnDownloadFileAvatarCompleted;
        }

        private bool CanExcuteDownloadAvatar(object parameter)
        {
            return !IsDownloading;
        }


        private async void OnDownloadAvatarsFromCloudAsync(object parameter)
        {
            // Does nothing when no active network interface is found.
            if (IsAvailableNetworkActive())
            {
                if (Directory.Exists(AvatarDefaultFolder))
                {
                    // Running avatar processes are killed first so their files are not in use when
                    // the folder is deleted. A failed delete is only logged, and the download
                    // still starts.
                    var list = Process.GetProcesses().Where(pr => IsAvatarProcess(pr));
                    foreach (Process process in list)
                    {
                        process.Kill();
                    }
                    try
                    {
                        Directory.Delete(AvatarDefaultFolder, true);
                    }
                    catch (Exception ex)
                    {
                        Global.Logger?.Log(psy.Severity.Info, "OnDownloadAvatarsFromCloudAsync: Delete avatar folder failed: " + ex.Message);
                    }
                }
                IsDownloading = true;
                // A random subfolder of the temp path gives each download its own location for
                // avatar.zip.
                var tempFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                Directory.CreateDirectory(tempFolder);
                AvatarDownloadTempFolder = Path.Combine(tempFolder, "avatar.zip");
                var avatarBuildInfo = LoadAvatarBuildInfo();
                var avatarCloudPath = GetAvatarDownloadCloudPath(avatarBuildInfo.Version);
                Global.Logger?.Log(psy.Severity.Info, "Start download avatar: " + avatarCloudPath);
                // The await covers only the transfer. Extraction and verification run from the
                // DownloadFileCompleted handler.
                await Downloader.DownloadFileTaskAsync(avatarCloudPath, AvatarDownloadTempFolder);
            }
        }

        private string GetAvatarDownloadCloudPath(string version)
        {
            var urlPath = Global.DownloadAvatarUrl;
            var file = "Avatar";
            var ext = "zip";
            // Example: version 2.1 gives "{DownloadAvatarUrl}?file=Avatar&ext=zip&version=2.1".
            return $"{urlPath}?file={file}&ext={ext}&version={version}";
        }

        private void OnCloseNote(object parameter)
        {
            IsShowNote = false;
        }

        private void OnCloseWindow(object parameter)
        {
            // A running transfer is cancelled and the state reset before the handlers are
            // detached. After detaching, later events from Downloader no longer reach this
            // instance.
            if (IsDownloading)
            {
                if (Downloader.Status == DownloadStatus.Running)
                {
                    Downloader.CancelAsync();
                }
                CloseDownloadAvatar();
            }
            Downloader.DownloadProgressChanged -= OnDownloadAvatarProgressChanged;
            Downloader.DownloadFileCompleted -= OnDownloadFileAvatarCompleted;
        }

        public void CloseAvatarDownloadWindow()
        {
            OnCloseWindow(null);
        }
        private void CloseDownloadAvatar()
        {
            DownloadAvatarProgress = 0;
            IsDownloading = false;
            Global.Logger?.Log(psy.Severity.Info, "Download avatar completed!");

        }
        private async void OnDownloadFileAvatarCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // Cancelled or failed transfers skip installation. For a cancel without an error, the
            // logged message ends empty.
            if (e.Cancelled || e.Error != null) {
                Global.Logger?.Log(psy.Severity.Error, "OnDownloadFileAvatarCompleted error: " + e.Error?.Message);
                this.CloseDownloadAvatar();
                return;
            }
            try
            {
                // Order matters here. Extraction must finish before the checksum reads the
                // extracted folder, and a mismatching install is removed before listeners learn
                // the result.
                await UnZipAvatarAsync(AvatarDownloadTempFolder, MilerelFolder,  CancelTokenSource);
                var avatarBuildInfo = this.LoadAvatarBuildInfo();
                var isCheckSum = await CompareAvatarDownloadedHash(avatarBuildInfo.Checksum);
                if (!isCheckSum)
                {
                    RemoveAvatarInstall();
                }
                if (!CancelTokenSource.IsCancellationRequested)
                {
                    // True means the extracted folder matched the build-info checksum. False means
                    // it did not, and removal of the folder was attempted.
                    DownloadAvatarCompleted(this, isCheckSum);
                }
                // Set to 100 here, then CloseDownloadAvatar immediately resets it to 0 and clears
                // IsDownloading.
                DownloadAvatarProgress = AVATAR_COMPLETE_PERCENT;
                CloseDownloadAvatar();
            }
            catch (OperationCanceledException ex)
            {
                Global.Logger?.Log(psy.Severity.Error, "Cancel OnDownloadFileAvatarCompleted Cancel: " + ex.Message);
                CloseDownloadAvatar();
            }
            catch (Exception ex)
            {
                Global.Logger?.Log(psy.Severity.Error, "OnDownloadFileAvatarCompleted error: " + ex.Message);
                CloseDownloadAvatar();
            }

        }

        private void OnDownloadAvatarProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Example: a reported 99.7 or 100 is shown as 99.
            DownloadAvatarProgress = Math.Min(e.ProgressPercentage, AVATAR_MAX_PROGRESS_PERCENT);
        }

        /// <summary>
        /// Returns false when the build info cannot be loaded or the avatar folder is missing.
        /// Otherwise it returns true only when version.txt matches the build-info version, ignoring
        /// case.
        /// </summary>
        public bool ValidateAvatarInstall()
        {
            var avatarBuildInfo = LoadAvatarBuildInfo();
            if (avatarBuildInfo == null || !Directory.Exists(AvatarDefaultFolder))
            {
                return false;
            }

            var isVersionDownloaded = CompareAvatarVersion(avatarBuildInfo.Version);

            return isVersionDownloaded;
        }

        /// <summary>
        /// The embedded resource is parsed on every call unless AvatarBuildInfo is set. Any
        /// failure, such as a missing resource or bad JSON, is logged and yields null.
        /// </summary>
        private AvatarBuildInfo LoadAvatarBuildInfo()
        {
            try
            {
                if (AvatarBuildInfo != null)
                {
                    return AvatarBuildInfo;
                }

                var assembly = Assembly.GetExecutingAssembly();
                var resourceName = AvatarBuildInfoResource;

                using (var stream = assembly.GetManifestResourceStream(resourceName))
                using (var reader = new StreamReader(stream))
                {
                    return JsonConvert.DeserializeObject<AvatarBuildInfo>(reader.ReadToEnd());
                }
            }
            catch(Exception ex)
            {
                Global.Logger?.Log(psy.Severity.Error, "Exception from LoadAvatarBuildInfo: " + ex.Message);
            }
            return null;
        }

        private async Task<bool> CompareAvatarDownloadedHash(string buildInfoCheckSum)
        {
            // Hashing runs on a thread-pool thread, so a large folder does not block the caller
            // while the result is awaited.
            return await Task.Run(() => {
                var directoryInfo = new DirectoryInfo(AvatarDefaultFolder);
                var checkSum = ChecksumHelper.HashDirectory("SHA-512", directoryInfo);
                // BitConverter.ToString gives uppercase hex pairs joined by dashes, so bytes 0xAB
                // 0x01 become "AB-01" and then "AB01". The ordinal comparison below therefore
                // needs the build-info checksum in uppercase hex.
                var hash = BitConverter.ToString(checkSum)
                             .Replace("-", "");

                var result = hash == buildInfoCheckSum;
                Global.Logger?.Log(psy.Severity.Info, $"CompareAvatarDownloadedHash: {hash} - {buildInfoCheckSum} => {result}");
                return result;
            });
        }
        private void RemoveAvatarInstall()
        {
            try
            {
                if (Directory.Exists(AvatarDefaultFolder))
                {
                    Directory.Delete(AvatarDefaultFolder, true);
                }
            }
            catch (Exception ex)
            {
                Global.Logger?.Log(psy.Severity.Error, "RemoveAvatarInstall: Delete avatar folder failed: " + ex.Message);
            }
        }

        private bool CompareAvatarVersion(string buildInfoVersion)
        {
            var avatarDownloadedVersion = GetAvatarDownloadedVersion();
            // The file text is compared exactly as read, so a trailing line break in version.txt
            // makes it differ from the build-info version.
            var result = buildInfoVersion.Equals(avatarDownloadedVersion, StringComparison.OrdinalIgnoreCase);
            return result;
        }

        private string GetAvatarDownloadedVersion()
        {
            var versionFilePath = Path.Combine(AvatarDefaultFolder, "version.txt");
            var versionFileExisted = File.Exists(versionFilePath);

            if (versionFileExisted)
            {
                try
                {
                    return File.ReadAllText(versionFilePath);
                }
                catch(Exception ex)
                {
                    Global.Logger?.Log(psy.Severity.Error, "Exception from GetAvatarDownloadedVersion: " + ex.Message);
                }
            }
            // A missing or unreadable file gives string.Empty.
            return string.Empty;
        }

        /// <summary>
        /// Runs synchronously and returns a task that is already completed. Errors are logged and
        /// surface as a faulted task, which the awaiting caller rethrows.
        /// </summary>
        private Task UnZipAvatarAsync(string source, string dest, CancellationTokenSource cancellationTokenSource)
        {
            var tcs = new TaskCompletionSource<object>();

            try
            {
                if (cancellationTokenSource.IsCancellationRequested)
                {
                    tcs.TrySetCanceled();
                }

                // The old avatar folder is removed first because ExtractToDirectory throws when a
                // file it would write already exists.
                if (Directory.Exists(AvatarDefaultFolder))
                {
                    Directory.Delete(AvatarDefaultFolder, true);
                }

                System.IO.Compression.ZipFile.ExtractToDirectory(source, dest);

                tcs.TrySetResult(null);
            }
            catch(Exception ex)
            {
                Global.Logger?.Log(psy.Severity.Error, "Exception from UnZipAvatarAsync: " + ex.Message);
                tcs.TrySetException(ex);
            }
            return tcs.Task;
        }

        /// <summary>
        /// True only when the system reports a network and some interface that is up, and is
        /// neither tunnel nor loopback, has both sent and received IPv4 bytes.
        /// </summary>
        public bool IsAvailableNetworkActive()
        {
            // only recognizes changes related to Internet adapters
            if (System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable())
            {
                // however, this will include all adapters -- filter by opstatus and activity
                NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
                return (from face in interfaces where face.OperationalStatus == OperationalStatus.Up where (face.NetworkInterfaceType != NetworkInterfaceType.Tunnel) && (face.NetworkInterfaceType != NetworkInterfaceType.Loopback) select face.GetIPv4Statistics()).Any(statistics => statistics.BytesReceived > 0 && statistics.BytesSent > 0);
            }

            return false;
        }

        /// <summary>
        /// Detaches the download handlers before disposing DownloadService and the cancellation
        /// source.
        /// </summary>
        private void Dispose()
        {
            if (Downloader != null)
            {
                Downloader.DownloadProgressChanged -= OnDownloadAvatarProgressChanged;
                Downloader.DownloadFileCompleted -= OnDownloadFileAvatarCompleted;
                Downloader.Dispose();
            }

            if (CancelTokenSource != null)
            {
                CancelTokenSource.Dispose();
            }
        }
        #endregion

        #region Private methods

        private bool IsAvatarProcess(Process pr)
        {
            // Matches by process name without the extension, which is how Process.ProcessName
            // reports it.
            return pr.ProcessName == MilerelAvatarExeName;
        }

        #endregion
    }

}
