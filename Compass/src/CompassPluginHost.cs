namespace NorsaVex.Compass
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Forms;
    using log4net;

    using NorsaVex.Compass.Plugin;
    using NorsaVex.Compass.Subsystem;

    /// <summary>
    /// The plug-in host of Compass. It offers the shell's own services (menu, toolbar, status bar,
    /// tool windows, sheets) and those of the plug-ins under their interface's full name. The
    /// plug-ins are the IPluginAdaptor types of the assemblies named in App.config "Plugins"
    /// (separated by ';', looked up beside the exe; a missing one is skipped). Load order: every
    /// plug-in is created and gets the host, their services are collected, then OnLoad runs for
    /// each, then Start for each subsystem, and the user logs in. Closing runs Stop, then OnUnLoad, in reverse order.
    /// </summary>
    public class CompassPluginHost : IPluginHost
    {
        public const string PluginsKey = "Plugins";

        private static readonly ILog log = LogManager.GetLogger(typeof(CompassPluginHost));

        private readonly Dictionary<string, IPluginService> services = new Dictionary<string, IPluginService>();

        private readonly List<IPluginAdaptor> plugins = new List<IPluginAdaptor>();

        public CompassPluginHost(ApplicationWindow applicationWindow, StatusStrip statusStrip)
        {
            WorkSheetService = new WorkSheetService(applicationWindow);
            AddService(new MenuService(applicationWindow));
            AddService(new ToolbarService(applicationWindow));
            AddService(new StatusBarService(statusStrip));
            WindowService windowService = new WindowService(applicationWindow);
            AddService(windowService);
            AddService(WorkSheetService);
            AddService(new NoLicenceAOLManagerService());
            TreeService = new PlantTreeService(windowService, this);
            AddService(TreeService);
            services[typeof(ISelectedNodeService).FullName] = TreeService;
            AddService(new TreeNodeContextMenuService(TreeService));
            AddService(new WebRequestService(statusStrip));
            AddService(new HelpService());
            UserService = new SignInUserService();
            AddService(UserService);
            AddService(new UserPreferenceService(UserService));
        }

        internal WorkSheetService WorkSheetService { get; private set; }

        /// <summary>The plug-in assemblies LoadPlugins loads, separated by ';' (App.config "Plugins").</summary>
        public string PluginNames { get; set; } = ConfigurationManager.AppSettings[PluginsKey] ?? string.Empty;

        /// <summary>The plant tree tool window.</summary>
        public PlantTreeService TreeService { get; private set; }

        /// <summary>The sign-in: the configured user logs in once the plug-ins are started.</summary>
        public SignInUserService UserService { get; private set; }

        /// <summary>The plug-ins loaded, in load order.</summary>
        public IList<IPluginAdaptor> Plugins
        {
            get { return plugins.AsReadOnly(); }
        }

        #region IPluginHost

        public bool HasPluginService(string serviceType)
        {
            return services.ContainsKey(serviceType);
        }

        public IPluginService GetPluginService(string serviceType)
        {
            IPluginService service;
            services.TryGetValue(serviceType, out service);
            return service;
        }

        #endregion

        private void AddService(IPluginService service)
        {
            services[service.ServiceType] = service;
        }

        /// <summary>Loads the plug-ins of the assemblies named in PluginNames.</summary>
        public void LoadPlugins()
        {
            string names = PluginNames;
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            var assemblies = new List<Assembly>();
            foreach (string name in names.Split(';').Select(n => n.Trim()).Where(n => n.Length > 0))
            {
                string file = Path.Combine(folder, name + ".dll");
                if (!File.Exists(file))
                {
                    log.Info("Plug-in assembly not found, skipped: " + file);
                    continue;
                }
                assemblies.Add(Assembly.LoadFrom(file));
            }
            LoadPlugins(assemblies);
        }

        /// <summary>Creates the plug-ins of the given assemblies, collects their services and loads them.</summary>
        public void LoadPlugins(IEnumerable<Assembly> assemblies)
        {
            var loaded = new List<IPluginAdaptor>();
            foreach (Assembly assembly in assemblies)
            {
                foreach (Type type in LoadableTypes(assembly).Where(t => typeof(IPluginAdaptor).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract))
                {
                    IPluginAdaptor plugin = CreatePlugin(type);
                    plugin.PluginHost = this;
                    loaded.Add(plugin);
                    log.Info("Plug-in created: " + type.FullName);
                }
            }

            foreach (ISubSystemServices provider in loaded.OfType<ISubSystemServices>())
            {
                foreach (string serviceName in provider.SubSystemServices)
                {
                    IPluginService service = provider.GetServiceObject(serviceName);
                    if (service != null)
                    {
                        services[serviceName] = service;
                    }
                }
            }

            foreach (IPluginAdaptor plugin in loaded)
            {
                plugin.OnLoad();
                plugins.Add(plugin);
            }
        }

        /// <summary>
        /// The types of a plug-in assembly that load here: under Mono the types built on WPF (not
        /// there) fail to load, and the plug-in classes are taken from the rest.
        /// </summary>
        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                log.Warn("Some types of " + assembly.GetName().Name + " do not load: " + e.LoaderExceptions.FirstOrDefault()?.Message);
                return e.Types.Where(t => t != null);
            }
        }

        /// <summary>A singleton plug-in has a private constructor: its static Instance is used.</summary>
        private static IPluginAdaptor CreatePlugin(Type type)
        {
            if (typeof(ISingleton).IsAssignableFrom(type))
            {
                const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static;
                object instance = type.GetField("Instance", flags)?.GetValue(null) ?? type.GetProperty("Instance", flags)?.GetValue(null, null);
                if (instance != null)
                {
                    return (IPluginAdaptor)((ISingleton)instance).InstanceObject;
                }
            }
            return (IPluginAdaptor)Activator.CreateInstance(type, true);
        }

        /// <summary>Starts every loaded subsystem, then logs the user in (the plug-ins hear of it through NewUserLoggedIn).</summary>
        public void StartPlugins()
        {
            foreach (ISubsystem subsystem in plugins.OfType<ISubsystem>())
            {
                subsystem.Start();
            }
            UserService.Login();
        }

        /// <summary>Stops the subsystems that can stop, then unloads every plug-in, in reverse load order.</summary>
        public void UnloadPlugins()
        {
            var reverse = Enumerable.Reverse(plugins).ToList();
            foreach (ISubsystem subsystem in reverse.OfType<ISubsystem>())
            {
                if (subsystem.CanStop())
                {
                    subsystem.Stop();
                }
            }
            foreach (IPluginAdaptor plugin in reverse)
            {
                plugin.OnUnLoad();
            }
            plugins.Clear();
        }
    }
}
