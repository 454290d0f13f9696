/*
 * Declares an empty class that holds no code or data.
 */
namespace NorsaVex.Compass.DataModel
{
    public class NamespaceDoc
    {
    }
}
