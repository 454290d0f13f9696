// Added: types the current code uses only as cache key types (TreeElement.CreateMachineSetupCacheKey,
// CreateResourceSetupCacheKey, DynamicLimitProvider, SetupChangedHandler.RegisterPseudoElement); the first commit names them but does not declare them.
namespace NorsaVex.Compass.DataModel
{
    public interface IMachineSetupTreeElement : ITreeElement
    {
    }

    public interface IResourceSetupTreeElement : ITreeElement
    {
    }

    public interface IDynamicLimits : ILimits
    {
    }

    /// <summary>The type under which the pseudo elements of a module (status items under "/8") are pushed.</summary>
    public class ResourceNodeElement
    {
    }
}
