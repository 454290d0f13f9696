using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.Setup.CompassSimulator;

namespace NorsaVex.Compass.Setup
{
    /// <summary>
    /// An element of the setup being edited as kept in SetupCache; SetupMainPlugin follows the
    /// changes of these to keep the plant names in the tree up to date.
    /// </summary>
    public interface ISetupElement
    {
        NodeKey Key { get; }

        SetupNodeType Type { get; }

        string NameInTree { get; }
    }
}
