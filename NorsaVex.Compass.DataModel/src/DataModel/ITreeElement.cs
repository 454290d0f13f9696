/*
 * Interfaces for nodes of the plant tree: each element has a structured id (server, database,
 * node, machine state, measurement), a cache key, a node type and state, a parent and children,
 * and can be unbound or disposed. A list interface exposes elements by index.
 */
using System;
using System.Collections;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;

namespace NorsaVex.Compass.DataModel
{
    public interface ITreeElement : IModel, IDisposable
    {
        ITreeElementId Id { get; }

        bool IdValid { get; }

        CacheKey CacheKeyObj { get; }

        NodeType Type { get; }

        string NameInTree { get; }

        object GetExtension(string extension);

        NodeStateEnum NodeState { get; }

        string NodeStateEnumString { get; }

        string NodeStateEnumStringDataCache { get; }

        /// <summary>
        /// Children are cache keys, not elements; callers resolve each one through the data cache,
        /// as MoDMachineElementCreator does.
        /// </summary>
        CacheKey[] Children { get; }

        bool EnableStatus { get; }

        TrafficLightInfo TrafficLight { get; }

        string NodeIdString { get; }

        string HeaderString { get; }

        string SaveName { get; }

        ITreeElement Parent { get; }

        NodeKey PlotKey { get; }

        void Unbind();
    }

    public interface ITreeElementId
    {
        string Server { get; }

        string Database { get; }

        string NodeName { get; }

        bool Is6000Node { get; }

        string MachineStateName { get; }

        MeasurementId Measurement { get; }
    }

    public interface ITreeElementList : IEnumerable, IModel
    {
        int Count { get; }

        ITreeElement this[int index] { get; }
    }
}
