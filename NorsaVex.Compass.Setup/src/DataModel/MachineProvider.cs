/*
 * Wraps a RequestMachine that holds one machine's setup data and raises its own Changed event, and
 * delegates loading, saving and change checks to it. The provider passes those changes on to its
 * own listeners through Notify, but only while the data is ready.
 */
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.Setup.CompassSimulator;
using log4net;

namespace NorsaVex.Compass.Setup.DataModel
{
	public class MachineProvider : BaseProvider
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(MachineProvider));
		private RequestMachine machine;
		public MachineProvider(NodeKey key)
			: base(key)
		{
			nodeKey = key.ToString();
            cacheKey = new CacheKey(typeof(MachineSetupData), key);
			machine = new RequestMachine(key);
		}


        public MachineSetupData Machine
        {
            get
            {
                return machine.Machine;
            }
        }

        public override bool IsLoaded
        {
            get { return machine.DataReady; }
        }
		
		/// <summary>
		/// When the data is already loaded this only notifies again. Otherwise the old
		/// RequestMachine is cleaned up and unhooked first, so it can no longer call
		/// machine_Changed. A new one is then initialized with fromserver and hooked up.
		/// </summary>
		private void DoRequest(bool fromserver)
		{
			if (IsLoaded)
				machine_Changed(this.Key);
			else
			{
				log.Debug(  "DoRequest Machine");
				if (machine != null)
				{
					machine.Cleanup();	
					machine.Changed -= machine_Changed;
				}
                
                machine = new RequestMachine(Key);

				log.Debug("Initialize Machine");
                machine.Initialize(fromserver);
				machine.Changed += machine_Changed;
                
				log.Debug("Changed Machine");
				machine_Changed(this.Key);
				log.Debug( "Exit Request Machine");
			}
		}
         
		public override void DoSRequest(bool fromserver)
		{
			DoRequest(fromserver);
		}

        /// <summary>
        /// Sets Changes in the Existing Machine
        /// </summary>
        public void Update(MachineSetupData data)
        {
            machine.SaveChanges(data);
        }

		public override void Update()
		{
			machine.CheckChanges();
		}

		public override void Unregister()
		{
			base.Unregister();
			machine.Cleanup();
		}

		private void machine_Changed(NodeKey key)
		{
			if (IsLoaded)
				Notify();
		}
	}
}
