/*
 * Names the four outcomes a request can end with.
 */
namespace NorsaVex.CMM.Input.Samples {
    public enum RequestResult {
        Failed,
        Success,
        TooBusy,
        Ignored
    }
}
