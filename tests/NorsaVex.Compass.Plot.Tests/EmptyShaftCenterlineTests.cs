using System.Windows.Forms;
using NorsaVex.Compass;
using NorsaVex.Compass.DataCollector.DataCollector;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.Plot.Xplorer;
using Xunit;

namespace NorsaVex.Compass.Plot.Tests
{
    /// <summary>The shaft centreline window made without a model: it starts with an empty plot model.</summary>
    public class EmptyShaftCenterlineTests
    {
        [Fact]
        public void AShaftCenterlineWindowIsMadeWithoutMeasurements()
        {
            // What the client's shell gives each plot window: its server connections and the UI thread's control.
            if (DataModelSubsystem.ConnectionService == null)
                DataModelSubsystem.ConnectionService = new ConnectionService();
            if (GlobalSettings.ThreadTransferChannel == null)
                GlobalSettings.ThreadTransferChannel = new Control();

            using (var xplorer = new ShaftCenterlineXplorer())
            {
                Assert.Empty(xplorer.Settings.ShowMeasurements);
            }
        }
    }
}
