using System.Collections;

namespace NorsaVex.Compass.Plot.Common
{
    /// <summary>
    /// This class is introduced to reduce the interrestion between the plot and its container (which is Xplorer)
    /// </summary>
    public class XplorerRessourceManager
    {
        public XplorerRessourceManager(Hashtable plotArray, PlotDataRequest plotDataRequest)
        {
            this.plotArray = plotArray;
            dataRequest = plotDataRequest;
        }

        public bool BlockByDialog = false;

        /// <summary>
        /// Updates are allowed only when at least one plot exists, no data load is running and no
        /// dialog has set BlockByDialog.
        /// </summary>
        public bool UpdateAllowed
        {
            get
            {
                return plotArray.Count > 0
                    && !dataRequest.IsLoadingData
                    && !BlockByDialog;
            }
        }

        Hashtable plotArray;
        PlotDataRequest dataRequest;
    }
}
