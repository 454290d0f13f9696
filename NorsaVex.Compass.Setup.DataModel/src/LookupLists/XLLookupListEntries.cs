/*
 * Holds only compile-time string constants, so their values are copied into each caller when it is
 * built, and changing one means rebuilding the code that uses it.
 */
namespace NorsaVex.Compass.Setup.DataModel.LookupLists
{
    /// <summary>
    /// Names of the lookup item entries XLLookupList.GetItem/GetBaseItem search by.
    /// </summary>
    public static class XLLookupListEntries
    {
        public const string ItemIdPattern = "ItemID";
        public const string UserInterfacePattern = "UserInterface";
        public const string OPCValuePattern = "OPCValue";
        public const string DatabasePattern = "DatabaseValue";
        public const string LogicalValuePattern = "LogicalValue";
        public const string DefaultItemPattern = "DefaultItem";
        public const string FreeEntryItemPattern = "FreeEntryItem";
    }
}
