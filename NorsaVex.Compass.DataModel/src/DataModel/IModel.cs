/*
 * Contracts for load state reported per object and per named property, a Changed event with a
 * loaded flag, and an update server driven by string keys.
 */
using System;

namespace NorsaVex.Compass.DataModel
{
    public interface ILoadStatus
    {
        LoadStatus ObjectLoadStatus { get; }

        LoadStatus PropertyLoadStatus(string propertyName);
    }

    public interface IModel
    {
        event EventHandler Changed;

        bool IsLoaded { get; }
    }

    public interface IUpdateServer
    {
        void ForceUpdate(string queryKey);

        void Push();

        void RegisterUpdate(string key);

        void UnregisterUpdate(string key);

        void Stop();
    }
}
