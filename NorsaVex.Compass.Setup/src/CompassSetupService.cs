/*
 * Runs the setup-mode side of the plugin for a node. It checks the node's setup interface version
 * and clears the node's files before setup. It fetches measurements and generic parameters through
 * providers and passes commit requests to the shared SetupModel command object. It also tells
 * views about changes by raising events. The measurement provider from the latest RemoteLoadMeas
 * call is kept and exposed through MeasPro, which stays null until a load with a non-null key.
 */
using System.Collections;
using System.Diagnostics;
using System.Runtime.Remoting;
using System.Windows.Forms;

using log4net;

using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.Plugin;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.DataModel.Providers;

namespace NorsaVex.Compass.Setup
{
    public class CompassSetupService : IPluginService, ISetupService
    {

		private static readonly ILog log = LogManager.GetLogger( typeof( CompassSimulator.SetupServer ) );

		private GenericParameterProvider gp = null;
		private MeasurementProvider      mp = null;

        public event System.EventHandler ShowGrid;
		public event System.EventHandler ShowProperty;
        public event System.EventHandler UpdateTree;
        public event System.EventHandler Changed;

        /// <summary>
        /// Name, Description and ServiceType all return the full name of ISetupService.
        /// </summary>
        public string Description { get { return Name; } }
        public string Name { get { return typeof(ISetupService).FullName; } }
        public string ServiceType { get { return Name; } }
        public class SetupHasChangedEventArgs : System.EventArgs
        {
            /// <summary>
            /// The list is stored as a reference, so the caller that raises the event and every
            /// handler share the same list instance.
            /// </summary>
            public System.Collections.ArrayList SetupHasChangedOutput;
            public SetupHasChangedEventArgs(System.Collections.ArrayList SetupHasChangedOutput)
            {
                this.SetupHasChangedOutput = SetupHasChangedOutput;
            }
        }

        public delegate void SetupHasChangedEventHandler(object obj, CompassSetupService.SetupHasChangedEventArgs SetupHasChangedInformation);
        public event SetupHasChangedEventHandler SetupHasChanged;

		/// <summary>
		/// prepare setupmode and check version/interface compatibility
		/// </summary>
		/// <returns>false if the setup interface is not compatible, otherwise true</returns>
        public bool Save(CommonDataModel.NodeKey key)
		{
			log.Debug( "start setupmode" );

			SystemVersionProvider sysProvider = new SystemVersionProvider(key);			
			// The version request must finish before IsSetupInterfaceCompatible is read; if the
			// check fails, a localized message is shown and the node's files are left untouched.
			sysProvider.DoSRequest(true);
			if (!sysProvider.IsSetupInterfaceCompatible)
			{
                MessageBox.Show(SetupTextRepository.Instance.GetText("Setup.IncompatibleInterface.text"));
				return false;
			}

			log.Debug( "Version Check" );

            // Cleanup runs only after the compatibility check has passed.
            SetupModel.Instance.FileHandler.CleanupFiles(key);

            return true;
		}
        public void LocalLoad(NodeKey key)
        {
        }
        public void NotifiView()
        {
            // Checking for null lets the method be called safely when no view has subscribed.
            if (UpdateTree != null)
                UpdateTree(this, System.EventArgs.Empty);
        }
        public void NotifySetupHasChanged(SetupHasChangedEventArgs e)
        {
            if (SetupHasChanged != null)
                SetupHasChanged( this, e );
        }

        public void RemoteCommit( NodeKey key )
		{
            SetupModel.Instance.Command.Commit(key);
		}
		
		public void RemoteCommitChannel( NodeKey key )
		{
			SetupModel.Instance.Command.CommitChannel(key);
		}

		/// <summary>
		/// load measurements from remote
		/// </summary>
		public void RemoteLoadMeas( NodeKey key )
		{
			if ( null != key )
			{
				// This replaces any earlier provider, so MeasPro reflects the most recent key; a
				// null key keeps the old provider and raises no Changed event.
				mp = new MeasurementProvider(key);
				mp.DoSRequest(true);

                meas_loaded(key);
			}
		}

		/// <summary>
		/// Load generic parameters from remote; convert them into DynamicSetupLimits structure.
		/// </summary>
        public DynamicSetupLimits RemoteLoadGeneric( NodeKey key )
		{
            // The result stays null if the key is null, if loading or conversion throws, or if the
            // provider has no parameters, so callers must handle null.
            DynamicSetupLimits _result = null;

			if ( null != key )
			{
                try
                {
                    this.gp = new GenericParameterProvider(key);
                    // A request is sent only when the new provider does not already report itself
                    // as loaded.
                    if (!this.gp.IsLoaded)
                        this.gp.DoSRequest(true);
                    if (this.gp.Parameters != null)
                    {
                        _result = SetupModel.Converter.ConverTMultiLimits(key, this.gp.Parameters);
                    }
                }
                catch (System.Exception e)
                {
                    // The error is logged with only the exception message and is not rethrown, so
                    // the caller sees just a null result.
                    log.Error(string.Format("Failed to load / convert generic Parameter from {0}: {1}", key, e.Message));
                }
			}
            return _result;
		}

		public void RemoteSaveMeas( MeasurementProvider data )
		{
            // The channel is updated only for a loaded provider; otherwise the call does nothing.
            if (data.IsLoaded)
                data.Channel.Update();
        }

		private void meas_loaded(NodeKey key)
		{
			if ( null != Changed )
			{
				// The node key is passed as the sender instead of this service, so handlers must
				// cast sender to NodeKey.
				Changed.Invoke( key, System.EventArgs.Empty );
			}
		}

		public void Commit(NodeKey key)
        {
        }
        public void Delete(NodeKey key)
        {
        }


        public void HandleProperty( NodeKey key )
		{
			if ( null != ShowProperty )
			{
				// As with Changed, the sender is the node key whose properties should be shown.
				ShowProperty.Invoke( key, System.EventArgs.Empty );
			}
		}

		public void HandleResource(NodeKey key)
        {
        }


		/// <summary>
		/// return the measurement provider
		/// </summary>
		public MeasurementProvider MeasPro{	get {return mp;}	}

    }
}
