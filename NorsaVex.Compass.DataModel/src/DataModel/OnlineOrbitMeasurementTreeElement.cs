/*
 * An online orbit measurement node that keeps all the behaviour of ResourceMeasurementTreeElement.
 */
using System;
using System.Windows.Forms;
using System.Xml.Serialization;

using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataModel.Plot;

using NorsaVex.CompassCore.DataCollectorFacade.DataModel;


namespace NorsaVex.Compass.DataModel
{
    [Serializable]
    class OnlineOrbitMeasurementTreeElement : ResourceMeasurementTreeElement
    {
        public OnlineOrbitMeasurementTreeElement(NodeKey key, TreeView tree, CacheKey[] children, WebServiceDef.LogViewService.PlantTreeNode nodeFromServer)
            : base(key, tree, children, nodeFromServer)
        {
        }

        /// <summary>
        /// This override alone sets the class apart from its base; labels, save name, cache key and
        /// plot extension are inherited.
        /// </summary>
        public override CommonDataModel.NodeType Type => CommonDataModel.NodeType.ONLINEORBIT_TYPE;
    }
}
