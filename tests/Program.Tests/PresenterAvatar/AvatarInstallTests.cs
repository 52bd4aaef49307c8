using System;
using System.IO;
using Newtonsoft.Json;
using PresenterAvatar.Models;
using PresenterAvatar.ViewModels;
using Xunit;

namespace Program.Tests.PresenterAvatarTests
{
    // Tests that point LocalApplicationData elsewhere run alone, after the parallel ones.
    [CollectionDefinition("LocalApplicationData", DisableParallelization = true)]
    public class LocalApplicationDataCollection
    {
    }

    // The avatar runtime install check: %LOCALAPPDATA%\Milerel\Avatar\version.txt against the embedded AvatarBuildInfo.
    // LocalApplicationData is pointed at a temp folder (XDG_DATA_HOME under Mono) for the test.
    [Collection("LocalApplicationData")]
    public sealed class AvatarInstallTests : IDisposable
    {
        private readonly string m_oldDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        private readonly string m_dataHome = Path.Combine(Path.GetTempPath(), "AvatarInstall-" + Guid.NewGuid().ToString("N"));

        public AvatarInstallTests()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", m_dataHome);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", m_oldDataHome);
            if (Directory.Exists(m_dataHome))
            {
                Directory.Delete(m_dataHome, true);
            }
        }

        private static string BuildVersion()
        {
            using (var stream = typeof(AvatarDownloadViewModel).Assembly.GetManifestResourceStream("PresenterAvatar.Resources.AvatarBuildInfo.json"))
            using (var reader = new StreamReader(stream))
            {
                return JsonConvert.DeserializeObject<AvatarBuildInfo>(reader.ReadToEnd()).Version;
            }
        }

        private void InstallRuntime(string version)
        {
            string avatarFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Milerel" + @"\" + "Avatar");
            Directory.CreateDirectory(avatarFolder);
            File.WriteAllText(Path.Combine(avatarFolder, "version.txt"), version);
        }

        [Fact]
        public void Runtime_of_the_build_version_is_installed()
        {
            InstallRuntime(BuildVersion());

            Assert.True(new AvatarDownloadViewModel().ValidateAvatarInstall());
        }

        [Fact]
        public void Runtime_of_another_version_needs_a_download()
        {
            InstallRuntime(BuildVersion() + ".1");

            Assert.False(new AvatarDownloadViewModel().ValidateAvatarInstall());
        }

        [Fact]
        public void Missing_runtime_needs_a_download()
        {
            Assert.False(new AvatarDownloadViewModel().ValidateAvatarInstall());
        }
    }
}
