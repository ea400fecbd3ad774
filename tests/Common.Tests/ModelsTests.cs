/*
 * Checks the JSON shape of GameVersion and VersionLink with Newtonsoft.Json. totalSize is the sum
 * of the patches' file_size values, 1.5 + 2 = 3.5, and 0 when there are no patches. New patches
 * start in PENDING, and a serialize and deserialize round trip keeps both the patch fields and the
 * total.
 */
using Common.Models;
using Newtonsoft.Json;
using Xunit;

namespace Common.Tests
{
    public class ModelsTests
    {
        [Fact]
        public void GameVersionSumsPatchSizesAndRoundTrips()
        {
            var version = JsonConvert.DeserializeObject<GameVersion>(
                "{\"id\":2,\"version\":\"1.1\",\"patches\":[{\"ver\":\"1.0.1\",\"file_size\":1.5},{\"ver\":\"1.1\",\"file_size\":2}]}");
            Assert.Equal(3.5, version.totalSize);
            Assert.Equal(PatchInfo.State.PENDING, version.patches[0].state);
            Assert.Equal(0, new GameVersion().totalSize);

            // The total must be rebuilt from the patches after a round trip, not lost or counted
            // twice.
            var again = JsonConvert.DeserializeObject<GameVersion>(JsonConvert.SerializeObject(version));
            Assert.Equal("1.0.1", again.patches[0].ver);
            Assert.Equal(3.5, again.totalSize);

            var link = JsonConvert.DeserializeObject<VersionLink>(
                "{\"id\":2,\"version\":\"1.1\",\"links\":[{\"link\":\"p.rar\",\"hash\":\"h\",\"size\":10}]}");
            Assert.Equal(10, link.links[0].size);
            Assert.Equal("p.rar", JsonConvert.DeserializeObject<VersionLink>(JsonConvert.SerializeObject(link)).links[0].link);
        }
    }
}
