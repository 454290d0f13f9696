/*
 * A CMM setup provider for a key with nothing stored stays unloaded after DoSRequest(false), and
 * OrgUpdate then reports false.
 */
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.Setup.DataModel;
using Xunit;

namespace NorsaVex.Compass.Setup.Tests
{
    public class RequestCMMSetupTests : IClassFixture<SetupFixture>
    {
        private readonly SetupFixture f;

        public RequestCMMSetupTests(SetupFixture fixture)
        {
            f = fixture;
        }

        [Fact]
        public void CmmWithNothingStoredStaysNotLoaded()
        {
            var provider = new CMMSetupProvider(new NodeKey(f.Key("PlantQ/3")));

            provider.DoSRequest(false);

            Assert.False(provider.IsLoaded);
            Assert.False(provider.OrgUpdate());
        }
    }
}
