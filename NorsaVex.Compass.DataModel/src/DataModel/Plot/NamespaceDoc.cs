/*
 * Declares an empty public class with no members, fields or behavior.
 */
namespace NorsaVex.Compass.DataModel.Plot
{
    public class NamespaceDoc
    {
    }
}
