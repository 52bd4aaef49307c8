using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Launcher.Studio.Common.WebDAVClient;
using Launcher.Studio.Views;
using Program.Tests.RalbeRexTests;
using WebDAVClient.Model;
using Xunit;

namespace Program.Tests.LauncherTests.Drive
{
    // The cloud stand-in for the sign-in token and a drive kept by the WebDAV stand-in in a temp folder; the
    // Launcher's settings point at both. The account is signed in to the drive, the client initialised and the
    // projects folder created, in the order Global.InitWebdavClient and the sync trigger do it.
    public sealed class DriveFixture : IDisposable, IAsyncLifetime
    {
        public const string ProjectsFolder = "/Milerel%20Presenter/Presenter%20Studio/Windows/";

        public readonly CloudStandIn Cloud = new CloudStandIn();
        public readonly string DriveFolder = Path.Combine(Path.GetTempPath(), "Drive-" + Guid.NewGuid().ToString("N"));
        private readonly ApplicationSettingsBase m_settings = (ApplicationSettingsBase)typeof(WebdavLib).Assembly
            .GetType("Launcher.Properties.Settings").GetProperty("Default").GetValue(null);
        private readonly object m_oldHost;
        private readonly object m_oldPrefix;

        public DriveFixture()
        {
            Directory.CreateDirectory(DriveFolder);
            m_oldHost = m_settings["DriveHostServer"];
            m_oldPrefix = m_settings["CloudServerPrefix"];
            m_settings["DriveHostServer"] = new Uri(DriveFolder + "/").AbsoluteUri;
            m_settings["CloudServerPrefix"] = Cloud.Prefix;
        }

        public async Task InitializeAsync()
        {
            var loginToken = await WebdavLib.Instance.GetLoginToken(new Uri(DriveURLHelper.GetLoginTokenUrl), CloudStandIn.User, CloudStandIn.Password);
            await WebdavLib.Instance.LoginWithToken("Presenter", loginToken.Token);
            WebdavLib.Instance.InitClient(CloudStandIn.User);
            await WebdavLib.Instance.CreateFolder("/", "Milerel Presenter");
            await WebdavLib.Instance.CreateFolder("/Milerel%20Presenter/", "Presenter Studio");
            await WebdavLib.Instance.CreateFolder("/Milerel%20Presenter/Presenter%20Studio/", "Windows");
        }

        public Task DisposeAsync()
        {
            return Task.CompletedTask;
        }

        public void Dispose()
        {
            m_settings["DriveHostServer"] = m_oldHost;
            m_settings["CloudServerPrefix"] = m_oldPrefix;
            Cloud.Dispose();
            Directory.Delete(DriveFolder, true);
        }
    }

    public class DriveTests : IClassFixture<DriveFixture>
    {
        // a project zip uploaded as DriveItemsSyncer.UploadProject does
        private async Task<byte[]> UploadProject(string projectName)
        {
            byte[] zip = Guid.NewGuid().ToByteArray();
            string zipFile = Path.GetTempFileName();
            File.WriteAllBytes(zipFile, zip);
            try
            {
                Assert.True(await WebdavLib.Instance.Upload(WebdavLib.Instance.BasePath + DriveFixture.ProjectsFolder.TrimStart('/'), zipFile, Uri.EscapeDataString(projectName + ".zip")));
            }
            finally
            {
                File.Delete(zipFile);
            }
            return zip;
        }

        private static async Task<Item> FindItem(string displayName)
        {
            return (await WebdavLib.Instance.GetDriveItemList("/", 5)).FirstOrDefault(p => p.DisplayName == displayName);
        }

        [Fact]
        public async Task Signing_in_takes_a_cloud_token_for_the_account_opens_a_drive_session_and_gets_an_app_password()
        {
            var refused = await WebdavLib.Instance.GetLoginToken(new Uri(DriveURLHelper.GetLoginTokenUrl), CloudStandIn.User, "wrong");
            var loginToken = await WebdavLib.Instance.GetLoginToken(new Uri(DriveURLHelper.GetLoginTokenUrl), CloudStandIn.User, CloudStandIn.Password);
            var login = await WebdavLib.Instance.LoginWithToken("Presenter", loginToken.Token);
            var appPassword = await WebdavLib.Instance.CreateOrRefreshAppPassword("");

            Assert.NotEqual("SUCCESS", refused.Status);
            Assert.Equal("SUCCESS", loginToken.Status);
            Assert.Equal(200, login.Meta.StatusCode);
            Assert.Equal(200, appPassword.Meta.StatusCode);
            Assert.False(string.IsNullOrEmpty(appPassword.Data.AppPassword));
        }

        [Fact]
        public async Task An_uploaded_project_is_listed_in_the_projects_folder_and_downloads_back_the_same()
        {
            byte[] zip = await UploadProject("Quarterly review");

            Item item = await FindItem("Quarterly review.zip");
            using (Stream stream = await WebdavLib.Instance.Download(item.Href))
            using (MemoryStream downloaded = new MemoryStream())
            {
                await stream.CopyToAsync(downloaded);
                Assert.Equal(zip, downloaded.ToArray());
            }
            // the href DriveSyncTrigger.GetRelatedDriveItem looks the project up by
            Assert.Equal(WebdavLib.Instance.BasePath.TrimEnd('/') + DriveFixture.ProjectsFolder + "Quarterly%20review.zip", item.Href);
        }

        [Fact]
        public async Task A_project_renamed_in_the_drive_browser_is_listed_under_its_new_name_only()
        {
            await UploadProject("Draft");
            Item item = await FindItem("Draft.zip");

            string newHref = item.Href.Substring(0, item.Href.LastIndexOf("/Draft.zip")) + "/Final%20cut.zip";
            Assert.True(await WebdavLib.Instance.MovePath(item.Href, newHref));

            Assert.Null(await FindItem("Draft.zip"));
            Assert.NotNull(await FindItem("Final cut.zip"));
        }

        [Fact]
        public async Task A_project_moved_to_trash_is_in_the_trash_bin_and_restores_to_its_folder()
        {
            await UploadProject("Old pitch");
            await WebdavLib.Instance.Delete((await FindItem("Old pitch.zip")).Href);

            Item trashed = (await WebdavLib.Instance.GetTrashItemList()).Single(p => p.DisplayName.StartsWith("Old pitch.zip"));
            Assert.Null(await FindItem("Old pitch.zip"));

            string restoreUrl = DriveURLHelper.GetRestoreBaseUrl(WebdavLib.Instance.UserName, "Old pitch");
            Assert.True(await WebdavLib.Instance.MovePath(DriveURLHelper.HostServer.TrimEnd('/') + trashed.Href, restoreUrl));

            Assert.DoesNotContain(await WebdavLib.Instance.GetTrashItemList(), p => p.DisplayName.StartsWith("Old pitch.zip"));
            Assert.EndsWith(DriveFixture.ProjectsFolder + "Old%20pitch.zip", (await FindItem("Old pitch.zip")).Href);
        }

        [Fact]
        public async Task A_project_shared_by_email_and_by_public_link_lists_both_shares_until_one_is_removed()
        {
            await UploadProject("Launch plan");
            string shareItemPath = (await FindItem("Launch plan.zip")).Href.Replace(WebdavLib.Instance.BasePath, "").TrimEnd('/');

            var byEmail = await WebdavLib.Instance.DriveShareToEmail(shareItemPath, "guest@example.com");
            var publicLink = await WebdavLib.Instance.DrivePublicShare(shareItemPath);
            int sharedBoth = (await WebdavLib.Instance.GetDriveShareItems(EnumDriveShareType.ShareByYou)).Data.DriveShareItems.Count(p => p.RelativePath.EndsWith("/Launch plan.zip"));
            var removed = await WebdavLib.Instance.DeleteDriveShare(publicLink.Data.ShareID);
            var left = (await WebdavLib.Instance.GetDriveShareItems(EnumDriveShareType.ShareByYou)).Data.DriveShareItems.Where(p => p.RelativePath.EndsWith("/Launch plan.zip"));

            Assert.Equal(200, byEmail.Meta.StatusCode);
            Assert.False(string.IsNullOrEmpty(publicLink.Data.ShareUrl));
            Assert.Equal(2, sharedBoth);
            Assert.Equal(200, removed.Meta.StatusCode);
            Assert.Equal("guest@example.com", Assert.Single(left).ShareWith);
        }
    }
}
