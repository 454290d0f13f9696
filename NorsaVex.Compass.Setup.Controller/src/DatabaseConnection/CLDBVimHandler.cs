/*
 * Moves a VIM element's data between the element and a VIMResource fetched through
 * VIMResourceProvider. Save creates a new resource with the provider held in vimProvider, fills
 * it, runs the base save and then updates the resource. Load and LoadParticle each use a fresh
 * provider. LoadParticle always requests from the server and then loads each child channel through
 * its own CLDBChannelHandler. AddChannelResourceData appends channel entries to the resource held
 * by vimProvider.
 */
using System.Collections.Generic;

using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.CompassSimulator;

namespace NorsaVex.Compass.Setup.Controller.DatabaseConnection
{
	public class CLDBVimHandler: CLDBDefaultHandler
	{
		#region Fields

		/// <summary>
		/// Created once per handler from the element's node key; Save and AddChannelResourceData
		/// use it, while the load methods create their own providers.
		/// </summary>
		private readonly VIMResourceProvider vimProvider;

		#endregion Fields

		#region Constructors

		public CLDBVimHandler(CLElementBase element) : base(element)
		{
			vimProvider = new VIMResourceProvider(element.GetNodeKey());
		}

		#endregion Constructors

		#region Methods

		public override void Save(CLDBHandler parentHandler)
		{
			CLVim vim = this._Element as CLVim;
			VIMResource vimRes = new VIMResource();
			vimProvider.Create(vimRes);

			this.TransferData(vim, vimRes, Direction.Save);
			base.Save (parentHandler);
			vimProvider.Update(vimRes);
		}

		public override void Load(CLDBHandler parentHandler, bool fromServer)
		{
			// Resets the flag that LoadParticle sets to true, in case this handler was used for a
			// particle load before.
			this.ParticleLoad = false;
			VIMResourceProvider vimService = new VIMResourceProvider(_Element.GetNodeKey());
			if(!vimService.IsLoaded) vimService.DoSRequest(fromServer);
			VIMResource vimRes = vimService.VIM;

			this.LoadResource(vimRes);
			base.Load (parentHandler, fromServer);
		}

		public void LoadParticle(NodeKey nodeKey)
		{
			this.ParticleLoad = true;
			VIMResourceProvider vimService = new VIMResourceProvider(nodeKey);
			if(!vimService.IsLoaded) vimService.DoSRequest(true);
			VIMResource vimRes = vimService.VIM;

			this.LoadResource(vimRes);

			foreach(CLChannel channel in this._Element.ElementList)
			{
				if (channel != null)
				{
					// Each channel's key is built from the given node key and the channel's
					// NodeId; null entries in ElementList are skipped.
					new CLDBChannelHandler(channel).LoadParticle(CLDatabaseHelper.GetNodeKey(nodeKey, ((CLElementBase) channel).NodeId));
				}
			}
		}

		private void LoadResource(VIMResource vimRes)
		{
			// A missing resource throws BaseException naming the element, so neither load path
			// marks the element loaded.
			if (vimRes == null)
			{
				throw new BaseException("No VIM resource found for this Vim: "+_Element.FullName);
			}
			
			this.TransferData(_Element as CLVim, vimRes, Direction.Load);
			((CLMemberBase) _Element).IsLoaded = true;
		}

		internal void AddChannelResourceData(ChannelResource channelData)
		{
			if (vimProvider.VIM.ChannelList == null)
			{
				vimProvider.VIM.ChannelList = new ChannelResource[0];
			}
			// The array is copied into a List, extended by one entry and stored back, since arrays
			// cannot grow.
			List<ChannelResource> channelDataList = new List<ChannelResource>(vimProvider.VIM.ChannelList);
			channelDataList.Add(channelData);
			vimProvider.VIM.ChannelList = channelDataList.ToArray();
		}
		private void TransferData(CLVim vim, VIMResource vimRes, Direction direction)
		{
			vimRes.SetupVersion					= TransferValue(vimRes.SetupVersion, EVimParameterNames.SetupVersion, direction);
			// Name and node id are copied from the element in both directions, so on load they
			// overwrite the values the resource held.
			vimRes.VIMName						= vim.NodeName;
			vimRes.VIMNodeId					= vim.NodeId;
			// The owner's NodeId when the owner is a CLElementBase, otherwise -1.
			vimRes.ResGroupId						= vim.Owner is CLElementBase ? (vim.Owner as CLElementBase).NodeId : -1;
			vimRes.GenericParameters			= this.TransferGenericParameters(vimRes.GenericParameters, this._Element.ParameterList, direction);
		}

		#endregion Methods
	}
}
