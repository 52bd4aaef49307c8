using System;
using System.IO;
using Launcher.Manager;
using Launcher.Studio.Models.Drive;
using Xunit;

namespace Program.Tests.LauncherTests.Drive
{
    // The DriveCacheInfo_<user>.json file as DriveCacheInfoManager writes and reads it (through JsonManager).
    public sealed class DriveCacheFileTests : IDisposable
    {
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "DriveCacheInfo_" + Guid.NewGuid().ToString("N") + ".json");

        public void Dispose()
        {
            File.Delete(m_file);
        }

        [Fact]
        public void The_cache_file_saved_again_with_fewer_items_reads_back_only_those()
        {
            var cache = new DriveItemsCacheInfo();
            cache.SyncItemsInfo.Add(new DriveItemSyncInfo(11, "Pitch.zip", new DateTime(2024, 3, 1, 9, 30, 0, DateTimeKind.Utc), "Pitch", EnumSyncItemType.Project));
            cache.SyncItemsInfo.Add(new DriveItemSyncInfo(12, "Demo_1700000000", null, "1700000000", EnumSyncItemType.Recording));
            cache.UploadItemsInfo.Add("Pitch", DateTime.Now);
            JsonManager.WriteJsonFile(m_file, JsonManager.GetJson(cache));

            cache.SyncItemsInfo.RemoveAt(1);
            cache.UploadItemsInfo.Clear();
            JsonManager.WriteJsonFile(m_file, JsonManager.GetJson(cache));
            DriveItemsCacheInfo read = JsonManager.ParseFromJson<DriveItemsCacheInfo>(JsonManager.GetJsonFile(m_file));

            DriveItemSyncInfo item = Assert.Single(read.SyncItemsInfo);
            Assert.Equal(11, item.FileId);
            Assert.Equal("Pitch.zip", item.DisplayName);
            Assert.Equal(new DateTime(2024, 3, 1, 9, 30, 0, DateTimeKind.Utc), item.LastModified.Value.ToUniversalTime());
            Assert.Equal("Pitch", item.LocalItemID);
            Assert.Equal(EnumSyncItemType.Project, item.SyncItemType);
            Assert.Empty(read.UploadItemsInfo);
        }
    }
}
