/*
 * Reads and writes an Imex node's parameters and its per-channel data through an
 * ImexResourceProvider bound to the node key. The constructor creates that provider once, and Save
 * and AddChannelResourceData both use it. Save creates a fresh resource, fills it from the
 * element, runs the base save, and then sends the resource with Update. Load and LoadParticle each
 * build their own provider, fetch the resource only if it is not already loaded, and copy it into
 * the element; LoadParticle also loads each channel under the given key.
 */
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.Setup.CompassSimulator;
using NorsaVex.Compass.Setup.DataModel;

namespace NorsaVex.Compass.Setup.Controller.DatabaseConnection
{
	/// <summary>
	/// Handles loading and saving ImexNode parameter data.
	/// </summary>
	public class CLDBImexNodeHandler : CLDBDefaultHandler
	{
		/// <summary>
		/// Created in the constructor for the element's node key and used by Save and
		/// AddChannelResourceData; Load and LoadParticle use their own local providers instead.
		/// </summary>
		private readonly ImexResourceProvider imexNodeProvider;

		public CLDBImexNodeHandler (CLElementBase element) : base (element)
		{
			imexNodeProvider = new ImexResourceProvider(element.GetNodeKey());
		}

		public override void Save (CLDBHandler parentHandler)
		{
			CLImexNode imexNode = _Element as CLImexNode;
			ImexResource imexNodeRes = new ImexResource();
			// Create runs before base.Save and Update runs after it, so any changes made to the
			// provider's resource during the base save are part of what Update sends.
			imexNodeProvider.Create(imexNodeRes);
			TransferData(imexNode, imexNodeRes, Direction.Save);
			base.Save (parentHandler);
			imexNodeProvider.Update(imexNodeRes);
		}

		public override void Load (CLDBHandler parentHandler, bool fromServer)
		{
			ParticleLoad = false;
			ImexResourceProvider imexNodeProvider = new ImexResourceProvider(_Element.GetNodeKey());
			// The server request is skipped when the provider already holds data, so a cached
			// resource is reused.
			if (!imexNodeProvider.IsLoaded) imexNodeProvider.DoSRequest (fromServer);
			ImexResource imexNodeRes = imexNodeProvider.Imex;
			LoadResource(imexNodeRes);
			base.Load (parentHandler, fromServer);
		}

		
		public void LoadParticle (NodeKey nodeKey)
		{
			ParticleLoad = true;
			ImexResourceProvider imexNodeProvider = new ImexResourceProvider(nodeKey);
			if (!imexNodeProvider.IsLoaded) imexNodeProvider.DoSRequest (true);
			ImexResource imexNodeRes = imexNodeProvider.Imex;
			LoadResource(imexNodeRes);
			// Every non-null entry must be a CLChannel, because the foreach loop casts each
			// element. Each channel's key is built from the parent key and the channel's NodeId.
			foreach (CLChannel channel in _Element.ElementList) {
				if (channel == null) continue;
				new CLDBChannelHandler (channel).LoadParticle(
					CLDatabaseHelper.GetNodeKey (nodeKey, channel.NodeId));
			}
		}

		private void LoadResource(ImexResource imexNodeRes)
		{
			// A missing resource stops the load with the element's full name, before IsLoaded is
			// set.
			if (imexNodeRes == null) throw new BaseException ("No Imex resource found for this ImexNode: " + _Element.FullName);
			TransferData(_Element as CLImexNode, imexNodeRes, Direction.Load);
			_Element.IsLoaded = true;
		}
		
		/// <summary>Add imex data for a channel to the ImexResource</summary>
		internal void AddChannelResourceData(ChannelResource channelData)
		{
			// A null list is first replaced by an empty array. Each call then copies the array
			// into a list, appends the new entry at the end and stores a new array, so channels
			// keep the order in which they were added.
			if (imexNodeProvider.Imex.ChannelList == null) imexNodeProvider.Imex.ChannelList = new ChannelResource[0];
			System.Collections.Generic.List<ChannelResource> collection = new System.Collections.Generic.List<ChannelResource>(imexNodeProvider.Imex.ChannelList);
			collection.Add(channelData);
			imexNodeProvider.Imex.ChannelList = collection.ToArray();
		}

		private void TransferData(CLImexNode imexNode, ImexResource imexNodeRes, Direction direction)
		{
			// Only SetupVersion and the generic parameters follow the direction. Name, id and
			// group id are always copied from the element into the resource, even on Load.
			imexNodeRes.SetupVersion = TransferValue(imexNodeRes.SetupVersion, EVimParameterNames.SetupVersion, direction);
			imexNodeRes.ImexName = imexNode.NodeName;
			imexNodeRes.ImexNodeId = imexNode.NodeId;
			// The owner's NodeId is used when the owner is an element; otherwise -1 is written.
			imexNodeRes.ResGroupId = imexNode.Owner is CLElementBase ? (imexNode.Owner as CLElementBase).NodeId : -1;
			imexNodeRes.GenericParameters = TransferGenericParameters(imexNodeRes.GenericParameters, _Element.ParameterList, direction);
		}
	}
}
