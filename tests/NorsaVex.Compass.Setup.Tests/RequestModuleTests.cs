/*
 * Updates a module through a ModuleProvider whose plant is not cached, then reads the saved
 * channel list back from the local service.
 */
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.Setup.CompassSimulator;
using NorsaVex.Compass.Setup.DataModel;
using Xunit;

namespace NorsaVex.Compass.Setup.Tests
{
    public class RequestModuleTests : IClassFixture<SetupFixture>
    {
        private readonly SetupFixture f;

        public RequestModuleTests(SetupFixture fixture)
        {
            f = fixture;
        }

        /// <summary>As the setup controller saves a module: its plant tree is not in the cache.</summary>
        [Fact]
        public void ModuleOfAPlantNotCachedIsSaved()
        {
            string key = f.Key("PlantM/12");
            var provider = new ModuleProvider(new NodeKey(key));
            Assert.False(provider.IsLoaded);

            // The single channel with id 3 is what the list read back must return as its
            // ChannelNodeId.
            provider.Update(new SMMSetupData { SMMId = 12, ChannelList = new[] { new ChannelSetupData { ChannelId = 3, DisplayIndex = 1 } } });

            f.LocalService().GetSMMChannelList(new WServerHeader(key).W, key, f.Key("PlantM/11"), out ChannelResource[] saved);
            Assert.Equal(3, Assert.Single(saved).ChannelNodeId);
        }
    }
}
