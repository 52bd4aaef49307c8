/*
 * Keeps the drive app password and the credentials needed to obtain it in one shared instance.
 * InitUserInfo supplies the credentials; CreatAppPassword and RefreshAppPassword first log in
 * through WebdavLib when HasLoginToDrive is false, then request a new app password and keep it in
 * memory, also writing it and the refresh token encrypted to settings when RememberPassword is on.
 * Refreshes are serialized by an async lock, and a refresh is skipped when the password it was
 * asked to replace has already changed.
 */
using Launcher.Studio.Common.WebDAVClient;
using Launcher.Studio.Common.WebDavClient.Helpers;
using MilerelDriveCore.WebDavClient.Model;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace Launcher.Studio.Common.WebDavClient
{
    //Drive2.0
    public class AppPasswordManager
    {
        private static readonly Lazy<AppPasswordManager> lazy = new Lazy<AppPasswordManager>(() => new AppPasswordManager());
        public static AppPasswordManager Instance => lazy.Value;

        /// <summary>
        /// Held across the whole refresh so concurrent callers run one after another.
        /// </summary>
        private readonly AsyncLock asynclock = new AsyncLock();

        private AppPasswordManager() { }
        //Drive2.0
        public string AppPassword { get; private set; }
        public string UserName { get; private set; }
        public string Password { get; private set; }
        public string AuthType { get; private set; }
        public bool HasLoginToDrive { get; private set; }

        /// <summary>
        /// Only forces a new login on the next create or refresh; the stored credentials and app
        /// password stay.
        /// </summary>
        public void ReleaseResources()
        {
            HasLoginToDrive = false;
        }

        /// <summary>
        /// Sets the in-memory app password directly, with no request and nothing saved.
        /// </summary>
        public void InitAppPassword(string appPassword)
        {
            this.AppPassword = appPassword;
        }

        /// <summary>
        /// Must precede CreatAppPassword or RefreshAppPassword; with a null user name or password,
        /// LoginToDrive returns without logging in and HasLoginToDrive stays false.
        /// </summary>
        public void InitUserInfo(string userName, string password, string authType)
        {
            this.UserName = userName;
            this.Password = password;
            this.AuthType = authType;
        }

        public async Task CreatAppPassword()
        {
            if (!HasLoginToDrive)
            {
                // LoginToDrive invokes the callback synchronously on success, and this lambda has
                // no await, so the flag is set before the call returns; on failure it stays false
                // and the next call tries again.
                await WebdavLib.Instance.LoginToDrive(this.UserName, this.Password, this.AuthType, async () =>
                {
                    HasLoginToDrive = true;
                });
            }
            // Runs even if the login above failed; the empty argument makes WebdavLib use the
            // email token.
            var createAppPasswordData = await WebdavLib.Instance.CreateOrRefreshAppPassword("");
            // Every part must be present with status 200; otherwise nothing is stored, the old
            // AppPassword stays, and no exception is raised.
            if (createAppPasswordData != null && createAppPasswordData.Meta != null
                && createAppPasswordData.Data != null && createAppPasswordData.Meta.StatusCode == 200)
            {
                Global.LogInfo("CreatAppPassword Success... ");
                // Persisting is optional, but the in-memory password below is updated either way.
                if (Launcher.Properties.Settings.Default.RememberPassword)
                {
                    var appPasswordSecureString = DataProtection.ToSecureString(createAppPasswordData.Data.AppPassword);
                    var refreshTokenSecureString = DataProtection.ToSecureString(createAppPasswordData.Data.RefreshToken);
                    Launcher.Properties.Settings.Default.AppPassword = DataProtection.EncryptString(appPasswordSecureString);
                    Launcher.Properties.Settings.Default.Drive_RefreshToken = DataProtection.EncryptString(refreshTokenSecureString);
                    Launcher.Properties.Settings.Default.Save();
                }
                AppPassword = createAppPasswordData.Data.AppPassword;
            }
        }

        /// <summary>
        /// Callers pass the app password that just failed. Example: two requests fail with "p1";
        /// the first caller refreshes to "p2", and the second, entering after it, sees "p2" differs
        /// from "p1" and returns without a second request.
        /// </summary>
        public async Task RefreshAppPassword(string oldAppPassword)
        {
            try
            {
                using (await asynclock.LockAsync())
                {
                    if (AppPassword != oldAppPassword)
                    {
                        Global.LogInfo("AppPassword has been refreshed, so ignored...");
                        return;
                    }
                    if (!HasLoginToDrive)
                    {
                        await WebdavLib.Instance.LoginToDrive(this.UserName, this.Password, this.AuthType, async () =>
                        {
                            HasLoginToDrive = true;
                        });
                    }

                    Global.LogInfo("Start refresh app password");
                    var defaultDriveRefreshToken = Launcher.Properties.Settings.Default.Drive_RefreshToken;
                    var refreshTokenSecureString = DataProtection.DecryptString(defaultDriveRefreshToken);
                    var refreshToken = DataProtection.ToInsecureString(refreshTokenSecureString);
                    App app = Application.Current as App;

                    // Also sent with an empty argument, so it uses the email token just as
                    // creation does.
                    var refreshAppPasswordData = await WebdavLib.Instance.CreateOrRefreshAppPassword("");
                    if (refreshAppPasswordData != null && refreshAppPasswordData.Meta != null
                        && refreshAppPasswordData.Data != null && refreshAppPasswordData.Meta.StatusCode == 200)
                    {
                        Global.LogInfo("RefreshAppPasswordTask Success... ");
                        if (Launcher.Properties.Settings.Default.RememberPassword)
                        {
                            var appPasswordSecureString = DataProtection.ToSecureString(refreshAppPasswordData.Data.AppPassword);
                            var refreshTokenSecureString1 = DataProtection.ToSecureString(refreshAppPasswordData.Data.RefreshToken);
                            Launcher.Properties.Settings.Default.AppPassword = DataProtection.EncryptString(appPasswordSecureString);
                            Launcher.Properties.Settings.Default.Drive_RefreshToken = DataProtection.EncryptString(refreshTokenSecureString1);
                            Launcher.Properties.Settings.Default.Save();
                        }

                        AppPassword = refreshAppPasswordData.Data.AppPassword;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including login or decryption, is logged and swallowed, and
                // AppPassword keeps its earlier value.
                Global.LogError($"GetRefreshAppPasswordTask error: {ex}");
            }
        }
    }
}
