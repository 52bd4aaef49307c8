/*
 * Decides whether the avatar feature may run, and publishes that decision through an event that is
 * shared by name across processes. RunAvatarUnity creates the event once and then calls
 * CheckAvatarVersion. That check reads a version from JSON embedded in the avatar assembly and
 * compares it with the text of version.txt in a per-user local data folder, storing the outcome
 * for GetAvatarVersionIsValidate. Only on a match does it start the avatar service on a background
 * thread. A second thread waits for that service call to return, pauses two seconds, then sets or
 * resets the event from the launcher mode and the scene or Pro settings.
 */
using Launcher.Studio.Common;
using Newtonsoft.Json;
using PresenterAvatar.Models;
using PresenterAvatar.ViewModels;
using System;
using System.IO;
using System.Reflection;
using System.Threading;

namespace Launcher.Manager
{
    public class AvatarHelper
    {
        private const string AvatarBuildInfoResource = "PresenterAvatar.Resources.AvatarBuildInfo.json";
        /// <summary>
        /// Created lazily by RunAvatarUnity; EnableAvatarUnityEventHandle and
        /// DisableAvatarUnityEventHandle do nothing while it is still null.
        /// </summary>
        public static EventWaitHandle avatarEnableEventHandle;
        public const string AVATAR_ENABLE_EVENT_NAME = "AVATAR_ENABLE_EVENT_NAME-AE583C0D-F9F4-449D-B504-45B8AB6C13D6";

        static String AvatarDefaultFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Milerel\\Avatar");

        /// <summary>
        /// Holds the result of the last completed version check, where true means the versions
        /// matched; a check that throws leaves the stored value unchanged.
        /// </summary>
        static Boolean avatarInvalid = false;


        public static Boolean CheckAvatarVersion()
        {
            try
            {
                Assembly avatarAssembly = Assembly.GetAssembly(typeof(AvatarViewModel));
                string resourceName = AvatarBuildInfoResource;
                // If the resource is missing the stream is null and the StreamReader constructor
                // throws, which lands in the catch below and yields false.
                using (Stream resourceStream = avatarAssembly.GetManifestResourceStream(resourceName))
                {
                    using (StreamReader reader = new StreamReader(resourceStream))
                    {
                        string buildInfoJson = reader.ReadToEnd();
                        AvatarBuildInfo buildInfo = JsonConvert.DeserializeObject<AvatarBuildInfo>(buildInfoJson);
                        Boolean avatarState = CompareAvatarVersion(buildInfo.Version);
                        SetAvatarVersionIsValidate(avatarState);
                        return avatarState;
                    }
                }
            }

            catch (Exception e)
            {
                // Any failure, including a JSON document with no Version, returns false without
                // calling SetAvatarVersionIsValidate.
                return false;
            }
        }

        private static bool CompareAvatarVersion(string buildInfoVersion)
        {
            string downloadedVersion = GetAvatarDownloadedVersion();

            // Case-insensitive exact match against the file text as read, with no trimming, so
            // "1.2" does not match "1.2" followed by a newline; an empty or missing file never
            // matches.
            return (!string.IsNullOrEmpty(downloadedVersion) && buildInfoVersion.Equals(downloadedVersion, StringComparison.OrdinalIgnoreCase));
        }

        private static string GetAvatarDownloadedVersion()
        {
            var fileVersion = Path.Combine(AvatarDefaultFolder, "version.txt");
            if (File.Exists(fileVersion))
            {
                try
                {
                    var versionStr = File.ReadAllText(fileVersion);
                    return versionStr;
                }
                catch (Exception ex)
                {
                    return string.Empty;
                }
            }
            return string.Empty;
        }

        public static void SetAvatarVersionIsValidate(Boolean state)
        {
            avatarInvalid = state;
        }

        public static Boolean GetAvatarVersionIsValidate()
        {
            return avatarInvalid;
        }


        public static void RunAvatarUnity()
        {
            if(avatarEnableEventHandle == null)
            {
                // Manual reset keeps the event signaled until Reset is called; if an event with
                // this name already exists, the existing one is opened and its current state is
                // kept.
                avatarEnableEventHandle = new EventWaitHandle(initialState: true, mode: EventResetMode.ManualReset, name: AVATAR_ENABLE_EVENT_NAME);
            }

            // Captured before the threads start; the service thread calls through this reference.
            App app = App.Current as App;

            if (AvatarHelper.CheckAvatarVersion())
            {
                // Both threads are background threads, so neither keeps the process alive at exit.
                Thread avatarServiceThread = new Thread(new ThreadStart(() =>
                {
                    app.m_liveController.RunUnityAvatarService();
                }))
                { IsBackground = true };

                avatarServiceThread.Start();

                Thread checkAvatarEnableThread = new Thread(new ThreadStart(() =>
                {
                    // The enable decision is made only after the service call has returned,
                    // followed by a fixed two-second pause.
                    avatarServiceThread.Join();
                    Thread.Sleep(2000);

                    // Studio mode enables only when the current scene shows both avatar and
                    // persona without a background; Pro mode needs a running camera with the
                    // avatar setting on and background off; any other mode disables.
                    if (Launcher.Properties.Settings.Default.ChoosenLauncherMode == "Studio")
                    {
                        if (Global.currentScene != null && Global.currentScene.IsShowAvatar && Global.currentScene.ShowPersona && !Global.currentScene.IsShowBackground)
                        {
                            EnableAvatarUnityEventHandle();
                        }
                        else
                        {
                            DisableAvatarUnityEventHandle();
                        }
                    }
                    else if (Launcher.Properties.Settings.Default.ChoosenLauncherMode == "Pro")
                    {
                        if (CameraManager.HasCameraRunning && Launcher.Properties.Settings.Default.IsShowAvatarPro && !Launcher.Properties.Settings.Default.ProShowBackground)
                        {
                            EnableAvatarUnityEventHandle();
                        }
                        else
                        {
                            DisableAvatarUnityEventHandle();
                        }
                    }
                    else
                    {
                        DisableAvatarUnityEventHandle();
                    }

                }))
                { IsBackground = true };

                checkAvatarEnableThread.Start();

            }


        }

        public static void EnableAvatarUnityEventHandle()
        {
            if (avatarEnableEventHandle != null)
            {
                avatarEnableEventHandle.Set();
            }
        }

        public static void DisableAvatarUnityEventHandle()
        {
            if (avatarEnableEventHandle != null)
            {
                avatarEnableEventHandle.Reset();
            }
        }
    }
}
