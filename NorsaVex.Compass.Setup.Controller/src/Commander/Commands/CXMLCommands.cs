/*
 * Undoable edit commands for a plant setup model, one class per kind of change. In most classes
 * Execute saves the current value of one field, writes the new one, Undo writes the saved value
 * back, and Redo writes the new value again, so Undo depends on Execute having run first. Many
 * setters set IsInteractive to true just for the assignment and reset it to false afterwards. Two
 * commands clear OPC error states across every parameter below an element and cannot be undone or
 * redone. Two others add or remove an OPC server in a plant and remember its position. Methods
 * return 0 when they act and -1 when Execute has nothing to work on.
 */
namespace NorsaVex.Compass.Setup.Controller.Commander.Commands
{
    using System.Collections;
    using NorsaVex.Compass.Setup.DataModel;
    using NorsaVex.Compass.Setup.XmlTransmitter;
    using PacketFiles = NorsaVex.Compass.Setup.DataModel.PacketFiles;

    /// <summary>
    /// Walks every parameter below the given element. For each one whose error code falls in either
    /// of two numeric bands, it calls TransferOPCValue(false). No previous state is saved, so the
    /// command reports that it can be neither undone nor redone.
    /// </summary>
    public class CLResetOPCErrorCommand : CLCommandBase
    {
        /// <summary>
        /// Root element whose parameter subtree is scanned. The list is fetched again on each
        /// Execute, so parameters added after construction are included.
        /// </summary>
        CLElementBase _Element;
        public CLResetOPCErrorCommand(CLElementBase elem)
        {
            _Element = elem;
        }
        public override int Execute()
        {
            // RecursiveParameters returns an untyped ArrayList, so each item below is cast to
            // CLParameterBase with 'as'.
            ArrayList paramList = _Element.RecursiveParameters();
            for (int i = 0; i < paramList.Count; ++i)
            {
                CLParameterBase param = paramList[i] as CLParameterBase;
                // ErrorCode is an enum value. Converting it to int lets the bands be tested as
                // plain numeric ranges.
                int errCode = (int)param.ErrorCode;
                // Both comparisons are strict, so the first band is -199 through -192 and the
                // second is -99 through -83. For example, -195 and -90 match, while -200, -191,
                // -100 and -82 do not.
                if ((errCode < -191 && errCode > -200)
                 || (errCode > -100 && errCode < -82))
                {
                    // Only matching parameters are touched. Every other parameter keeps its
                    // current state.
                    param.TransferOPCValue(false);
                }
            }
            // Returns 0 whether or not any parameter matched, including for an element with no
            // parameters.
            return 0;
        }
        /// <summary>
        /// No old values are kept, so this command offers neither redo nor undo.
        /// </summary>
        public override bool CanRedo
        {
            get { return false; ; }
        }
        public override bool CanUndo
        {
            get { return false; }
        }
    }

    /// <summary>
    /// Runs the same subtree scan as the reset command. The first test, however, is an exact match
    /// on EParameterErrors.OPC_VALUE_NOT_WRITTEN rather than the -199 to -192 band. The -99 to -83
    /// band is shared by both commands.
    /// </summary>
    public class CLRemoveOPCDifferenceCommand : CLCommandBase
    {
        CLElementBase _Element;
        public CLRemoveOPCDifferenceCommand(CLElementBase elem)
        {
            _Element = elem;
        }
        public override int Execute()
        {
            ArrayList paramList = _Element.RecursiveParameters();
            for (int i = 0; i < paramList.Count; ++i)
            {
                CLParameterBase param = paramList[i] as CLParameterBase;
                int errCode = (int)param.ErrorCode;
                // The enum test uses ErrorCode directly and the band test uses the int copy. A
                // parameter that meets either test is handled once.
                if (param.ErrorCode == EParameterErrors.OPC_VALUE_NOT_WRITTEN
                    || (errCode > -100 && errCode < -82))
                {
                    param.TransferOPCValue(false);
                }
            }
            return 0;
        }
        /// <summary>
        /// Nothing is recorded by Execute, so both flags are false.
        /// </summary>
        public override bool CanRedo
        {
            get { return false; ; }
        }
        public override bool CanUndo
        {
            get { return false; }
        }
    }

    /// <summary>
    /// Creates a new OPC server element from the layout registered for XLOPCServer and adds it to
    /// the plant. Undo and Redo then take that same instance out of the plant and put it back.
    /// </summary>
    public class CLCreateOPCServerCommand : CLCommandBase
    {
        /// <summary>
        /// Position of the server inside the plant, recorded by Undo. It stays -1 until the first
        /// Undo.
        /// </summary>
        int Index = -1;
        CLPlant Plant;
        CLOPCServer OPCServer;
        string OPCServerName;
        string PCName;
        /// <summary>
        /// The two-argument form passes string.Empty as the PC name, so the server's OPCServer
        /// property is set to an empty string.
        /// </summary>
        public CLCreateOPCServerCommand(CLPlant plant, string opcServerName) : this(plant, opcServerName, string.Empty) { }
        public CLCreateOPCServerCommand(CLPlant plant, string opcServerName, string pcName)
        {
            this.Plant = plant;
            this.OPCServerName = opcServerName;
            this.PCName = pcName;
        }
        public override int Execute()
        {
            // Looks up the layout by the XLOPCServer type. Without a layout no element can be
            // built, so Execute returns -1 and adds nothing.
            XLSetupBase layOPCServer = Ctrl.LayoutFileProvider.GetLayoutByType(typeof(XLOPCServer));
            if (layOPCServer == null)
            {
                return -1;
            }
            // The element built from the layout is cast to CLOPCServer with 'as' and kept for
            // Undo, Redo and CreatedOPCServer.
            this.OPCServer = CLXmlSetup.CreateElement(layOPCServer) as CLOPCServer;
            // NodeName receives the server name passed to the constructor, while the property
            // named OPCServer receives the PC name.
            this.OPCServer.NodeName = this.OPCServerName;
            this.OPCServer.OPCServer = this.PCName;
            // IsLoaded is set before the element is added to the plant.
            this.OPCServer.IsLoaded = true;
            // Add places the server in the plant. Its position is not read here, only when Undo
            // runs.
            Plant.Add(OPCServer);
            return 0;
        }
        public override int Undo()
        {
            // The index is read before Remove, while the server is still in the plant. This lets
            // Redo put it back at the same position even if it was not the last element.
            this.Index = this.OPCServer.Index;
            Plant.Remove(OPCServer);
            return 0;
        }
        public override int Redo()
        {
            // Redo inserts at the saved index instead of rerunning Execute. The same object comes
            // back, and CreatedOPCServer keeps pointing at the server that is in the plant.
            Plant.Insert(this.Index, this.OPCServer);
            return 0;
        }
        /// <summary>
        /// Null until Execute succeeds. After that it holds the server Execute created, and later
        /// Undo and Redo calls do not change it.
        /// </summary>
        public CLOPCServer CreatedOPCServer
        {
            get
            {
                return this.OPCServer;
            }
        }
    }

    /// <summary>
    /// Removes an existing OPC server from the plant and, on Undo, restores it at the position it
    /// held.
    /// </summary>
    public class CLDeleteOPCServerCommand : CLCommandBase
    {
        int Index = -1;
        CLPlant Plant;
        CLOPCServer OPCServer;
        public CLDeleteOPCServerCommand(CLPlant plant, CLOPCServer opcServer)
        {
            this.Plant = plant;
            this.OPCServer = opcServer;
        }
        public override int Execute()
        {
            // The index is read before Remove so Undo knows where the server sat. For example, a
            // server at index 2 that is removed is inserted again at index 2, between the same
            // neighbours.
            this.Index = this.OPCServer.Index;
            Plant.Remove(OPCServer);
            return 0;
        }
        public override int Undo()
        {
            // Inserts the same object that Execute removed, so references to it held elsewhere
            // still match the element in the plant.
            Plant.Insert(this.Index, this.OPCServer);
            return 0;
        }
        public override int Redo()
        {
            // Redo reruns Execute, which reads the index again. After an Undo this is the slot the
            // server was restored to, so repeated undo and redo cycles keep its position.
            return Execute();
        }
    }

    /// <summary>
    /// Undoable change of the Val string on a reference parameter.
    /// </summary>
    public class CLSetParameterVal : CLCommandBase
    {
        CLReferenceParameter Parameter;
        string NewVal;
        string OldVal;
        public CLSetParameterVal(CLReferenceParameter param, string newVal)
        {
            Parameter = param;
            NewVal = newVal;
        }
        public override int Execute()
        {
            // With no parameter, Execute returns -1 and records no old value.
            if (Parameter == null)
            {
                return -1;
            }
            // The old value is captured on every Execute, so it is the value just before this
            // command last ran.
            this.OldVal = Parameter.Val;
            Parameter.Val = NewVal;
            return 0;
        }
        public override int Undo()
        {
            Parameter.Val = this.OldVal;
            return 0;
        }
        public override int Redo()
        {
            Parameter.Val = NewVal;
            return 0;
        }
    }

    /// <summary>
    /// Sets the S string of a parameter with IsInteractive raised during the assignment, and
    /// restores the previous string on Undo.
    /// </summary>
    public class CLSetParameterS : CLCommandBase
    {
        CLParameterBase Parameter;
        string ValueString;
        string PreviousValueString;
        CLMachine Machine;
        public CLSetParameterS(CLParameterBase param, string str)
        {
            Parameter = param;
            ValueString = str;
        }
        public override int Execute()
        {
            // Captured before IsInteractive is raised, so the saved string is the one readable
            // before the interactive write.
            PreviousValueString = Parameter.S;
            // IsInteractive is true only while the new S is assigned and is reset to false right
            // after. Assignments made later therefore run with it false unless it is set again.
            Parameter.IsInteractive = true;
            Parameter.S = ValueString;
            Parameter.IsInteractive = false;
            return 0;
        }
        public override int Undo()
        {
            Parameter.IsInteractive = true;
            Parameter.S = PreviousValueString;
            Parameter.IsInteractive = false;
            // When a machine is held, Undo removes it from its owner and then clears the field. A
            // second Undo therefore does not try to remove it again.
            if (Machine != null)
            {
                Machine.Owner.Remove(Machine);
                Machine = null;
            }
            return 0;
        }
        public override int Redo()
        {
            // Redo reruns Execute. After an Undo the current S equals the old string, so
            // PreviousValueString is captured again with the same text.
            return this.Execute();
        }
    }

    /// <summary>
    /// Double counterpart of the S command, working on the D property.
    /// </summary>
    public class CLSetParameterD : CLCommandBase
    {
        CLParameterBase Parameter;
        double ValueDouble;
        double PreviousValueDouble;
        public CLSetParameterD(CLParameterBase param, double dbl)
        {
            Parameter = param;
            ValueDouble = dbl;
        }
        public override int Execute()
        {
            // The previous double is saved before the interactive write so Undo can restore it.
            PreviousValueDouble = Parameter.D;
            Parameter.IsInteractive = true;
            Parameter.D = ValueDouble;
            Parameter.IsInteractive = false;
            return 0;
        }
        public override int Undo()
        {
            // Undo writes the saved double back with a plain assignment and leaves IsInteractive
            // as it is, while Execute and Redo raise the flag around their writes.
            Parameter.D = PreviousValueDouble;
            return 0;
        }
        public override int Redo()
        {
            // Redo writes the new value with the flag raised but does not capture the old value
            // again. The value saved by Execute stays in effect for a later Undo.
            Parameter.IsInteractive = true;
            Parameter.D = ValueDouble;
            Parameter.IsInteractive = false;
            return 0;
        }
    }

    public class CLSetParameterI : CLCommandBase
    {
        CLParameterBase Parameter;
        int ValueInteger;
        int PreviousValueInteger;
        public CLSetParameterI(CLParameterBase param, int vi)
        {
            Parameter = param;
            ValueInteger = vi;
        }
        public override int Execute()
        {
            // Saved before the flag is raised, matching the order used by the other value setters.
            PreviousValueInteger = Parameter.I;
            Parameter.IsInteractive = true;
            Parameter.I = ValueInteger;
            Parameter.IsInteractive = false;
            return 0;
        }
        public override int Undo()
        {
            Parameter.IsInteractive = true;
            // The old integer goes back under the interactive flag, just as the new one was
            // written.
            Parameter.I = PreviousValueInteger;
            Parameter.IsInteractive = false;
            return 0;
        }
        public override int Redo()
        {
            Parameter.IsInteractive = true;
            Parameter.I = ValueInteger;
            Parameter.IsInteractive = false;
            return 0;
        }
    }

    /// <summary>
    /// Boolean counterpart on the B property. The value saved in oldValue is restored with the
    /// interactive flag raised, like the forward writes.
    /// </summary>
    public class CLSetParameterB : CLCommandBase
    {
        CLParameterBase Parameter;
        bool newValue;
        bool oldValue;
        public CLSetParameterB(CLParameterBase param, bool b)
        {
            Parameter = param;
            newValue = b;
        }
        public override int Execute()
        {
            // The previous flag is read before IsInteractive changes.
            this.oldValue = Parameter.B;
            Parameter.IsInteractive = true;
            Parameter.B = newValue;
            Parameter.IsInteractive = false;
            return 0;
        }
        public override int Undo()
        {
            Parameter.IsInteractive = true;
            Parameter.B = oldValue;
            Parameter.IsInteractive = false;
            return 0;
        }
        public override int Redo()
        {
            Parameter.IsInteractive = true;
            Parameter.B = newValue;
            Parameter.IsInteractive = false;
            return 0;
        }
    }

    /// <summary>
    /// Min is a string property. The command stores and restores the text exactly as given, without
    /// checking it against Max or the current value.
    /// </summary>
    public class CLSetParameterMin : CLCommandBase
    {
        CLParameterBase Parameter;
        string Value;
        string PreviousValue;
        public CLSetParameterMin(CLParameterBase param, string min)
        {
            Parameter = param;
            this.Value = min;
        }
        public override int Execute()
        {
            // Capture, raise the flag, write, and reset the flag, in the same order as the other
            // setters.
            this.PreviousValue = Parameter.Min;
            Parameter.IsInteractive = true;
            Parameter.Min = this.Value;
            Parameter.IsInteractive = false;
            return 0;
        }
        public override int Undo()
        {
            Parameter.IsInteractive = true;
            Parameter.Min = this.PreviousValue;
            Parameter.IsInteractive = false;
            return 0;
        }
        public override int Redo()
        {
            Parameter.IsInteractive = true;
            Parameter.Min = this.Value;
            Parameter.IsInteractive = false;
            return 0;
        }
    }

    /// <summary>
    /// Same pattern as the Min command, applied to the Max string.
    /// </summary>
    public class CLSetParameterMax : CLCommandBase
    {
        CLParameterBase Parameter;
        string Value;
        string PreviousValue;
        public CLSetParameterMax(CLParameterBase param, string max)
        {
            Parameter = param;
            this.Value = max;
        }
        public override int Execute()
        {
            this.PreviousValue = Parameter.Max;
            Parameter.IsInteractive = true;
            Parameter.Max = this.Value;
            Parameter.IsInteractive = false;
            return 0;
        }
        public override int Undo()
        {
            Parameter.IsInteractive = true;
            Parameter.Max = this.PreviousValue;
            Parameter.IsInteractive = false;
            return 0;
        }
        public override int Redo()
        {
            Parameter.IsInteractive = true;
            Parameter.Max = this.Value;
            Parameter.IsInteractive = false;
            return 0;
        }
    }

    /// <summary>
    /// Same pattern, applied to the Quantity string of a parameter.
    /// </summary>
    public class CLSetParameterQuantity : CLCommandBase
    {
        CLParameterBase Parameter;
        string Value;
        string PreviousValue;
        public CLSetParameterQuantity(CLParameterBase param, string qua)
        {
            Parameter = param;
            this.Value = qua;
        }
        public override int Execute()
        {
            this.PreviousValue = Parameter.Quantity;
            Parameter.IsInteractive = true;
            Parameter.Quantity = this.Value;
            Parameter.IsInteractive = false;
            return 0;
        }
        public override int Undo()
        {
            Parameter.IsInteractive = true;
            Parameter.Quantity = this.PreviousValue;
            Parameter.IsInteractive = false;
            return 0;
        }
        public override int Redo()
        {
            Parameter.IsInteractive = true;
            Parameter.Quantity = this.Value;
            Parameter.IsInteractive = false;
            return 0;
        }
    }

    /// <summary>
    /// Renames a parameter. Unlike the value setters, it writes Name directly without raising
    /// IsInteractive.
    /// </summary>
    public class CLSetParameterName : CLCommandBase
    {
        CLParameterBase Parameter;
        string NewName;
        string PreviousName;
        public CLSetParameterName(CLParameterBase param, string str)
        {
            Parameter = param;
            NewName = str;
        }
        public override int Execute()
        {
            // The previous name is saved on each Execute so Undo can restore exactly that text.
            PreviousName = Parameter.Name;
            Parameter.Name = NewName;
            return 0;
        }
        public override int Undo()
        {
            Parameter.Name = PreviousName;
            return 0;
        }
        public override int Redo()
        {
            Parameter.Name = NewName;
            return 0;
        }
    }

    /// <summary>
    /// Works only on CLLookupParameter, swapping its LookupName string.
    /// </summary>
    public class CLSetParameterLookupName : CLCommandBase
    {
        CLLookupParameter Parameter;
        string NewLookupName;
        string OldLookupName;
        public CLSetParameterLookupName(CLLookupParameter param, string lookupname)
        {
            Parameter = param;
            NewLookupName = lookupname;
        }
        public override int Execute()
        {
            this.OldLookupName = Parameter.LookupName;
            Parameter.LookupName = NewLookupName;
            return 0;
        }
        public override int Undo()
        {
            Parameter.LookupName = this.OldLookupName;
            return 0;
        }
        public override int Redo()
        {
            Parameter.LookupName = NewLookupName;
            return 0;
        }
    }

    /// <summary>
    /// Stores DependsOn as a plain string. Nothing here checks that the name it holds exists.
    /// </summary>
    public class CLSetParameterDependsOn : CLCommandBase
    {
        CLParameterBase Parameter;
        string newDependsOn;
        string oldDependsOn;
        public CLSetParameterDependsOn(CLParameterBase param, string dependsOn)
        {
            Parameter = param;
            newDependsOn = dependsOn;
        }
        public override int Execute()
        {
            this.oldDependsOn = Parameter.DependsOn;
            Parameter.DependsOn = newDependsOn;
            return 0;
        }
        public override int Undo()
        {
            Parameter.DependsOn = this.oldDependsOn;
            return 0;
        }
        public override int Redo()
        {
            Parameter.DependsOn = newDependsOn;
            return 0;
        }
    }

    /// <summary>
    /// One command type for several OPC-related fields of a parameter. The What value chosen at
    /// construction selects the field in Execute, Undo and Redo, and each of the nine values has
    /// its own case in all three switches.
    /// </summary>
    public class CLSetParameterOPC : CLCommandBase
    {
        /// <summary>
        /// String fields are OPCUrl, OPCParam, BlockName and BlockNumber. Flags are OPCRead,
        /// OPCWrite and OPCCompare. Integers are MetafileIndex and PacketPosition.
        /// </summary>
        public enum What
        {
            OPCUrl,
            OPCParam,
            BlockName,
            BlockNumber,
            OPCRead,
            OPCWrite,
            OPCCompare,
            MetafileIndex,
            PacketPosition
        }

        CLParameterBase Parameter;
        /// <summary>
        /// Each New and Old pair holds the value to write and the value saved by Execute for one
        /// kind of field. Only the pair that matches WhatToDo is used.
        /// </summary>
        string NewVal;
        string OldVal;
        int NewInt;
        int OldInt;
        bool NewFlag;
        bool OldFlag;
        What WhatToDo;
        /// <summary>
        /// String constructor for OPCUrl, OPCParam, BlockName and BlockNumber. NewInt and NewFlag
        /// keep their defaults of 0 and false, so pairing it with an integer or flag What would
        /// write 0 or false.
        /// </summary>
        public CLSetParameterOPC(CLParameterBase param, What what, string val)
        {
            Parameter = param;
            this.WhatToDo = what;
            NewVal = val;
        }
        /// <summary>
        /// Integer constructor for MetafileIndex and PacketPosition. NewVal stays null.
        /// </summary>
        public CLSetParameterOPC(CLParameterBase param, What what, int val)
        {
            Parameter = param;
            this.WhatToDo = what;
            NewInt = val;
        }
        /// <summary>
        /// Flag constructor for OPCRead, OPCWrite and OPCCompare.
        /// </summary>
        public CLSetParameterOPC(CLParameterBase param, What what, bool flag)
        {
            Parameter = param;
            this.WhatToDo = what;
            NewFlag = flag;
        }
        public override int Execute()
        {
            // Only one of OldVal, OldFlag and OldInt is written per run, matching the chosen
            // field.
            switch (this.WhatToDo)
            {
                case What.OPCUrl:
                    // OPCUrl lives on the parameter's OPCTag, not on the parameter itself like the
                    // other string fields.
                    this.OldVal = this.Parameter.OPCTag.OPCUrl;
                    this.Parameter.OPCTag.OPCUrl = this.NewVal;
                    break;
                case What.BlockName:
                    this.OldVal = this.Parameter.BlockName;
                    this.Parameter.BlockName = this.NewVal;
                    break;
                case What.BlockNumber:
                    this.OldVal = this.Parameter.BlockNumber;
                    this.Parameter.BlockNumber = this.NewVal;
                    break;
                case What.OPCParam:
                    this.OldVal = this.Parameter.OPCParam;
                    this.Parameter.OPCParam = this.NewVal;
                    break;
                case What.OPCRead:
                    this.OldFlag = this.Parameter.OPCRead;
                    this.Parameter.OPCRead = this.NewFlag;
                    break;
                case What.OPCWrite:
                    this.OldFlag = this.Parameter.OPCWrite;
                    this.Parameter.OPCWrite = this.NewFlag;
                    break;
                case What.OPCCompare:
                    this.OldFlag = this.Parameter.OPCCompare;
                    this.Parameter.OPCCompare = this.NewFlag;
                    break;
                case What.MetafileIndex:
                    this.OldInt = this.Parameter.MetafileIndex;
                    this.Parameter.MetafileIndex = this.NewInt;
                    break;
                case What.PacketPosition:
                    // The current position is kept in OldInt so that Undo can build the ID with it.
                    this.OldInt = Parameter.OPCTag.PacketID.PacketPosition;
                    // PacketID is replaced by a new CLPacketID built from the current type and the
                    // new position, not changed in place. For example, type T at position 3 with
                    // NewInt 7 saves 3 and sets (T, 7).
                    Parameter.OPCTag.PacketID = new PacketFiles.CLPacketID(Parameter.OPCTag.PacketID.PacketType, NewInt);
                    break;
            }
            return 0;
        }
        public override int Undo()
        {
            // Writes back the saved value that belongs to WhatToDo. It relies on Execute having
            // filled that value.
            switch (this.WhatToDo)
            {
                case What.OPCUrl:
                    this.Parameter.OPCTag.OPCUrl = this.OldVal;
                    break;
                case What.BlockName:
                    this.Parameter.BlockName = this.OldVal;
                    break;
                case What.BlockNumber:
                    this.Parameter.BlockNumber = this.OldVal;
                    break;
                case What.OPCParam:
                    this.Parameter.OPCParam = this.OldVal;
                    break;
                case What.OPCRead:
                    this.Parameter.OPCRead = this.OldFlag;
                    break;
                case What.OPCWrite:
                    this.Parameter.OPCWrite = this.OldFlag;
                    break;
                case What.OPCCompare:
                    this.Parameter.OPCCompare = this.OldFlag;
                    break;
                case What.MetafileIndex:
                    this.Parameter.MetafileIndex = this.OldInt;
                    break;
                case What.PacketPosition:
                    // The type is read at undo time. A type change made in between by the packet
                    // type command is therefore kept, and only the position returns to OldInt.
                    Parameter.OPCTag.PacketID = new PacketFiles.CLPacketID(Parameter.OPCTag.PacketID.PacketType, OldInt);
                    break;
            }
            return 0;
        }
        public override int Redo()
        {
            // Writes the new value again without capturing the old one, so OldVal, OldFlag or
            // OldInt from Execute stays valid for the next Undo.
            switch (this.WhatToDo)
            {
                case What.OPCUrl:
                    this.Parameter.OPCTag.OPCUrl = this.NewVal;
                    break;
                case What.BlockName:
                    this.Parameter.BlockName = this.NewVal;
                    break;
                case What.BlockNumber:
                    this.Parameter.BlockNumber = this.NewVal;
                    break;
                case What.OPCParam:
                    this.Parameter.OPCParam = this.NewVal;
                    break;
                case What.OPCRead:
                    this.Parameter.OPCRead = this.NewFlag;
                    break;
                case What.OPCWrite:
                    this.Parameter.OPCWrite = this.NewFlag;
                    break;
                case What.OPCCompare:
                    this.Parameter.OPCCompare = this.NewFlag;
                    break;
                case What.MetafileIndex:
                    this.Parameter.MetafileIndex = this.NewInt;
                    break;
                case What.PacketPosition:
                    Parameter.OPCTag.PacketID = new PacketFiles.CLPacketID(Parameter.OPCTag.PacketID.PacketType, NewInt);
                    break;
            }
            return 0;
        }
    }

    /// <summary>
    /// Changes the packet type of a parameter's OPC tag while keeping its position. Like the
    /// PacketPosition case above, it replaces the whole PacketID and carries over the other half.
    /// </summary>
    public class CLSetParameterPacketType : CLCommandBase
    {
        CLParameterBase Parameter;
        PacketFiles.EPacketType newValue;
        PacketFiles.EPacketType oldValue;
        public CLSetParameterPacketType(CLParameterBase param, PacketFiles.EPacketType value)
        {
            this.Parameter = param;
            this.newValue = value;
        }
        public override int Execute()
        {
            // The old type is saved before the new ID is built. The position is read fresh on each
            // call, so an Undo made while the position is 5 gives (old type, 5).
            oldValue = Parameter.OPCTag.PacketID.PacketType;
            Parameter.OPCTag.PacketID = new PacketFiles.CLPacketID(this.newValue, Parameter.OPCTag.PacketID.PacketPosition);
            return 0;
        }
        public override int Undo()
        {
            // Undo keeps the position present now and restores only the type.
            Parameter.OPCTag.PacketID = new PacketFiles.CLPacketID(this.oldValue, Parameter.OPCTag.PacketID.PacketPosition);
            return 0;
        }
        public override int Redo()
        {
            Parameter.OPCTag.PacketID = new PacketFiles.CLPacketID(this.newValue, Parameter.OPCTag.PacketID.PacketPosition);
            return 0;
        }
    }

    /// <summary>
    /// Toggles DontCopy on a parameter with the usual capture, restore and reapply steps.
    /// </summary>
    public class CLSetParameterDontCopy : CLCommandBase
    {
        CLParameterBase Parameter;
        bool newValue;
        bool oldValue;
        public CLSetParameterDontCopy(CLParameterBase param, bool value)
        {
            this.Parameter = param;
            this.newValue = value;
        }
        public override int Execute()
        {
            oldValue = Parameter.DontCopy;
            Parameter.DontCopy = this.newValue;
            return 0;
        }
        public override int Undo()
        {
            Parameter.DontCopy = this.oldValue;
            return 0;
        }
        public override int Redo()
        {
            Parameter.DontCopy = this.newValue;
            return 0;
        }
    }

    /// <summary>
    /// Same boolean swap, applied to GenericStorage.
    /// </summary>
    public class CLSetParameterGenericStorage : CLCommandBase
    {
        CLParameterBase Parameter;
        bool newValue;
        bool oldValue;
        public CLSetParameterGenericStorage(CLParameterBase param, bool value)
        {
            this.Parameter = param;
            this.newValue = value;
        }
        public override int Execute()
        {
            oldValue = Parameter.GenericStorage;
            Parameter.GenericStorage = this.newValue;
            return 0;
        }
        public override int Undo()
        {
            Parameter.GenericStorage = this.oldValue;
            return 0;
        }
        public override int Redo()
        {
            Parameter.GenericStorage = this.newValue;
            return 0;
        }
    }

    /// <summary>
    /// Works only on CLPhysicalParameter, saving and restoring its EConversionType.
    /// </summary>
    public class CLSetParameterConversion : CLCommandBase
    {
        CLPhysicalParameter Parameter;
        EConversionType NewValue;
        EConversionType OldValue;
        public CLSetParameterConversion(CLPhysicalParameter param, EConversionType conv)
        {
            Parameter = param;
            NewValue = conv;
        }
        public override int Execute()
        {
            this.OldValue = Parameter.Conversion;
            Parameter.Conversion = this.NewValue;
            return 0;
        }
        public override int Undo()
        {
            Parameter.Conversion = this.OldValue;
            return 0;
        }
        public override int Redo()
        {
            Parameter.Conversion = this.NewValue;
            return 0;
        }
    }

    /// <summary>
    /// Unit is swapped as a string, without touching the stored value or its limits.
    /// </summary>
    public class CLSetParameterUnit : CLCommandBase
    {
        CLParameterBase Parameter;
        string newUnit;
        string oldUnit;
        public CLSetParameterUnit(CLParameterBase param, string unit)
        {
            Parameter = param;
            newUnit = unit;
        }
        public override int Execute()
        {
            this.oldUnit = this.Parameter.Unit;
            this.Parameter.Unit = this.newUnit;
            return 0;
        }
        public override int Undo()
        {
            Parameter.Unit = this.oldUnit;
            return 0;
        }
        public override int Redo()
        {
            Parameter.Unit = this.newUnit;
            return 0;
        }
    }

    /// <summary>
    /// Points a reference parameter at another element. The old target is held so Undo can point
    /// the parameter back at it. A null parameter makes Execute return -1.
    /// </summary>
    public class CLSetParameterReference : CLCommandBase
    {
        CLReferenceParameter Parameter;
        CLElementBase NewReference;
        CLElementBase OldReference;
        public CLSetParameterReference(CLReferenceParameter param, CLElementBase elem)
        {
            Parameter = param;
            NewReference = elem;
        }
        public override int Execute()
        {
            if (Parameter == null)
            {
                return -1;
            }
            // If the parameter had no target and the getter returned null, Undo writes null back.
            this.OldReference = Parameter.Reference;
            Parameter.Reference = this.NewReference;
            return 0;
        }
        public override int Undo()
        {
            Parameter.Reference = this.OldReference;
            return 0;
        }
        public override int Redo()
        {
            Parameter.Reference = NewReference;
            return 0;
        }
    }

    /// <summary>
    /// Same pattern for the EReferenceType of a reference parameter, with the same null guard in
    /// Execute.
    /// </summary>
    public class CLSetParameterReferenceType : CLCommandBase
    {
        CLReferenceParameter Parameter;
        EReferenceType NewReferenceType;
        EReferenceType OldReferenceType;
        public CLSetParameterReferenceType(CLReferenceParameter param, EReferenceType refName)
        {
            Parameter = param;
            NewReferenceType = refName;
        }
        public override int Execute()
        {
            if (Parameter == null)
            {
                return -1;
            }
            // The type is saved only after the null check passes, so a failed Execute leaves
            // OldReferenceType at its default.
            this.OldReferenceType = Parameter.ReferenceType;
            Parameter.ReferenceType = NewReferenceType;
            return 0;
        }
        public override int Undo()
        {
            Parameter.ReferenceType = this.OldReferenceType;
            return 0;
        }
        public override int Redo()
        {
            Parameter.ReferenceType = NewReferenceType;
            return 0;
        }
    }

    /// <summary>
    /// Saves and restores the EParameterPrivileges value of a parameter.
    /// </summary>
    public class CLSetParameterPrivileg : CLCommandBase
    {
        CLParameterBase Parameter;
        EParameterPrivileges NewValue;
        EParameterPrivileges OldValue;
        public CLSetParameterPrivileg(CLParameterBase param, EParameterPrivileges priv)
        {
            Parameter = param;
            NewValue = priv;
        }
        public override int Execute()
        {
            this.OldValue = Parameter.Privilege;
            Parameter.Privilege = this.NewValue;
            return 0;
        }
        public override int Undo()
        {
            Parameter.Privilege = this.OldValue;
            return 0;
        }
        public override int Redo()
        {
            Parameter.Privilege = this.NewValue;
            return 0;
        }
    }

    /// <summary>
    /// Edits one detail of the rackbench range on a parameter's OPC tag. Every detail arrives as a
    /// string: four are stored as the Value of a sub-object, and DontHide is converted to bool.
    /// </summary>
    public class CLSetParameterRackbenchRange : CLCommandBase
    {
        CLParameterBase Parameter;
        /// <summary>
        /// Detail selects the target in all three switches. A value with no case leaves the range
        /// unchanged, and the method still returns 0.
        /// </summary>
        ERackbenchRangeDetail Detail;
        string NewValue;
        string OldValue;
        public CLSetParameterRackbenchRange(CLParameterBase param, ERackbenchRangeDetail detail, string rackbench)
        {
            this.Parameter = param;
            this.Detail = detail;
            this.NewValue = rackbench;
        }
        public override int Execute()
        {
            switch (Detail)
            {
                case ERackbenchRangeDetail.MinCI:
                    // MinCI, MaxCI, MinSM and MaxSM are objects whose Value string is written. The
                    // objects themselves stay in place.
                    this.OldValue = Parameter.OPCTag.RackbenchRange.MinCI.Value;
                    Parameter.OPCTag.RackbenchRange.MinCI.Value = NewValue;
                    break;
                case ERackbenchRangeDetail.MaxCI:
                    this.OldValue = Parameter.OPCTag.RackbenchRange.MaxCI.Value;
                    Parameter.OPCTag.RackbenchRange.MaxCI.Value = NewValue;
                    break;
                case ERackbenchRangeDetail.MinSM:
                    this.OldValue = Parameter.OPCTag.RackbenchRange.MinSM.Value;
                    Parameter.OPCTag.RackbenchRange.MinSM.Value = NewValue;
                    break;
                case ERackbenchRangeDetail.MaxSM:
                    this.OldValue = Parameter.OPCTag.RackbenchRange.MaxSM.Value;
                    Parameter.OPCTag.RackbenchRange.MaxSM.Value = NewValue;
                    break;
                case ERackbenchRangeDetail.DontHide:
                    // The old flag is kept as text through bool.ToString, which gives "True" or
                    // "False". Convert.ToBoolean parses either back on Undo.
                    this.OldValue = Parameter.OPCTag.RackbenchRange.DontHide.ToString();
                    // Convert.ToBoolean accepts "true" or "false" in any letter case, with
                    // surrounding spaces allowed. Any other text throws FormatException, and null
                    // gives false.
                    Parameter.OPCTag.RackbenchRange.DontHide =  System.Convert.ToBoolean( NewValue);
                    break;
            }
            return 0;
        }
        public override int Undo()
        {
            switch (Detail)
            {
                case ERackbenchRangeDetail.MinCI:
                    Parameter.OPCTag.RackbenchRange.MinCI.Value = this.OldValue;
                    break;
                case ERackbenchRangeDetail.MaxCI:
                    Parameter.OPCTag.RackbenchRange.MaxCI.Value = this.OldValue;
                    break;
                case ERackbenchRangeDetail.MinSM:
                    Parameter.OPCTag.RackbenchRange.MinSM.Value = this.OldValue;
                    break;
                case ERackbenchRangeDetail.MaxSM:
                    Parameter.OPCTag.RackbenchRange.MaxSM.Value = this.OldValue;
                    break;
                case ERackbenchRangeDetail.DontHide:
                    Parameter.OPCTag.RackbenchRange.DontHide = System.Convert.ToBoolean( this.OldValue);
                    break;
            }
            return 0;
        }
        public override int Redo()
        {
            // Redo writes NewValue again and does not refresh OldValue, so the next Undo still
            // returns to the value saved by Execute.
            switch (Detail)
            {
                case ERackbenchRangeDetail.MinCI:
                    Parameter.OPCTag.RackbenchRange.MinCI.Value = this.NewValue;
                    break;
                case ERackbenchRangeDetail.MaxCI:
                    Parameter.OPCTag.RackbenchRange.MaxCI.Value = this.NewValue;
                    break;
                case ERackbenchRangeDetail.MinSM:
                    Parameter.OPCTag.RackbenchRange.MinSM.Value = this.NewValue;
                    break;
                case ERackbenchRangeDetail.MaxSM:
                    Parameter.OPCTag.RackbenchRange.MaxSM.Value = this.NewValue;
                    break;
                case ERackbenchRangeDetail.DontHide:
                    Parameter.OPCTag.RackbenchRange.DontHide = System.Convert.ToBoolean(this.NewValue);
                    break;
            }
            return 0;
        }
    }

    /// <summary>
    /// Swaps the NodeTabs value of a parameter. The old value is saved as it is and written back on
    /// Undo.
    /// </summary>
    public class CLSetParameterNodeTabs : CLCommandBase
    {
        CLParameterBase Parameter;
        CLNodeTabs NewValue;
        CLNodeTabs OldValue;

        public CLSetParameterNodeTabs(CLParameterBase param, CLNodeTabs tabs)
        {
            Parameter = param;
            NewValue = tabs;
        }

        public override int Execute()
        {
            this.OldValue = Parameter.NodeTabs;
            Parameter.NodeTabs = NewValue;
            return 0;
        }

        public override int Undo()
        {
            Parameter.NodeTabs = this.OldValue;
            return 0;
        }

        public override int Redo()
        {
            Parameter.NodeTabs = NewValue;
            return 0;
        }
    }
}
