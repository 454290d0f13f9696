/*
 * Base element for a module that carries an application id, an equipment id and a hardware
 * version, all saved as XML attributes, plus interactive and active flags. Changing the hardware
 * version pushes rackbench data into every parameter below the module through
 * InternalPropagateRackbench, which subclasses fill in. Parameter updates stay suspended while
 * that runs. ReadFromXmlClass orders its steps so that this propagation comes after everything
 * else is read. Verify checks that the module's channels do not point to more than one CMM.
 */
using System.Collections;
using NorsaVex.Compass.Setup.DataModel.Validation;
using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.DataModel
{
   public class CLModule : CLElementBase, IVerifiable
   {
      protected bool _IsInteractive = false;
      protected bool _ActiveState = false;

      [CLParameterName(CLParameterNames.ApplicationId)]
      protected string _ApplicationId = null;
      protected string _EquipmentId = null;
      protected string _HardwareVersion = null;

      public override string GetXmlName()
      {
         return CLXmlNodeNames.Module;
      }

      public override bool HasUniqueId()
      {
         return true;
      }

      public override bool HasUniqueName()
      {
         return true;
      }
      /// <summary>
      /// Plain flag that raises no change notification.
      /// </summary>
      public virtual bool IsInteractive
      {
         get { return _IsInteractive; }
         set
         {
            if (_IsInteractive != value)
            {
               _IsInteractive = value;
            }
         }
      }
      public virtual bool ActiveState
      {
         get { return _ActiveState; }
         // On a real change the event fires first, then the alarm status is reset to Undef, and
         // going inactive then sets the offline status.
         set
         {
            if (_ActiveState != value)
            {
               _ActiveState = value;
               OnActiveStateChanged();
               _AlarmStatus = EAlarmStates.Undef;
               if (!_ActiveState)
               {
                  //if we are offline we should not represent an alarm.
                  SetStatusToOffline();
               }
            }
         }
      }
      public event ActiveStateChangedEventHandler ActiveStateChanged;
      /// <summary>
      /// Passes the new state to subscribers, and does nothing when there are none.
      /// </summary>
      protected virtual void OnActiveStateChanged()
      {
         if (ActiveStateChanged != null)
         {
            ActiveStateChanged(this, ActiveState);
         }
      }
      /// <summary>
      /// The base module reports no flags as set.
      /// </summary>
      public virtual bool ModuleFlags(EModuleFlags flags)
      {
         return false;
      }

      public string ApplicationId
      {
         get { return _ApplicationId; }
         // The CLParameterName attribute for this value sits on the _ApplicationId field, whose
         // name is what SetParameterOf receives here.
         set
         {
            if (_ApplicationId != value)
            {
               _ApplicationId = value;
               _ModifiedFlag = true;
               CLParameterNameAttribute.SetParameterOf(this, "_ApplicationId");
               OnChanged();
            }
         }
      }
      [CLParameterName(CLParameterNames.EquipmentId)]
      public string EquipmentId
      {
         get { return _EquipmentId; }
         // When a plant exists and CheckEquipmentId returns a negative value, the id is stored as
         // an empty string instead, and without a plant the value is taken as given. Only a change
         // of the stored value marks the module modified and notifies.
         set
         {
            string newValue = value;
            if (Plant != null)
            {
               if (Plant.CheckEquipmentId(this, value) < 0)
               {
                  newValue = string.Empty;
               }
            }
            if (_EquipmentId != newValue)
            {
               _EquipmentId = newValue;
               _ModifiedFlag = true;
               CLParameterNameAttribute.SetParameterOf(this, CLParameterNames.EquipmentId);
               OnChanged();
            }
         }
      }
      [CLParameterName(CLParameterNames.HardwareVersion)]
      public string HardwareVersion
      {
         get{ return _HardwareVersion;}
         // Rackbench data is propagated only when the version actually changes.
         set{
            if (_HardwareVersion != value)
            {
               _HardwareVersion = value;
               _ModifiedFlag = true;
               CLParameterNameAttribute.SetParameterOf(this, CLParameterNames.HardwareVersion);
               OnChanged();
               PropagateRackbench();
            }
         }
      }
      public void PropagateRackbench()
      {
         //disable OnChanged()(modification date update) signal, re-enable it after all paramets and repo is updated
         ArrayList parameters = RecursiveParameters();
         CLRackbench rackbench = new CLRackbench(HardwareVersion);
         foreach (CLParameterBase p in parameters)
         {
            p.BeginUpdate();
         }
         InternalPropagateRackbench(rackbench, parameters);
         foreach (CLParameterBase p in parameters)
         {
            p.EndUpdate();
         }
      }
      /// <summary>
      /// The base does nothing, and derived modules apply the rackbench to the collected
      /// parameters.
      /// </summary>
      protected virtual void InternalPropagateRackbench(CLRackbench rackbench, ArrayList all)
      {}

      public override void ReadFromXmlClass(XLSetupBase member)
      {
         XLModule xlModule = member as XLModule;
         if (xlModule.AppId != null)
         {
            ApplicationId = xlModule.AppId;
         }
         if (xlModule.Serial != null)
         {
            EquipmentId = xlModule.Serial;
            // MUST set equipment id before calling base.ReadFromXmlClass()
            //  so all changes are propagated
         }
         base.ReadFromXmlClass(member);

         // NOTE: This must be the LAST thing done in this method, because
         //  this will attempt to propagate rackbench information, and
         //  all fields must be read in before propagating.
         if (xlModule.Hardware != null)
         {
            HardwareVersion = xlModule.Hardware;
         }
      }

      /// <summary>
      /// Each id is written as an attribute only when it is non-empty, so a null or empty value
      /// leaves no attribute.
      /// </summary>
      public override void SaveToXml(CLXmlElement element)
      {
         base.SaveToXml(element);
         if (_ApplicationId != null && _ApplicationId.Length > 0)
         {
            element.AppendAttribute(CLAttributeNames.AppId, _ApplicationId.ToString());
         }
         if (_EquipmentId != null && _EquipmentId.Length > 0)
         {
            element.AppendAttribute(CLAttributeNames.Serial, _EquipmentId.ToString());
         }
         if (_HardwareVersion != null && _HardwareVersion.Length > 0)
         {
            element.AppendAttribute(CLAttributeNames.Hardware, _HardwareVersion.ToString());
         }
      }

      #region Validation

      /// <summary>
      /// CLSMM and CLImexNode modules are not checked. The CMM of each channel found by
      /// FindElementsByType is collected once, and an error is returned when more than one distinct
      /// CMM shows up, otherwise null. Two channels on machines sharing one CMM give no message,
      /// but a third channel whose machine has another CMM gives one.
      /// </summary>
      public XLMessage[] Verify()
      {
         if (this is CLSMM || this is CLImexNode)
         {
            return null;
         }
         System.Collections.ArrayList validationResult = new System.Collections.ArrayList();
         System.Collections.ArrayList validateChildren = FindElementsByType(typeof(CLChannel), false);
         System.Collections.ArrayList cmmList = new System.Collections.ArrayList();
         if ((validateChildren != null) && (validateChildren.Count > 0))
         {
            foreach (CLChannel child in validateChildren)
            {
               CLCMM cmm = GetCmmForChannel(child);
               if ((cmm != null) && !cmmList.Contains(cmm))
               {
                  cmmList.Add(cmm);
               }
            }
         }
         if (cmmList.Count > 1)
         {
            validationResult.Add(new XLMessage(
                                    XTMessageType.Error,
                                    CLTextRepository.Instance.GetTextFormatString("Validate.Channel.DifferentCMM")));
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
      
      #endregion Validation

      #region DataModelTree support
      /// <summary>
      /// Returns null for a null channel, a channel with no machine, or a machine with no CMM.
      /// </summary>
      public CLCMM GetCmmForChannel(CLChannel channel)
      {
         if (channel == null)
         {
            return null;
         }

         if (channel.Machine == null)
         {
            return null;
         }
         if (channel.Machine.CMM == null)
         {
            return null;
         }
         return channel.Machine.CMM;
      }
      #endregion
   }
}
