/*
 * Declares the contracts between the data collector's connections and the client's data cache. A
 * server connection and the connection service both register an ICacheHandler per Type, which
 * turns received objects into cache entries. Commands, plot requests and typed queries go either
 * to one IServerConnection or, naming the server by string, through IConnectionService.
 * IDataCacheWrapper stores entries by CacheKey and lets listeners subscribe to one key or to a
 * whole Type.
 */
using System;
using System.Collections.Generic;
using NorsaVex.Compass;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.CompassCore.DataCollectorFacade.Commands;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;

namespace NorsaVex.CompassCore.DataCollectorFacade.Interfaces
{
    /// <summary>Turns the objects a connection receives for one type into entries of the data cache.</summary>
    public interface ICacheHandler
    {
        /// <summary>
        /// Both request and data arrive as object, so each handler must cast them to the forms its
        /// type uses.
        /// </summary>
        void Convert(Type type, object request, object data);

        object Validate(object request);
    }

    /// <summary>The connection to one server (backend, setup system connection, preferences).</summary>
    public interface IServerConnection
    {
        /// <summary>
        /// The state reported here is a string, unlike the ConnectionState enum that GetState
        /// returns.
        /// </summary>
        event EventHandler<string> StateChanged;

        event EventHandler DatabaseSelectionChanged;

        event EventHandler<NodeKey> DatabaseSetupChanged;

        string Server { get; }

        ConnectorType Type { get; }

        bool IsOnline { get; }

        bool IsSafetySystem { get; }

        bool IsWindowsCvm { get; }

        /// <summary>
        /// Holds database names as strings, while GetDatabaseList answers with DbEntry objects.
        /// </summary>
        List<string> DatabaseList { get; set; }

        void Connect();

        void Disconnect();

        ConnectionState GetState();

        List<string> Version();

        List<DbEntry> GetDatabaseList();

        bool CanHandle(Type objectType);

        /// <summary>
        /// Only one handler is keyed per Type, and UnRegister takes just the Type, not the handler.
        /// </summary>
        void Register(Type objectType, ICacheHandler handler);

        void UnRegister(Type objectType);

        /// <summary>
        /// Only Subscribe reports an outcome; UnSubscribe must be given the same request and key to
        /// match.
        /// </summary>
        bool Subscribe(ConnectionRequestType request, NodeKey key);

        void UnSubscribe(ConnectionRequestType request, NodeKey key);

        void Invoke(ServerCommand command);

        void Invoke(PlotDataCommand command);

        /// <summary>
        /// Of the three Invoke overloads only the query returns a result; the class constraint lets
        /// that result be null, so callers should check it.
        /// </summary>
        TReturn Invoke<TReturn>(ServerQuery query) where TReturn : class;
    }

    /// <summary>The connection service (published by the data collector plug-in).</summary>
    public interface IConnectionService : NorsaVex.Compass.Plugin.IPluginService
    {
        event GlobalDelegates.ObjectDelegate ServerConnectionChanged;

        event EventHandler<NodeKey> DatabaseSetupChanged;

        event EventHandler<ConnectionListChangedArgs> ConnectionListChanged;

        event EventHandler<ConnectionStateChangedArgs> ServerConnectionStateChanged;

        bool IsSafetySystem { get; }

        IServerConnection CreateConnection(string serverUrl, ConnectorType connector);

        IServerConnection GetConnection(string serverUrl);

        List<IServerConnection> GetConnections();

        bool IsServerOnline(string server);

        bool IsCVMWindowsServer(string server);

        void Connect(IServerConnection connection);

        void Disconnect(IServerConnection connection);

        void RemoveConnection(IServerConnection connection);

        /// <summary>
        /// Unlike IServerConnection.Register, attaching returns a bool the caller can test.
        /// </summary>
        bool Attach(Type soapType, ICacheHandler cacheHandler);

        void Detach(Type soapType);

        ICacheHandler GetHandler(Type soapType);

        void SendCommand(string server, PlotDataCommand command);

        void SendCommand(string server, ServerCommand command);

        /// <summary>
        /// Takes the same ServerQuery and class constraint as IServerConnection.Invoke, with the
        /// server named by string.
        /// </summary>
        TReturn SendQuery<TReturn>(string server, ServerQuery query) where TReturn : class;

        bool Subscribe(ConnectionRequestType request, NodeKey key);

        void UnSubscribe(ConnectionRequestType request, NodeKey key);

        IMachinestateNames MachinestateNames(string server);

        bool IsSetup(NodeKey key);
    }

    /// <summary>The client's data cache as the data model publishes it.</summary>
    public interface IDataCacheWrapper : NorsaVex.Compass.Plugin.IPluginService
    {
        void Insert(CacheKey cacheKey, object item);

        void Remove(CacheKey cacheKey);

        void RemoveAndNotify(CacheKey cacheKey);

        void Flush(NodeKey key);

        void Cleanup(Type type);

        object Get(CacheKey cacheKey);

        bool Contains(CacheKey cacheKey);

        /// <summary>
        /// A handler can listen to one key or to every key of a Type, and must be unsubscribed the
        /// same way.
        /// </summary>
        void Subscribe(CacheKey cacheKey, DelegateForCacheKey handler);

        void Subscribe(Type type, DelegateForCacheKey handler);

        void Unsubscribe(CacheKey cacheKey, DelegateForCacheKey handler);

        void Unsubscribe(Type type, DelegateForCacheKey handler);

        NodeType GetTypeOfTreeElement(NodeKey nodeKey);

        /// <summary>Builds a cache entry of a special class from the arguments and inserts it under nodeKey.</summary>
        void InsertSpecial(SpecialDataCacheClasses className, NodeKey nodeKey, params object[] arguments);
    }
}
