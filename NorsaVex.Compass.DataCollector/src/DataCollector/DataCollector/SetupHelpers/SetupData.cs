/*
 * Wraps a tree element so that callers can reach its setup details and its child elements through
 * ConnectorPlugin.Instance.Setup, while still exposing the element's own ICommonTreeElement
 * properties. The key comes either from the element or from the second constructor, and Data and
 * the child lookups use that key rather than the element's own. Display name, state, type, name
 * and the interface's Children are passed straight through to the wrapped element.
 */
using System.Collections;

using NorsaVex.Compass.CommonDataModel;

using NodeKey = NorsaVex.Compass.CommonDataModel.NodeKey;

namespace NorsaVex.Compass.DataCollector.DataCollector.SetupHelpers
{
    public class SetupData: ICommonTreeElement
    {
        private readonly NodeKey key;
        private readonly ICommonTreeElement element;
        private ICommonTreeElement[] children;
        private readonly SetupBaseDetails data;

        public SetupData(ICommonTreeElement element)
        {
            this.element = element;
            key = element.Key;
        }

        /// <summary>
        /// Use this constructor when the wrapper must answer to a key other than the element's;
        /// Data, Children and FirstChild then look up by this key.
        /// </summary>
        public SetupData(ICommonTreeElement element, NodeKey key)
        {
            this.element = element;
            this.key = key;
        }

        public ICommonTreeElement Element
        {
            get { return element; }
        }

        public SetupBaseDetails Data
        {
            get
            {
                // When no data is held, the details are read from the setup service by key on
                // every access.
                if (data != null)
                    return data;
                return ConnectorPlugin.Instance.Setup.GetDetails(key);
            }
        }

        public SetupData[] Children
        {
            get
            {
                // Children are fetched once and cached; each call still builds new wrappers. A
                // null result from GetChilds is not cached and gives an empty list.
                if (children == null)
                    children = ConnectorPlugin.Instance.Setup.GetChilds(key);
                var retVal = new ArrayList();
                if (children != null)
                foreach (var c in children)
                    retVal.Add(new SetupData(c));
                // Each child wrapper takes its key from the child element through the first
                // constructor.
                return (SetupData[])retVal.ToArray(typeof(SetupData));
            }
        }

        public SetupData FirstChild
        {
            get
            {
                // Uses the same cached array as Children, so whichever property is read first does
                // the single fetch, unless that fetch returned null.
                if (children == null)
                    children = ConnectorPlugin.Instance.Setup.GetChilds(key);
                if (children != null && children.Length > 0)
                    return new SetupData(children[0]);
                return null;
            }
        }

        /// <summary>
        /// Explicit interface implementation that gives the element's own child keys, whereas the
        /// public Children gives wrappers fetched by key.
        /// </summary>
        NodeKey[] ICommonTreeElement.Children
        {
            get { return element.Children; }
        }

        #region ICommonTreeElement

        public NodeKey Key
        {
            get { return key; }
        }

        public string DisplayName
        {
            get { return element.DisplayName; }
        }

        public NodeState ElementState
        {
            get { return element.ElementState; }
        }

        public NodeType ElementType
        {
            get { return element.ElementType; }
        }

        public string ElementName
        {
            get { return element.ElementName; }
        }
        #endregion

    }
}
