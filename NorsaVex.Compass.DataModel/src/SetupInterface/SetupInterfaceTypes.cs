/*
 * Forwards a save request for a node key to the subsystem's setup service, and holds a plain data
 * class of limit settings.
 */
using System.Xml.Serialization;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataModel;

namespace NorsaVex.Compass.SetupInterface
{
    public class SetupDataStorage
    {
        /// <summary>
        /// Returns false without saving when SetupService is null; otherwise returns the service's
        /// own result.
        /// </summary>
        public bool SaveDatabase(NodeKey plantkey)
        {
            // Rufe den Datenbank-Service auf, um diese zu Speichern
            return DataModelSubsystem.SetupService == null ? false : DataModelSubsystem.SetupService.Save(plantkey);
        }
    }

    public class LimitsParameter
    {
        public bool Enable;
        public float Offset;
        public float LogOffset;
        public int SmearingFactor;
    }
}
