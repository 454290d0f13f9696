// Stands in for the commercial chart control ChartFX.WinForms: its Data and DataProcessor
// namespaces, which the plots import without using a type from them.
namespace ChartFX.WinForms.Data { internal static class NamespaceMarker { } }
namespace ChartFX.WinForms.DataProcessor { internal static class NamespaceMarker { } }
