using Launcher.LocalText;
using RalbeRex;

namespace Launcher
{
    /// <summary>
    /// The sign-in window's work without the window: the cloud client, the sign-in and its answer, the saved password
    /// </summary>
    public static class LoginService
    {
        public static IRalbeRex CreateCloud(string apiPrefix)
        {
            CloudBridge cloud = new CloudBridge();
            cloud.SetApiPrefix(apiPrefix);
            return cloud;
        }

        /// <summary>
        /// Signs in with the user name and password, or with the token when there is one; returns null when the cloud accepts, else the message to show
        /// </summary>
        public static string SignIn(IRalbeRex cloud, string uuid, string userName, string password, string token, ref LoginResult result, ref string chatServer, ref string chatToken)
        {
            if (string.IsNullOrEmpty(token) && string.IsNullOrEmpty(userName))
            {
                return Lang.Please_fill_in_email;
            }

            bool answered = string.IsNullOrEmpty(token)
                ? cloud.Login(uuid, userName, password, ref result, ref chatServer, ref chatToken)
                : cloud.TokenLogin(uuid, token, ref result, ref chatServer, ref chatToken);

            if (!answered || result.loginStatus == LoginStatus.LOGIN_OFFLINE)
            {
                return Lang.MsgCannotConnectMilerelServer;
            }
            switch (result.loginStatus)
            {
                case LoginStatus.LOGIN_SUCCESS:
                    return null;
                case LoginStatus.LOGIN_FAILURE:
                    return Lang.MsgWrongUserNameOrPassword;
                default:
                    return Lang.ProblemConnectingToServer;
            }
        }

        public static string SavePassword(string password)
        {
            return string.IsNullOrEmpty(password) ? string.Empty : DataProtection.EncryptString(DataProtection.ToSecureString(password));
        }

        public static string ReadPassword(string savedPassword)
        {
            return string.IsNullOrEmpty(savedPassword) ? string.Empty : DataProtection.ToInsecureString(DataProtection.DecryptString(savedPassword));
        }
    }
}
