using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using RalbeRex;
using Xunit;

namespace Program.Tests.RalbeRexTests
{
    public class CloudBridgeTests
    {
        [Fact]
        public void Login_signs_in_the_account_as_unpaid()
        {
            using (CloudStandIn stand = new CloudStandIn())
            {
                LoginResult result = stand.Login(CloudStandIn.Password);

                Assert.Equal(LoginStatus.SUCCESS, result.loginStatus);
                Assert.Equal(SubscriptionStatus.Free, result.subscriptionStatus);
                Assert.Equal(CloudStandIn.User, stand.Cloud.GetFriendlyUsername());
            }
        }

        [Fact]
        public void Login_with_a_wrong_password_is_refused()
        {
            using (CloudStandIn stand = new CloudStandIn())
            {
                LoginResult result = stand.Login("wrong");

                Assert.Equal(LoginStatus.INVALID, result.loginStatus);
                Assert.Equal(CloudStandIn.User, result.username);
                Assert.Null(stand.Cloud.GetFriendlyUsername());
            }
        }

        [Fact]
        public void Login_without_the_service_is_offline()
        {
            CloudBridge cloud = new CloudBridge();
            cloud.SetApiPrefix("http://127.0.0.1:1/");
            LoginResult result = new LoginResult();
            string chatServer = null, chatToken = null;

            cloud.Login("uuid-1", CloudStandIn.User, CloudStandIn.Password, ref result, ref chatServer, ref chatToken, "", "");

            Assert.Equal(LoginStatus.LOGIN_OFFLINE, result.loginStatus);
        }

        [Fact]
        public void Heartbeat_reports_the_unpaid_subscription()
        {
            using (CloudStandIn stand = new CloudStandIn())
            {
                stand.Login(CloudStandIn.Password);
                bool forceLogout = true;
                string message = null;
                SubscriptionStatus subscription = SubscriptionStatus.UNKNOWN;
                DateTime? expiration = null;

                stand.Cloud.Heartbeat("uuid-1", CloudStandIn.User, "en-US", ref forceLogout, ref message, ref subscription, ref expiration, "", "");

                Assert.False(forceLogout);
                Assert.Equal(SubscriptionStatus.Free, subscription);
                Assert.Null(expiration);
            }
        }

        [Fact]
        public void SendReport_reaches_the_service_with_its_attachment()
        {
            using (CloudStandIn stand = new CloudStandIn())
            {
                string log = Path.Combine(stand.DataFolder, "app.log");
                File.WriteAllText(log, "line one\r\nline two");
                SendEmailResult result = new SendEmailResult();

                Assert.True(stand.Cloud.SendReport(ref result, "Bug", "Presenter", "Windows", CloudStandIn.User, "Crash on start", "It crashed.",
                    new Dictionary<string, string> { { "app.log", log } }));

                Assert.Equal(System.Net.HttpStatusCode.OK, result.httpStatusCode);
                string received = Path.Combine(stand.DataFolder, "reports", "1");
                Assert.Contains("\"subject\":\"Crash on start\"", File.ReadAllText(Path.Combine(received, "form.json")));
                Assert.Equal("line one\r\nline two", File.ReadAllText(Path.Combine(received, "app.log")));
            }
        }

        [Fact]
        public void Avatars_are_listed_and_deleted()
        {
            using (CloudStandIn stand = new CloudStandIn())
            {
                string avatar = Path.Combine(stand.DataFolder, "avatars", "avt-7");
                Directory.CreateDirectory(avatar);
                File.WriteAllText(Path.Combine(avatar, "my-avatar.glb"), "glb");
                stand.Login(CloudStandIn.Password);

                Assert.True(stand.Cloud.ListAvatar(out Avatars avatars));
                Assert.Equal("avt-7", Assert.Single(avatars.AvatarList).Id);
                Assert.EndsWith("/avt-7/my-avatar.glb", Assert.Single(avatars.AvatarList[0].Files.AvatarFileList).Url);

                Assert.True(stand.Cloud.DeleteAvatar("avt-7", out AvatarDeleteResponse deleted));
                Assert.Equal("avt-7", deleted.Status.Content.Id);
                Assert.False(Directory.Exists(avatar));
                Assert.True(stand.Cloud.DeleteAvatar("avt-7", out deleted));
                Assert.IsType<AvatarDeleteFailed>(deleted.Status);
                Assert.True(stand.Cloud.ListAvatar(out avatars));
                Assert.Null(avatars.AvatarList);
            }
        }

        [Fact]
        public void Without_a_logger_an_invitation_and_the_activation_check_answer_instead_of_throwing()
        {
            CloudBridge cloud = new CloudBridge();
            cloud.SetApiPrefix("http://127.0.0.1:1/");

            Assert.False(cloud.InviteUser("guest@example.com", "stream-1"));
            Assert.NotEqual(ApiResult.RESULT_SUCCESS, cloud.IsAccountActivated());
        }

        [Fact]
        public void An_upload_whose_metadata_names_no_resources_reports_one_failure_and_is_over()
        {
            using (CloudStandIn stand = new CloudStandIn())
            {
                string meta = Path.Combine(stand.DataFolder, "upload.xml");
                File.WriteAllText(meta, "<Upload><OUTPUT_FILENAME>talk.mp4</OUTPUT_FILENAME></Upload>");
                List<bool> results = new List<bool>();
                stand.Login(CloudStandIn.Password);

                Assert.True(stand.Cloud.UploadMedia(meta, (success, progress, errorText) => results.Add(success), UploadPerm.UPLOAD_PUBLIC));

                Assert.True(SpinWait.SpinUntil(() => !stand.Cloud.IsUploadingData(), 10000));
                Assert.Equal(new[] { false }, results);
            }
        }
    }
}
