/*
 * Holds the controlling measurement lines of a machine, where each line's limits for each state
 * decide which machine state applies, and checks that those limits keep the states apart.
 * CreateReferences loads the state names once through MachineStateIDProvider and ReleaseReferences
 * drops them. Until they are loaded again, MachineStateList falls back to
 * CLDataModel.DefaultMachineStateDefinition. Each CLControllingMeasurement child holds its
 * CLMachineStateLimit entries at positions equal to the state numbers, and the limit queries,
 * Verify and IsValid all read them that way while skipping child 0. Lines are added, replaced and
 * removed from CLPrimaryMeasurement members, which FillTree offers in a TreeView.
 */
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using NorsaVex.Compass.Setup.CompassSimulator;
using NorsaVex.Compass.Setup.DataModel.Validation;
using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.DataModel
{
   [CLXmlNodeName(CLXmlNodeNames.MachineStateSetup)]
   public class CLMachineStateSetup : CLElementBase, IVerifiable
   {
      /// <summary>
      /// Index of the running state. GetAvailableMachineStateList falls back to it alone when no
      /// state is selectable, and IsValid treats it as valid while the setup holds exactly one
      /// line.
      /// </summary>
      public const int RunningMachineStateIndex = 3;
      /// <summary>
      /// Index of the default state, which GetAvailableMachineStateList adds to any non-empty
      /// selection that lacks it.
      /// </summary>
      public const int DefaultMachineStateIndex = 5;
      /// <summary>
      /// State 8 is kept out of the loaded names and out of GetMachineStates, and
      /// PrimaryMachineStateIndex exposes the same value publicly.
      /// </summary>
      private const int SpecialMachineState     = 8;
      public const int PrimaryMachineStateIndex = SpecialMachineState;

      /// <summary>
      /// Builds a setup from the layout registered for XLMachineStateSetup, and throws
      /// NotSupportedException if the layout returned is of another type.
      /// </summary>
      public static CLMachineStateSetup Create()
      {
         XLSetupBase layout = CLLayoutFileProvider.Instance.GetLayoutByType(typeof(XLMachineStateSetup));
         if (!(layout is XLMachineStateSetup))
         {
            throw new System.NotSupportedException();
         }
         var machinestateSetup = CLXmlSetup.CreateElement(layout) as CLMachineStateSetup;

         // Make sure a ControllingMeasurement is always defined, or uexpected errors
         //  will be thrown when the line is deleted.
         if (machinestateSetup.ElementList.Count == 0)
         {
            CLControllingMeasurement childLine = CLControllingMeasurement.Create(null);
            machinestateSetup.Add(childLine);
         }

         return machinestateSetup;
      }

      /// <summary>
      /// Becomes true once CreateReferences has loaded the state names, and ReleaseReferences sets
      /// it back to false.
      /// </summary>
      bool           _IsMSInit;
      /// <summary>
      /// Maps state number to state name and is filled by InitMachineStateNameList. While it is
      /// null, MachineStateList uses the default definition.
      /// </summary>
      Hashtable _MachineStateNameList;

      #region Read Machine state from Storage

      /// <summary>
      /// Loads the state names for the owning machine, found by its node key. A VC6000-only plant,
      /// or an owner that is not a CLMachine, leaves the list as it is. If the provider is still
      /// not loaded after a request, the list is not touched. If anything throws, the failure is
      /// logged at info level and the list is set to null so the defaults apply.
      /// </summary>
      protected virtual void InitMachineStateNameList()
      {
         if (Plant != null && Plant.VC6000Only)
         {
            return; // no machine states
         }
         CLMachine machine = Owner as CLMachine;
         if (machine == null)
         {
            return; // MachineStateSetup must lie directly below a machine - something is wrong
         }
         try
         {
            var provider = new MachineStateIDProvider(machine.GetNodeKey());
            if (!provider.IsLoaded)
            {
               provider.DoSRequest(true);
            }
            if (provider.IsLoaded)
            {
               _MachineStateNameList = new Hashtable();
               foreach (MachineStateIdentifier msID in provider.MachineStates)
               {
                  // Only values 0 to 7 are kept, so state 8 and negative values never enter the
                  // list, and a later entry with the same value overwrites an earlier one.
                  if ((msID != null) &&
                      (0 <= msID.MachineStateValue) &&
                      (msID.MachineStateValue < SpecialMachineState))
                  {
                     _MachineStateNameList[msID.MachineStateValue] = msID.MachineStateName;
                  }
               }
            }
         }
         catch (System.Exception e)
         {
            Logger.Info("No machine state for machine: " + machine.GetNodeKey(), e);
            _MachineStateNameList = null;
         }
      }

      #endregion Read Machine state from Storage

      #region MachineStates

      /// <summary>
      /// Returns the loaded names when present, otherwise the shared default definition.
      /// </summary>
      Hashtable MachineStateList
      {
         get
         {
            if (_MachineStateNameList != null)
            {
               return _MachineStateNameList;
            }
            return CLDataModel.DefaultMachineStateDefinition;
         }
      }

      /// <summary>
      /// Copies MachineStateList into a new table without key 8, so callers can change the result
      /// without altering the source table.
      /// </summary>
      public virtual Hashtable GetMachineStates()
      {
         var result = new Hashtable();

         foreach (DictionaryEntry item in MachineStateList)
         {
            if (((int)item.Key) != SpecialMachineState)
            {
               result.Add(item.Key, item.Value);
            }
         }

         return result;
      }

      public virtual bool IsStateEnabledInEditor(int machineStateIndex)
      {
         return true;
      }

      public virtual bool IsStateEnabledInSmm(int machineStateIndex)
      {
         return true;
      }

      /// <summary>
      /// A state is selectable when at least one line holds a valid limit for it under a numeric or
      /// lookup measurement.
      /// </summary>
      protected virtual bool IsMachineStateSelectable(int machineStateIndex)
      {
         var limits = GetMachineStateLimit(machineStateIndex);
         return (limits.Length > 0);
      }
      #endregion

      #region View operation

      /// <summary>
      /// Verify compares states 0 up to this count minus one, so with 5 it checks states 0 to 4.
      /// </summary>
      public virtual int NumberOfMachineStates
      {
         get { return 5; }
      }

      /// <summary>
      /// Returns "???" for a VC6000-only plant or for an index that has no name.
      /// </summary>
      public virtual string GetMachineStateName(int index)
      {
         if (Plant != null && Plant.VC6000Only)
         {
            return "???";
         }
         if (MachineStateList.ContainsKey(index))
         {
            return MachineStateList[index] as string;
         }
         return "???";
      }

      public virtual bool IsCvmCompatible
      {
         get { return true; }
      }

      /// <summary>
      /// Get list of available machine state
      /// </summary>
      /// <param name="all"> true if all machine states should be returned </param>
      /// <returns> subset of GetMachineStates() </returns>
      public Hashtable GetAvailableMachineStateList(bool all)
      {
         var availableMachineState = new Hashtable();
         Hashtable allMachineStates = GetMachineStates();
         foreach (DictionaryEntry item in allMachineStates)
         {
            var index = (int)item.Key;
            if (all || IsMachineStateSelectable(index))
            {
               availableMachineState[item.Key] = item.Value;
            }
         }
         // With all false and no selectable state, the result is just the running state 3.
         // Otherwise state 5 is added if missing, so if only state 1 is selectable the result is
         // {1, 5}. Names come from GetMachineStates, so a key absent there is added with a null
         // name.
         if (availableMachineState.Count == 0)
         {
            availableMachineState.Add(RunningMachineStateIndex, allMachineStates[RunningMachineStateIndex]);
         }
         else if (!availableMachineState.Contains(DefaultMachineStateIndex))
         {
            availableMachineState.Add(DefaultMachineStateIndex, allMachineStates[DefaultMachineStateIndex]);
         }
         return availableMachineState;
      }

      /// <summary>
      /// Scans the lines from child 1 and returns the first valid limit for the state among lines
      /// with a numeric measurement, or null if there is none.
      /// </summary>
      public CLMachineStateLimit GetMachineStateNumericLimit(int index)
      {
         for (int i = 1; i < ElementList.Count; i++)
         {
            var potentialLimit = ElementList[i] as CLControllingMeasurement;
            if ((potentialLimit != null) &&
                (potentialLimit.Measurement != null) &&
                (potentialLimit.MeasurementType == EMeasurementLimitType.Numeric))
            {
               // The state number is used directly as the position among the line's children.
               var limit = potentialLimit.ElementList[index] as CLMachineStateLimit;
               if ((limit != null) && limit.IsValid)
               {
                  return limit;
               }
            }
         }
         return null;
      }

      /// <summary>
      /// Collects every valid limit for the state from lines with a numeric or lookup measurement,
      /// in line order, and returns an empty array if there are none.
      /// </summary>
      public CLMachineStateLimit[] GetMachineStateLimit(int index)
      {
         var result = new System.Collections.ArrayList();
         for (int i = 1; i < ElementList.Count; i++)
         {
            var potentialLimit = ElementList[i] as CLControllingMeasurement;
            if ((potentialLimit != null) &&
                (potentialLimit.Measurement != null) &&
                (potentialLimit.MeasurementType != EMeasurementLimitType.None))
            {
               var limit = potentialLimit.ElementList[index] as CLMachineStateLimit;
               if ((limit != null) && limit.IsValid)
               {
                  result.Add(limit);
               }
            }
         }
         return (CLMachineStateLimit[])result.ToArray(typeof(CLMachineStateLimit));
      }
      #endregion

      #region Add Delete operations

      public override bool HasNodeKey()
      {
         return false;
      }

      /// <summary>
      /// Among element children only CLControllingMeasurement may be inserted, while members that
      /// are not CLElementBase pass through to the base.
      /// </summary>
      public override void Insert(int index, IMember member)
      {
         if ((member is CLElementBase) && !(member is CLControllingMeasurement))
         {
            throw new System.NotSupportedException("CLMachineStateSetup only supports CLControllingMeasurement as children");
         }
         base.Insert(index, member);
      }

      #endregion Add/Delete operations

      #region Init read

      public override void CreateReferences()
      {
         base.CreateReferences();
         // Names are loaded on the first CreateReferences; ReleaseReferences clears the flag, so
         // they are loaded again on the next CreateReferences.
         if (!_IsMSInit)
         {
            InitMachineStateNameList();
            _IsMSInit = true;
         }
      }

      #endregion

      #region Close

      /// <summary>
      /// Dropping the names makes MachineStateList use the defaults until the next CreateReferences
      /// reloads them.
      /// </summary>
      public override void ReleaseReferences()
      {
         if (_MachineStateNameList != null)
         {
            _MachineStateNameList.Clear();
            _MachineStateNameList = null;
         }
         _IsMSInit = false;
         base.ReleaseReferences();
      }

      #endregion

      #region Read & Write
      public override void ReadFromXmlClass(XLSetupBase member)
      {
         if (!(member is XLMachineStateSetup))
         {
            throw new System.NotSupportedException("For this member: " + member);
         }
         base.ReadFromXmlClass(member);
      }

      /// <summary>
      /// Writes a MachineStateSetup node under element and lets the base write this setup's content
      /// into that new node.
      /// </summary>
      public override void SaveToXml(CLXmlElement element)
      {
         CLXmlElement newElement = element.AppendChild(CLXmlNodeNames.MachineStateSetup);
         base.SaveToXml(newElement);
      }
      #endregion read & write

      #region Verify

      /// <summary>
      /// Snapshot of one state's limit on one line, used for the overlap test in Verify.
      /// </summary>
      class Limit
      {
         public EMeasurementLimitType LimitType;

         double    LowerLimit;
         double    UpperLimit;
         bool      LogicState;
         bool      LogicStateDefined;

         /// <summary>
         /// Numeric limits copy the lower and upper bounds, and an empty value means open: an empty
         /// lower bound becomes -1e37 and an empty upper bound becomes 1e37. Lookup limits record
         /// "Inactive" as defined false and "Active" as defined true, while any other id leaves the
         /// state undefined. Other measurement types, or an owner that is not a controlling
         /// measurement, leave every field at its default.
         /// </summary>
         public Limit(CLMachineStateLimit limit)
         {
            var owner = limit.Owner as CLControllingMeasurement;
            if (owner != null)
            {
               if (owner.MeasurementType == EMeasurementLimitType.Numeric)
               {
                  LimitType = EMeasurementLimitType.Numeric;
                  CLParameterBase lowerLimitParam = limit.ParameterList[EMachineStateSetupNames.LowerLimit];
                  CLParameterBase upperLimitParam = limit.ParameterList[EMachineStateSetupNames.UpperLimit];
                  if (!string.IsNullOrEmpty(lowerLimitParam.Val))
                  {
                     LowerLimit = lowerLimitParam.D;
                  }
                  else
                  {
                     LowerLimit = -1e37;
                  }
                  if (!string.IsNullOrEmpty(upperLimitParam.Val))
                  {
                     UpperLimit = upperLimitParam.D;
                  }
                  else
                  {
                     UpperLimit = 1e37;
                  }
               }
               else if (owner.MeasurementType == EMeasurementLimitType.Lookup)
               {
                  LimitType = EMeasurementLimitType.Lookup;
                  var logicStateParam = limit.ParameterList[EMachineStateSetupNames.LogicState] as CLLookupParameter;
                  if (logicStateParam.LookupId == "Inactive")
                  {
                     LogicStateDefined = true;
                  }
                  else if (logicStateParam.LookupId == "Active")
                  {
                     LogicStateDefined = true;
                     LogicState = true;
                  }
               }
            }
         }

         /// <summary>
         /// Numeric ranges overlap when an end of one lies inside the other, and the tests are
         /// half-open so ranges that only touch do not overlap. For [0,10] and [10,20] every test
         /// fails on 10 &lt; 10, so they are apart, while [0,10] and [5,15] overlap because 5 lies
         /// in [0,10). Lookup limits overlap unless both are defined and differ, so Active against
         /// Inactive is apart and Active against an undefined limit overlaps.
         /// </summary>
         public static bool LimitsOverlap(Limit one, Limit two)
         {
            if (one == null || two == null)
            {
               return true; // can not compare undefinded limits, assume they overlap
            }
            if (one.LimitType != two.LimitType)
            {
               return true; // different limittype, assume overlap
            }
            if (one.LimitType == EMeasurementLimitType.Numeric)
            {
               if ((one.LowerLimit <= two.LowerLimit && two.LowerLimit < one.UpperLimit) ||  // two's lower inside one
                   (one.LowerLimit < two.UpperLimit && two.UpperLimit <= one.UpperLimit) ||  // twos's  upper inside one
                   (two.LowerLimit <= one.LowerLimit && one.LowerLimit < two.UpperLimit) ||  // one's lower inside two
                   (two.LowerLimit < one.UpperLimit && one.UpperLimit <= two.UpperLimit)) // one's upper inside two
               {
                  return true;
               }
            }
            else if (one.LimitType == EMeasurementLimitType.Lookup)
            {
               return (!(one.LogicStateDefined && two.LogicStateDefined) || (one.LogicState == two.LogicState));
            }
            // Reached for numeric limits when no test matches, and for any limit type other than
            // numeric or lookup.
            return false;
         }
      }
      /// <summary>
      /// Reports one error for each pair of active states that no line can tell apart. Returns null
      /// when the owner is not an active CLElementBase, when there are no lines beyond child 0, or
      /// when no pair clashes.
      /// </summary>
      public virtual XLMessage[] Verify()
      {
         if (!(Owner is CLElementBase) || !(Owner as CLElementBase).Active)
         {
            return null;
         }
         System.Collections.ArrayList validationResult = new System.Collections.ArrayList();
         int numberOfMachineStates = NumberOfMachineStates;
         int linecount = ElementList.Count;
         if (numberOfMachineStates <= 0 || linecount <= 1)
         {
            return null;
         }
         // Indexed as [state, line], where a null cell means no valid limit, which LimitsOverlap
         // treats as overlapping.
         var limits = new Limit[numberOfMachineStates, linecount]; // element at [0] is not used
         for (int i = 1; i < linecount; i++)
         {
            var line = ElementList[i] as CLControllingMeasurement;
            if ((line != null) &&
                (line.Measurement != null) &&
                (line.MeasurementType != EMeasurementLimitType.None))
            {
               for (int state = 0; state < numberOfMachineStates; state++)
               {
                  var limit = line.ElementList[state] as CLMachineStateLimit;
                  if ((limit != null) && limit.IsValid)
                  {
                     limits[state, i] = new Limit(limit);
                  }
               }
            }
         }

         // A state takes part only when the editor enables it and at least one line holds a limit
         // for it.
         bool[] stateIsAcidve = new bool[numberOfMachineStates];
         for (int state = 0; state < numberOfMachineStates; state++ )
         {
            bool typeFound = false;
            if (IsStateEnabledInEditor(state))
            {
               for (int i = 1; i < linecount; i++)
               {
                  if ((limits[state, i] != null) && (limits[state, i].LimitType != EMeasurementLimitType.None))
                  {
                     typeFound = true;
                  }
               }
            }
            stateIsAcidve[state] = typeFound;
         }

         // Each unordered pair of states is checked once, because state1 always starts after
         // state0.
         for (int state0 = 0; state0 < numberOfMachineStates; state0++)
         {
            if (stateIsAcidve[state0])
            {
               for (int state1 = state0 + 1; state1 < numberOfMachineStates; state1++)
               {
                  if (stateIsAcidve[state1])
                  {
                     bool overlap = false;
                     for (int i = 1; i < linecount; i++)
                     {
                        if (!Limit.LimitsOverlap(limits[state0, i], limits[state1, i]))
                        {
                           overlap = true; // limits dont overlap for this channel, no need to continue inner for loop
                           break;
                        }
                     }
                     if (!overlap)
                     { // all channels overlapped (or was undefined)
                        validationResult.Add(new XLMessage(
                           XTMessageType.Error,
                           CLTextRepository.Instance.GetTextFormatString("Validate.MachineState.Overlap", GetMachineStateName(state0), GetMachineStateName(state1))));
                     }
                  }
               }
            }
         }
         if (validationResult.Count != 0)
         {
            return (XLMessage[])validationResult.ToArray(typeof(XLMessage));
         }
         else
         {
            return null;
         }
      }
      /// <summary>
      /// State 5 is valid unless the setup has exactly one line. State 3 is valid with exactly one
      /// line or when some line has a valid limit for it, and any other state needs such a limit.
      /// </summary>
      public bool IsValid(int machineStateIndex)
      {
         if (DefaultMachineStateIndex == machineStateIndex)
         {
            return (ElementList.Count != 1);
         }
         else if (RunningMachineStateIndex == machineStateIndex)
         {
            return (ElementList.Count == 1) || HasLimitsDefined(machineStateIndex);
         }
         return HasLimitsDefined(machineStateIndex);
      }
      /// <summary>
      /// Uses the same line filter as GetMachineStateLimit but stops at the first valid limit.
      /// </summary>
      bool HasLimitsDefined(int machineStateIndex)
      {
         for (int i = 1; i < ElementList.Count; i++)
         {
            var line = ElementList[i] as CLControllingMeasurement;
            if ((line != null) && 
                (line.Measurement != null) &&
                (line.MeasurementType != EMeasurementLimitType.None))
            {
               var limit = line.ElementList[machineStateIndex] as CLMachineStateLimit;
               if ((limit != null) && limit.IsValid)
               {
                  return true;
               }
            }
         }
         return false;
      }

      #endregion Verify

      #region TreeFiller

      /// <summary>
      /// Fill the list with possible measurements.
      /// </summary>
      public virtual void FillTree(TreeView measTree)
      {
         foreach (CLChannel channel in ((CLElementBase)Owner).ElementList)
         {
            if (channel != null)
            {
               // One node is built per child of the owner, and each child is taken as a channel.
               TreeNode channelNode = new TreeNode(channel.NodeName) { Tag = channel };

               foreach (CLPrimaryMeasurement primaryMeas in channel.ElementList)
               {
                  // A measurement is offered only when no line uses it yet, it is active and
                  // visible in both respects, it is not on an Imex channel, and it is an analog
                  // input, a digital input or of type None.
                  if (primaryMeas != null &&
                      !IsSelected(primaryMeas) &&
                      primaryMeas.Active &&
                      primaryMeas.ResVisible &&
                      primaryMeas.HierVisible &&
                      !primaryMeas.Channel.IsImexChannel)
                  {
                     if ((primaryMeas.MeasurementType == EPrimaryMeasurementType.AnalogInput) ||
                         (primaryMeas.MeasurementType == EPrimaryMeasurementType.DigitalInput) ||
                         (primaryMeas.MeasurementType == EPrimaryMeasurementType.None))
                     {
                        var description = primaryMeas.ParameterList[EMeasurementParameterNames.Description];
                        // The label is "name (description)", with empty parentheses when there is
                        // no Description parameter.
                        TreeNode rowNode = new TreeNode(string.Format("{0} ({1})", primaryMeas.NodeName, description != null ? description.Val : "")) { Tag = primaryMeas };

                        channelNode.Nodes.Add(rowNode);
                     }
                  }
               }
               // Channels without any offerable measurement are left out of the tree.
               if (channelNode.Nodes.Count > 0)
               {
                  measTree.Nodes.Add(channelNode);
               }
            }
         }
      }
      
      #endregion TreeFiller

      #region Add/remove child

      /// <summary>
      /// Determines if a certain measurement already is used.
      /// </summary>
      /// <param name="member">The member.</param>
      protected virtual bool IsSelected(IMember member)
      {
         // ToPrimaryMeasurement throws for a member that is not a CLPrimaryMeasurement. The check
         // compares by reference against the Measurement of every line, child 0 included.
         CLPrimaryMeasurement measurementToCheck = ToPrimaryMeasurement(member);
         foreach (CLElementBase element in ElementList)
         {
            if ((element is CLControllingMeasurement) && (((CLControllingMeasurement)element).Measurement == measurementToCheck))
            {
               return true;
            }
         }
         return false;
      }
      public virtual bool IsValidMember(IMember member)
      {
         return (member is CLPrimaryMeasurement);
      }

      public virtual void AddControllingMeasurement(IMember member)
      {
         // Appends a new line at the end, and throws through ToPrimaryMeasurement if member is not
         // a primary measurement.
         CLControllingMeasurement controllingMeasurement = CLControllingMeasurement.Create(ToPrimaryMeasurement(member));
         Add(controllingMeasurement);
      }

      public virtual void RemoveControllingMeasurement(CLControllingMeasurement controllingMeasurement)
      {
         Remove(controllingMeasurement);
      }

      public virtual void ReplaceControllingMeasurement(CLControllingMeasurement controllingMeasurement, IMember selectedElement)
      {
         // The position is read before removal so that the new line takes the removed line's
         // place, keeping the line order and with it the order of the limit scans.
         int index = controllingMeasurement.Index;
         Remove(controllingMeasurement);
         InsertControllingMeasurement(index, selectedElement);
      }

      void InsertControllingMeasurement(int index, IMember member)
      {
         CLControllingMeasurement controllingMeasurement = CLControllingMeasurement.Create(ToPrimaryMeasurement(member));
         Insert(index, controllingMeasurement);
      }

      /// <summary>
      /// Cast a member to a CLPrimaryMeasurement
      /// </summary>
      /// <exception cref="System.Exception">Throws exception if cast fails</exception>
      static CLPrimaryMeasurement ToPrimaryMeasurement(IMember member)
      {
         var measurement = member as CLPrimaryMeasurement;
         if (!(member is CLPrimaryMeasurement))
         {
            throw new System.Exception(string.Format("Element was expected to be of type {0} but was {1}", typeof(CLPrimaryMeasurement), member.GetType()));
         }
         return measurement;
      }

      #endregion Add/remove child
   }
}
