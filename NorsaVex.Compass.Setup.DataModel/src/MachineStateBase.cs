/*
 * Base for one machine state at a fixed index, with its name and enable flag read from two
 * parameters given at construction. Writing Name is passed to the derived class through SetName.
 * The three flags depend only on the index: the otherwise state matches CLSMM.OtherwiseIndex, the
 * running state is index 3, and indices below 5 count as CVM compatible.
 */
using System;

namespace NorsaVex.Compass.Setup.DataModel
{
    public abstract class MachineStateBase
    {
        protected readonly CLElementBase _Owner;
        protected readonly int _Index;
        protected readonly CLParameterBase _NameParameter;
        protected readonly CLParameterBase _EnableParameter;

        public MachineStateBase(CLElementBase owner, int index, CLParameterBase nameParameter, CLParameterBase enableParameter)
        {
            _Owner = owner;
            _Index = index;
            _NameParameter = nameParameter;
            _EnableParameter = enableParameter;
        }

        public int Index
        {
            get
            {
                return _Index;
            }
        }

        public string Name
        {
            get
            {
                return _NameParameter.S;
            }
            set
            {
                SetName(value);
            }
        }

        /// <summary>
        /// Derived classes decide how a new name reaches the stored parameter. The getter always
        /// reads _NameParameter.
        /// </summary>
        protected abstract void SetName(string name);

        public bool Enabled
        {
            get
            {
                return _EnableParameter.B;
            }
        }

        public bool IsOtherwiseState
        {
            get
            {
                return Index == CLSMM.OtherwiseIndex;
            }
        }

        public bool IsRunningState
        {
            get
            {
                // True for index 3 and no other.
                return Index == 3;
            }
        }

        public bool IsCvmCompatibleState
        {
            get
            {
                // Indices 0 through 4 give true; from index 5 on it is false.
                return Index < 5;
            }
        }
    }
}
