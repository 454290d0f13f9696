/*
 * Exposes the last spectrum of a tree element as cached in DataCache under a Spectrum-typed key.
 * The Changed accessors couple handler registration to the server subscription and the cache
 * notification. PushAll requests spectra from a server without needing an instance.
 */
using System;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.WebServiceDef.PlotServer;
using NorsaVex.Compass.DataCollector.DataCollector;
using NorsaVex.CompassCore.DataCollectorFacade.Commands;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;

namespace NorsaVex.Compass.DataModel
{
    public class LastSpectrumProvider : ProviderBase
    {
		#region inner
		public LastSpectrumProvider(ITreeElement treeElement)
        {
            // The cast throws InvalidCastException for an element that is not a TreeElement.
            this.nodeKey = ((TreeElement)treeElement).key.ToString();
            this.cacheKey = new CacheKey(typeof(Spectrum), this.nodeKey);
        }

        /// <summary>
        /// Sends the LastSpectrum request to the named server, with no arguments.
        /// </summary>
        public static void PushAll(string server)
        {
            ServerCommand cmd = new ServerCommand();
            cmd.Command = ServerCommandType.SendToConnection;
            cmd.Request = ConnectionRequestType.LastSpectrum;
            cmd.ArgList = null;
            DataModelSubsystem.ConnectionService.SendCommand(server, cmd);
        }
        
        public Spectrum Spectrum
        {
            get
            {
                Spectrum a = DataCache.Get(cacheKey) as Spectrum;
                if (a != null)
                {
                    return a;
                }
                // Returns a new, unstored Spectrum when nothing is cached. Callers should check
                // IsLoaded to tell it apart from real data.
                return new Spectrum();
            }
        }

        /// <summary>
        /// Each add or remove also subscribes or unsubscribes the connection service and DataCache,
        /// so every added handler must later be removed.
        /// </summary>
        protected override event EventHandler Changed
        {
            add
            {
                this.changed += value;
                DataModelSubsystem.ConnectionService.Subscribe(ConnectionRequestType.LastSpectrum, new NodeKey(nodeKey));
				DataCache.Subscribe(cacheKey, Updated);
            }
            remove
            {
                this.changed -= value;
                DataModelSubsystem.ConnectionService.UnSubscribe(ConnectionRequestType.LastSpectrum, new NodeKey(nodeKey));
				DataCache.Unsubscribe(cacheKey, Updated);
            }
        }

        public override bool IsLoaded
        {
            get
            {
                return DataCache.Get(cacheKey) as Spectrum != null;
            }
        }

        #endregion
	}
}
