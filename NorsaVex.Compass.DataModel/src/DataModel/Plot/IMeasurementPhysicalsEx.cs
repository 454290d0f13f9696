/*
 * Read-only description of a measurement's physical setup: units, scaling (sensitivity, offset,
 * log or dB), flags for relay, phase, RPM and DC kinds, spectrum size, and links to related
 * reference, monitored, tachometer and Y channels. Related nodes are exposed both as ITreeElement
 * and as NodeKey. It declares its own Changed event and IsLoaded flag rather than extending
 * IModel.
 */
using System;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;

namespace NorsaVex.Compass.DataModel.Plot
{
    public interface IMeasurementPhysicalsEx
    {
        event EventHandler Changed;

        bool IsLoaded { get; }

        string Unit { get; }

        string UnitExtended { get; }

        string PhysicalParameter { get; }

        bool IsDbUnit { get; }

        bool IsHanning { get; }

        MeasurementPhysicalsEx.DigitalStates DigitalInput { get; }

        bool IsLogScale { get; }

        bool IsCompassRelay { get; }

        bool IsTripRelay { get; }

        bool IsAlertRelay { get; }

        bool IsPhaseMeasurement { get; }

        bool IsCalculatedRpm { get; }

        bool IsPrimaryDCMeasurement { get; }

        bool UseChannelUnitGapVoltage { get; }

        MeasurementPhysicalsEx.ParameterClass MeasurementParameter { get; }

        bool IsOnActive { get; }

        ITreeElement ReferenceMeasurement { get; }

        NodeKey ReferenceKey { get; }

        double ReferenceMax { get; }

        double ReferenceMin { get; }

        int LinesOfSpectrum { get; }

        bool IsSpectrumTracking { get; }

        WebServiceDef.LogViewService.MeasName MonitoredMeasName { get; }

        NodeKey MonitoredKey { get; }

        ITreeElement MonitoredMeasurement { get; }

        ITreeElement TachoChannel { get; }

        NodeKey TachoChannelKey { get; }

        ITreeElement YChannel { get; }

        NodeKey YChannelKey { get; }

        double SensorAngle { get; }

        double Sensitivity { get; }

        double Offset { get; }

        string SensitivityUnit { get; }

        string ChannelUnit { get; }

        /// <summary>
        /// Returns a CacheKey, the same key type ITreeElement uses for itself and its children.
        /// </summary>
        CacheKey GetTreeElementCacheKey();
    }
}
