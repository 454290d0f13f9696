/*
 * Wraps a tree element as setup data. Its key, taken from the element or given separately, drives
 * lookups of details and child elements through CompassSetup, while display and state members read
 * straight from the wrapped element. Children and FirstChild share one lazily filled array of
 * child elements, so whichever is read first does the lookup.
 */
using System.Linq;
using NorsaVex.Compass.CommonDataModel;

namespace NorsaVex.Compass.GridDataConverters
{
    public class SetupData:ICommonTreeElement
    {
        NodeKey key;
        ICommonTreeElement element;
        ICommonTreeElement[] children;
        CommonDataModel.SetupBaseDetails data;

        public SetupData(ICommonTreeElement element)
        {
            this.element = element;
            this.key = element.Key;
        }

        /// <summary>
        /// Lets the lookup key differ from element.Key; Key then reports this key while the other
        /// members still come from the element.
        /// </summary>
        public SetupData(ICommonTreeElement element, NodeKey key)
        {
            this.element = element;
            this.key = key;
        }

        public ICommonTreeElement Element
        {
            get
            {
                return element;
            }
        }

        public CommonDataModel.SetupBaseDetails Data
        {
            get
            {
                if (data != null)
                    return data;
                return CompassSetup.GetDetails(key);
            }
        }

        public SetupData[] Children
        {
            get
            {
                // If GetChilds returns null the field stays null, so the lookup runs again on the
                // next read and an empty array is returned.
                if (children == null)
                    children = CompassSetup.GetChilds(key);
                System.Collections.ArrayList r = new System.Collections.ArrayList();
                if (children != null)
                foreach (CommonDataModel.ICommonTreeElement el in children)
                {
                    // Each read builds new wrappers, each keyed by its child's own Key.
                    r.Add(new SetupData(el));
                }
                return (SetupData[])r.ToArray(typeof(SetupData));
            }
        }

        public SetupData FirstChild
        {
            get
            {
                if (children == null)
                    children = CompassSetup.GetChilds(key);
                if (children != null)
                {
                    if (children.Length != 0)
                        return new SetupData(children[0]);
                }
                return null;
            }
        }

        #region ICommonTreeElement Members

        public NodeKey Key
        {
            get { return key; }
        }

        public string DisplayName
        {
            get { return element.DisplayName; }
        }

        /// <summary>
        /// Returns the wrapped element's own key list, not the CompassSetup lookup behind the
        /// public Children.
        /// </summary>
        NodeKey[] ICommonTreeElement.Children
        {
            get { return element.Children; }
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
