/*
 * Four processing stages, with None as the zero default, then Activate, Execute and Deactivate.
 */
namespace NorsaVex.CMM.Processing
{
    public enum EProcessingState
    {
        None,
        Activate,
        Execute,
        Deactivate
    }
}
