using Launcher;
using Program.Tests.RalbeRexTests;
using RalbeRex;
using Xunit;

namespace Program.Tests.LauncherTests.SignIn
{
    // The sign-in window's path without the window: LoginService against the cloud stand-in.
    public class LoginServiceTests
    {
        [Fact]
        public void The_account_signs_in_with_its_password()
        {
            using (CloudStandIn stand = new CloudStandIn())
            {
                LoginResult result = new LoginResult();
                string chatServer = null, chatToken = null;

                string error = LoginService.SignIn(stand.Cloud, "uuid-1", CloudStandIn.User, CloudStandIn.Password, null, ref result, ref chatServer, ref chatToken);

                Assert.Null(error);
                Assert.Equal(LoginStatus.SUCCESS, result.loginStatus);
                Assert.Equal(CloudStandIn.User, result.username);
                Assert.Equal(SubscriptionStatus.Free, result.subscriptionStatus);
            }
        }

        [Fact]
        public void A_wrong_password_is_refused_with_a_message()
        {
            using (CloudStandIn stand = new CloudStandIn())
            {
                LoginResult result = new LoginResult();
                string chatServer = null, chatToken = null;

                string error = LoginService.SignIn(stand.Cloud, "uuid-1", CloudStandIn.User, "wrong", null, ref result, ref chatServer, ref chatToken);

                Assert.False(string.IsNullOrEmpty(error));
                Assert.Equal(LoginStatus.INVALID, result.loginStatus);
            }
        }

        [Fact]
        public void Without_the_service_the_sign_in_reports_no_connection()
        {
            IRalbeRex cloud = LoginService.CreateCloud("http://127.0.0.1:1/");
            LoginResult result = new LoginResult();
            string chatServer = null, chatToken = null;

            string error = LoginService.SignIn(cloud, "uuid-1", CloudStandIn.User, CloudStandIn.Password, null, ref result, ref chatServer, ref chatToken);

            Assert.False(string.IsNullOrEmpty(error));
            Assert.Equal(LoginStatus.LOGIN_OFFLINE, result.loginStatus);
        }
    }
}
