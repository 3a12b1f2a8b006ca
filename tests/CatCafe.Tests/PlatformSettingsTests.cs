/*
 * Checks HasErrors on PlatformSettingsData. With true, the list {41, 43, 43} is rewritten in place
 * to {43}. A list holding only 41 has errors when false is passed and none when true is passed.
 */
using System.Collections.Generic;
using CatCafe.Data;
using Xunit;

namespace CatCafe.Tests
{
    public class PlatformSettingsTests
    {
        [Fact]
        public void OfflineDropsOnlyTheOfflineCodesOnce()
        {
            var settings = new PlatformSettingsData { errors = new List<int> { 41, 43, 43 } };
            Assert.True(settings.HasErrors(true));
            Assert.Equal(new List<int> { 43 }, settings.errors);

            var onlyOffline = new PlatformSettingsData { errors = new List<int> { 41 } };
            Assert.True(onlyOffline.HasErrors(false));
            Assert.False(onlyOffline.HasErrors(true));
        }
    }
}
