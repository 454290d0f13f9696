/*
 * Extension for deriving a related node key from an existing one.
 */
namespace NorsaVex.Compass.LogView
{
    using NorsaVex.Compass.CommonDataModel;

    public static class NodeKeyExtensions
    {
        /// <summary>
        /// Returns null for the root key and for server keys. Otherwise it builds a key from the
        /// text "{server}/{database}/1"; for server "S" and database "D" that is "S/D/1".
        /// </summary>
        public static NodeKey CorrespondingPlantKey(this NodeKey nKey)
        {
            if (nKey.IsRoot || nKey.IsServer)
            {
                return null;
            }

            return new NodeKey(
                string.Format(
                    "{0}/{1}/1",
                    nKey.Server,
                    nKey.Database));
        }

    }

}
