// Stand-in for Opc.Da (the OPC Foundation .NET API, not served as a package): only ItemValueResult, the type of
// a read-callback argument in the setup controller (002).
namespace Opc.Da
{
    /// <summary>One item's value in an asynchronous read result.</summary>
    public class ItemValueResult
    {
        public string ItemName { get; set; }
        public object Value { get; set; }
    }
}
