/*
 * Links the channels of an SMM or VIM module to plant machines, finding each named machine or
 * creating it through the controller's commander, and supplies the plant's default machine. Each
 * name is resolved once per call and cached in a local table. The default machine is taken from
 * the plant's cached property, then from a child element flagged as default, and created only as a
 * last resort.
 */
using System;
using System.Windows.Forms;
using System.Collections;

using NorsaVex.Compass.Setup.XmlTransmitter;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.DataModel.LookupLists;
using NorsaVex.Compass.Setup.Controller.Commander;
using NorsaVex.Compass.Setup.Controller.Commander.Commands;

namespace NorsaVex.Compass.Setup.Controller.Helper
{
	public class CLModuleHelper
	{
		public const string DefaultOpcServerName = "Default--OPCServer";
		public const string DefaultVc6000Name = "Default--VC-6000";
		public const string DefaultSmmName = "Default--SMM-610";
		public const string DefaultMachineName = "Default--Machine";

		/// <summary>
		/// Walks smm.ElementList, skipping non-channels and virtual channels; named machines are
		/// searched in vc6000.Plant. When justDefault is true, only the default-machine step for
		/// unnamed channels runs.
		/// </summary>
		public static void CreateSMMMachines(CLVC6000 vc6000, CLSMM smm, bool justDefault)
		{
			// Makes GetDefaultMachine run at most once per call, however many channels lack a
			// machine name.
			bool foundBadMachineName = false;
			Hashtable createdMachineNames = new Hashtable();

			foreach(CLElementBase e in smm.ElementList)
			{
				if (e is CLChannel)
				{
					CLChannel smbChannel = e as CLChannel;
					//Virtual channels does not have any machine
					if (smbChannel.ChannelFlags(EChannelFlags.Virtual))
						continue;
                    if (smbChannel.MachineName != null && smbChannel.MachineName.Length > 0)
                    {
                        // Each name is looked up (or its machine created) only once; a later
                        // channel with the same name gets the machine found for the first. With
                        // justDefault set, no machines are looked up or created.
                        if (!justDefault && !createdMachineNames.Contains(smbChannel.MachineName))
                        {
                            CLMachine machine = vc6000.Plant.FindNodeByName(smbChannel.MachineName) as CLMachine;
                            if (machine == null)
                            {
                                CLCreateMachineCommand cmd = new CLCreateMachineCommand(vc6000.Plant, smbChannel.MachineName);
                                CLController.Instance.Commander.ExecuteCommand(cmd);
                                machine = cmd.CreatedMachine;
                            }
                            createdMachineNames.Add(smbChannel.MachineName, machine);
                            smbChannel.Machine = machine;
                        }
                        else if (!justDefault)
                        {
                            smbChannel.Machine = createdMachineNames[smbChannel.MachineName] as CLMachine;
                        }
                    }
                    else
                    {
                        if (!foundBadMachineName)
                        {
                            // The returned machine is not assigned to the channel; the call is
                            // used for its effect of setting plant.DefaultMachine.
                            GetDefaultMachine(vc6000.Plant);
                            foundBadMachineName = true;
                        }
                    }
				}
			}
		}


		/// <summary>
		/// Same pass as CreateSMMMachines for a VIM, except that virtual channels are not skipped,
		/// named machines are searched in vim.Plant, and the default machine comes from
		/// resourceGroup.Plant.
		/// </summary>
		public static void CreateVimMachines(CLResourceGroup resourceGroup, CLVim vim, bool justDefault)
		{
			bool foundBadMachineName = false;
			Hashtable createdMachineNames = new Hashtable();

			foreach(CLElementBase e in vim.ElementList)
			{
				if (e is CLChannel)
				{
					CLChannel channel = e as CLChannel;

                    if (channel.MachineName != null && channel.MachineName.Length > 0)
                    {
                        if (!justDefault && !createdMachineNames.Contains(channel.MachineName))
                        {
                            CLMachine machine = vim.Plant.FindNodeByName(channel.MachineName) as CLMachine;
                            if (machine == null)
                            {
                                CLCreateMachineCommand cmd = new CLCreateMachineCommand(vim.Plant, channel.MachineName);
                                CLController.Instance.Commander.ExecuteCommand(cmd);
                                machine = cmd.CreatedMachine;
                            }
                            createdMachineNames.Add(channel.MachineName, machine);
                            channel.Machine = machine;
                        }
                        else if (!justDefault)
                        {
                            channel.Machine = createdMachineNames[channel.MachineName] as CLMachine;
                        }
                    }
                    else
                    {
                        if (!foundBadMachineName)
                        {
                            GetDefaultMachine(resourceGroup.Plant);
                            foundBadMachineName = true;
                        }
                    }
				}
			}
		}

		/// <summary>
		/// Returns plant.DefaultMachine when set; otherwise searches the plant's direct children,
		/// and only if none is flagged creates one named DefaultMachineName, then caches the result
		/// on the plant so later calls return at once.
		/// </summary>
		public static CLMachine GetDefaultMachine(CLPlant plant)
		{
			if(plant.DefaultMachine != null)
			{
				return plant.DefaultMachine;
			}

			CLMachine machine = FindDefaultElement(plant, typeof(CLMachine)) as CLMachine;
			if(machine == null)
			{
				//Create default machine
				CLCreateMachineCommand cmd = new CLCreateMachineCommand(plant, DefaultMachineName, true);
				CLController.Instance.Commander.ExecuteCommand(cmd);
				machine = cmd.CreatedMachine;
				if(machine == null)
				{
					// A command that completes without producing a machine becomes an exception
					// rather than a null return.
					throw new Exception("Error creating default machine");
				}
			}
			plant.DefaultMachine = machine;
			return machine;
		}

		/// <summary>
		/// Scans only the direct children of elem; null entries and subclasses of type are ignored
		/// because the type must match exactly. Returns null when none is flagged IsDefault and
		/// throws when two are, so a plant with two default machines fails in GetDefaultMachine.
		/// </summary>
		private static CLElementBase FindDefaultElement(CLElementBase elem, Type type)
		{
			CLElementBase cachedElem = null;
			foreach(CLElementBase e in elem.ElementList)
			{
				if(e != null && e.GetType() == type && e.IsDefault)
				{
					if(cachedElem != null)
					{
						throw new Exception("Duplicate default element for " + type + " in list of " + elem.FullName);
					}
					cachedElem = e;
				}
			}
			return cachedElem;
		}

		/// <summary>
		/// Reads the DefaultItem entry of the VimApplicationId lookup list and returns its ItemID,
		/// or null when no such item exists.
		/// </summary>
		public static string DefaultVimAppID
		{
			get
			{
				XLLookupItem item = CLLookupListProvider.GetItem("VimApplicationId", null, "DefaultItem");
				if(item != null)
					return item.ItemID;

				return null;
			}
		}

	}
}
