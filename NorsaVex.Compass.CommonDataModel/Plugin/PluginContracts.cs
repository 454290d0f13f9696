using System.Collections;
using NorsaVex.Compass.Plugin;

namespace NorsaVex.Compass.Plugin
{
    /// <summary>The host of the plug-ins (the Compass shell): it hands out the services by their interface's full name.</summary>
    public interface IPluginHost
    {
        bool HasPluginService(string serviceType);

        IPluginService GetPluginService(string serviceType);
    }

    /// <summary>A plug-in the host loads: it gets the host, then OnLoad; OnUnLoad when the host closes.</summary>
    public interface IPluginAdaptor
    {
        IPluginHost PluginHost { get; set; }

        string PluginType { get; }

        string PluginName { get; }

        void OnLoad();

        void OnUnLoad();
    }

    /// <summary>A service published through the host; ServiceType is the full name of its interface.</summary>
    public interface IPluginService
    {
        string Name { get; }

        string Description { get; }

        string ServiceType { get; }
    }
}

namespace NorsaVex.Compass.Subsystem
{
    /// <summary>A plug-in the host starts after every plug-in is loaded, and stops before unloading.</summary>
    public interface ISubsystem
    {
        void Start();

        bool CanStop();

        void Stop();
    }

    /// <summary>A plug-in that publishes services: their type names, and the service object for one of them.</summary>
    public interface ISubSystemServices
    {
        ArrayList SubSystemServices { get; }

        IPluginService GetServiceObject(string serviceName);
    }

    /// <summary>A plug-in that exists once; the host uses InstanceObject instead of creating it.</summary>
    public interface ISingleton
    {
        object InstanceObject { get; }
    }
}
