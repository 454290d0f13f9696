using NorsaVex.Compass.WebServiceDef.LogViewService;
using NodeKey = NorsaVex.Compass.CommonDataModel.NodeKey;

namespace NorsaVex.Compass.DataModel
{
	public class GenericElement
	{
		public GenericElement()
		{
		}
		/// <summary>
		/// Retireve the element from the sytem, GUI will update the treenode if not found in cache
		/// Application will ignore the returned treenode since it has not been read from cache
		/// </summary>
		/// <param name="key"></param>
		/// <param name="nodeKind"></param>
		/// <returns></returns>
		public static ITreeElement GetInternalElement(string key, NodeType nodeKind)
		{
			TreeView tree = CompassData.GetCompassData().Tree;
			ITreeElement te = null;
			// On a cache miss the node is created and registered without subscription; it is not
			// put in the cache here.
			te = DataCache.Get(TreeElement.CreateCacheKey(key)) as ITreeElement;
			if(te == null)
			{
				te = tree.getOrCreateNode(new NodeKey(key), nodeKind) as TreeElement;
				TreeElementProvider.RegisterElementWithoutSubscription(te);
			}
			return te;
		}
		public static ITreeElement GetNewInternalElement(string key, NodeType nodeKind)
		{
			TreeView tree = CompassData.GetCompassData().Tree;
			ITreeElement te = null;
			te = tree.createNewNode(nodeKind, new NodeKey(key), null, null, null);
			return te;
		}

		/// <summary>
		/// All elements (besides objekt) with NodeFromServer can retrieve the server
		/// </summary>
		/// <param name="ele"></param>
		/// <returns></returns>
		public static ITreeElement GetParentElement(ITreeElement ele)
		{
			TreeElement te = ele as TreeElement;
			ITreeElement parentEle=null;
			string pKey= string.Empty;
			if(te != null)
			{
				if(te.NodeFromServer != null)
				{
					pKey = te.NodeFromServer.fatherKey;
					if(pKey != null)
						parentEle = DataCache.Get(TreeElement.CreateCacheKey(pKey)) as ITreeElement;
				}
			}
			return parentEle;
		}


	}
}
