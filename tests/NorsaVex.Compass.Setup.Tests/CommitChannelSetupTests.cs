/*
 * Commits a channel deletion through CommitChannelSetup against the SetupFixture's server. With
 * nothing stored, the delete reports Unchanged. With the channel saved under an original storage
 * and under the plain header, BeginSync leaves the server's copy marked Deleted.
 */
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.Setup;
using NorsaVex.Compass.Setup.CompassSimulator;
using NorsaVex.Compass.Setup.DataModel;
using Xunit;

namespace NorsaVex.Compass.Setup.Tests
{
    public class CommitChannelSetupTests : IClassFixture<SetupFixture>
    {
        private readonly SetupFixture f;

        public CommitChannelSetupTests(SetupFixture fixture)
        {
            f = fixture;
        }

        /// <summary>
        /// The channel id and display index are the same number, the machine name is the given text
        /// and there are no generic parameters.
        /// </summary>
        private static ChannelSetupDataEx Channel(int id, string name) =>
            new ChannelSetupDataEx { ChannelId = id, DisplayIndex = id, ChannelSetting = new BaseChannelSetup { MachineName = name }, AllGeneric = new GenParameter[0] };

        private CommitChannelSetup DeleteCommit(string key) =>
            new CommitChannelSetup(f.Server.ServerName, new WServerHeader(key).W, new CommitKey(new NodeKey(key)) { State = SetupStatus.Deleted },
                new ChannelProvider(new NodeKey(key)), null, null);

        [Fact]
        public void DeletedChannelWithoutOriginalIsPrepared()
        {
            var commit = DeleteCommit(f.Key("PlantX/8"));

            Assert.Equal(SetupStatus.Unchanged, commit.GetState());
        }

        [Fact]
        public void DeletedChannelNotInCacheIsSavedAsDeleted()
        {
            string key = f.Key("PlantY/8");
            var org = new WServerHeader(key).W;
            // The first save goes to a header whose database is OriginalStorage and the second to
            // the plain header, so the channel exists in both before the delete is committed.
            org.Database = "OriginalStorage";
            f.LocalService().SaveChannel(org, key, Channel(8, "fan"));
            f.LocalService().SaveChannel(new WServerHeader(key).W, key, Channel(8, "fan"));

            var commit = DeleteCommit(key);
            commit.BeginSync();

            f.Remote().LoadChannel(new WServerHeader(key).W, key, out ChannelSetupDataEx onServer);
            Assert.Equal(SetupStatus.Deleted, onServer.State);
        }
    }
}
