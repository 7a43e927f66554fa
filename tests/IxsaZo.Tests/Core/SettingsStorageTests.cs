using System;
using System.Threading.Tasks;
using IxsaZo.Support;
using Xunit;

namespace IxsaZo.Tests.Core
{
    [Collection(ServiceCollection.Name)]
    public class SettingsStorageTests
    {
        private static async Task<SettingsStorage> LoadStore()
        {
            // A store as the app makes it at start, reading what the cache holds.
            var store = (SettingsStorage)Activator.CreateInstance(typeof(SettingsStorage), nonPublic: true);
            await store.Initialize(IxsaZoApplication.SettingsApplicationName);
            return store;
        }

        [Fact]
        public async Task ASavedSettingIsThereAgainAfterTheStoreIsReloadedAndARemovedOneIsNot()
        {
            var key = "SettingsStorageTests." + Guid.NewGuid().ToString("N");
            var store = await LoadStore();
            store.Add(key + ".Count", 42L);
            store[key + ".Name"] = "kept";
            store.Add(key + ".Gone", true);
            store.Remove(key + ".Gone");
            await store.Save();

            var reloaded = await LoadStore();

            Assert.True(reloaded.TryGetValue(key + ".Count", out long count));
            Assert.Equal(42L, count);
            Assert.True(reloaded.TryGetValue(key + ".Name", out string name));
            Assert.Equal("kept", name);
            Assert.False(reloaded.ContainsKey(key + ".Gone"));
        }
    }
}
