/*
 * Carries a node key fixed at construction, together with a display name and setup status that
 * callers set and read freely. Name is null until assigned.
 */
using System;

using NorsaVex.Compass.Setup.CompassSimulator;
using NorsaVex.Compass.CommonDataModel;

namespace NorsaVex.Compass.Setup.DataModel
{
    public class CommitKey
    {
        private NodeKey key;
        private String name;
        private SetupStatus state;
        public CommitKey(NodeKey key)
        {
            this.key = key;
        }

        public NodeKey Key
        {
            get
            {
                return key;
            }
        }
        public String Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }
        public SetupStatus State
        {
            get { return state; }
            set { state = value; }
        }
    }
}
