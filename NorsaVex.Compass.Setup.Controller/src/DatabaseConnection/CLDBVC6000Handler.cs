/*
 * Moves a VC6000 rack's settings between the element's parameter list and a VC6000Setup record
 * handled by a RackProvider. Save builds a fresh record with empty network, serial and SMM parts.
 * It fills that record from the element through TansferData, lets the base handler save, then
 * sends the record with RackProvider.Update. Load fetches the record, copies its values into the
 * element and marks the element loaded, all between the controller's StartUpdate and EndUpdate.
 * AddSMMResource and GetSMMResource work on the SMM list of the record that was last built or
 * loaded.
 */
using System;
using System.Collections;

using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.CompassSimulator;

namespace NorsaVex.Compass.Setup.Controller.DatabaseConnection
{
	public class CLDBVC6000Handler: CLDBDefaultHandler
	{
		#region Fields

		/// <summary>
		/// Set by Save or Load; the SMM helpers read this record, so one of those must have run
		/// first.
		/// </summary>
		private VC6000Setup _VC6000Setup = null;

		#endregion Fields

		#region Constructors

		public CLDBVC6000Handler(CLElementBase element) : base(element)
		{
		}

		#endregion Constructors

		#region Methods

		public override void Save(CLDBHandler parentHandler)
		{
			_VC6000Setup = new VC6000Setup();
			_VC6000Setup.LanA = new NetworkSetup();
			
			_VC6000Setup.RS232 = new SerialSetup();
			_VC6000Setup.RS485 = new SerialSetup();

			// Starts empty so AddSMMResource can append entries to it.
			_VC6000Setup.SMMList = new SMMResource[0];

			this.TansferData(Direction.Save);
			base.Save (parentHandler);
			// Update runs after base.Save, so anything added to _VC6000Setup while base.Save runs
			// is sent as well.
			new RackProvider(_Element.GetNodeKey()).Update(_VC6000Setup);
		}

		public override void Load(CLDBHandler parentHandler, bool fromServer)
		{
			try
			{
				// Paired with EndUpdate in the finally block, so the controller leaves update mode
				// even when loading throws.
				CLController.Instance.StartUpdate();
				RackProvider provider = new RackProvider(_NodeKey);
				// Requests data only if the provider has not loaded it yet; fromServer is passed
				// on to that request.
				if(!provider.IsLoaded) provider.DoSRequest(fromServer);
				_VC6000Setup = provider.Rack;

				this.TansferData(Direction.Load);
				((CLMemberBase) _Element).IsLoaded = true;

				base.Load (parentHandler, fromServer);
			}
			catch (System.Exception ex)
			{
				throw ex;
			}
			finally
			{
				CLController.Instance.EndUpdate();
			}
		}

		/// <summary>
		/// Each field goes through TransferValue with its parameter name and the direction, and the
		/// returned value is written back to the record in both directions; the enum overloads
		/// below return the record value unchanged on load.
		/// </summary>
		private void TansferData(Direction direction)
		{
			this._VC6000Setup.CIAppID				= TransferValue(_VC6000Setup.CIAppID, EVC6000ParameterNames.CIAPPID, direction);
			this._VC6000Setup.CISerial				= TransferValue(_VC6000Setup.CISerial, EVC6000ParameterNames.CISerial, direction);

			// On load the hardware version is skipped when the record holds null or an empty
			// string; on save it is always transferred.
			if (direction == Direction.Save || !string.IsNullOrEmpty(_VC6000Setup.HardwareVersion))
			{
				this._VC6000Setup.HardwareVersion			= TransferValue(_VC6000Setup.HardwareVersion, EVC6000ParameterNames.HardwareVersion, direction);
			}

			this._VC6000Setup.SetupVersion			= TransferValue(_VC6000Setup.SetupVersion, EVC6000ParameterNames.SetupVersion, direction);

			// A Port2 of 0 is replaced with 50001 before the transfer, whichever direction is
			// used.
			if (_VC6000Setup.LanA.Port2 == 0)
				_VC6000Setup.LanA.Port2 = 50001;

			this._VC6000Setup.LanA.Gateway			= TransferValue(_VC6000Setup.LanA.Gateway, EVC6000ParameterNames.GateWay, direction);
			this._VC6000Setup.LanA.IpAddress		= TransferValue(_VC6000Setup.LanA.IpAddress, EVC6000ParameterNames.IpAddress, direction);
			this._VC6000Setup.LanA.NetMask			= TransferValue(_VC6000Setup.LanA.NetMask, EVC6000ParameterNames.NetMask, direction);
			this._VC6000Setup.LanA.Port				= TransferValue(_VC6000Setup.LanA.Port, EVC6000ParameterNames.Port, direction);
			this._VC6000Setup.LanA.Port2			= TransferValue(_VC6000Setup.LanA.Port2, EVC6000ParameterNames.Port2, direction);
			this._VC6000Setup.LanA.Protocol			= TransferValue(_VC6000Setup.LanA.Protocol, EVC6000ParameterNames.LanAProtocol, direction);
			this._VC6000Setup.LanA.Startup			= TransferValue(_VC6000Setup.LanA.Startup, EVC6000ParameterNames.LanAStartup, direction);
			this._VC6000Setup.LanA.Samples			= TransferValue(_VC6000Setup.LanA.Samples, EVC6000ParameterNames.LanASamples, direction);

			this._VC6000Setup.RS232.Baudrate		= TransferValue(_VC6000Setup.RS232.Baudrate, EVC6000ParameterNames.RS232Baudrate, direction);
			this._VC6000Setup.RS232.Format			= TransferValue(_VC6000Setup.RS232.Format, EVC6000ParameterNames.RS232Format, direction);
			this._VC6000Setup.RS232.Protocol		= TransferValue(_VC6000Setup.RS232.Protocol, EVC6000ParameterNames.RS232Protocol, direction);
			this._VC6000Setup.RS232.Modbus			= TransferValue(_VC6000Setup.RS232.Modbus, EVC6000ParameterNames.RS232Modbus, direction);
			
			this._VC6000Setup.RS485.Baudrate		= TransferValue(_VC6000Setup.RS485.Baudrate, EVC6000ParameterNames.RS485Baudrate, direction);
			this._VC6000Setup.RS485.Format			= TransferValue(_VC6000Setup.RS485.Format, EVC6000ParameterNames.RS485Format, direction);
			this._VC6000Setup.RS485.Protocol		= TransferValue(_VC6000Setup.RS485.Protocol, EVC6000ParameterNames.RS485Protocol, direction);
			this._VC6000Setup.RS485.Modbus			= TransferValue(_VC6000Setup.RS485.Modbus, EVC6000ParameterNames.RS485Modbus, direction);

			// The OPC server URL belongs to the owning CLOPCServer's parameters rather than this
			// element's, and it is skipped when the owner is not a CLOPCServer.
			CLOPCServer parent = ((CLMemberBase) this._Element).Owner as CLOPCServer;
			if (parent!=null)
			{
				this._VC6000Setup.OPCServerURL			= TransferValue(_VC6000Setup.OPCServerURL, parent, EOPCServerParameterNames.OpcServerURL, direction);

				if (direction==Direction.Save)
				{
					// The server id is only written on save; a loaded record's OPCServerId is left
					// untouched.
					this._VC6000Setup.OPCServerId = parent.NodeId;
				}
			}

			// The element's whole parameter list is also passed, together with the record's
			// generic rack parameters, to TransferGenericParameters.
			this._VC6000Setup.GenericRackParameters = TransferGenericParameters(this._VC6000Setup.GenericRackParameters, this._Element.ParameterList, direction);
		}


		/// <summary>
		/// The typed enum is boxed as Enum for the general overload; on save the returned Enum is
		/// cast back, and on load the record value is returned as it was. The four overloads below
		/// follow the same pattern.
		/// </summary>
		protected ProtocolType TransferValue(ProtocolType dbValue, Enum parameterName, Direction direction)
		{
			Enum enumValue = (Enum)dbValue;
			enumValue = this.TransferValue(enumValue, parameterName, direction);
			if (direction == Direction.Save)
				dbValue = (ProtocolType)enumValue;
			return dbValue;
		}

		protected StartupType TransferValue(StartupType dbValue, Enum parameterName, Direction direction)
		{
			Enum enumValue = (Enum)dbValue;
			enumValue = this.TransferValue(enumValue, parameterName, direction);
			if (direction == Direction.Save)
				dbValue = (StartupType)enumValue;
			return dbValue;
		}

		protected BaudrateEnum TransferValue(BaudrateEnum dbValue, Enum parameterName, Direction direction)
		{
			Enum enumValue = (Enum)dbValue;
			enumValue = this.TransferValue(enumValue, parameterName, direction);
			if (direction == Direction.Save)
				dbValue = (BaudrateEnum)enumValue;
			return dbValue;
		}

		protected SerialFormat TransferValue(SerialFormat dbValue, Enum parameterName, Direction direction)
		{
			Enum enumValue = (Enum)dbValue;
			enumValue = this.TransferValue(enumValue, parameterName, direction);
			if (direction == Direction.Save)
				dbValue = (SerialFormat)enumValue;
			return dbValue;
		}

		protected ModbusMode TransferValue(ModbusMode dbValue, Enum parameterName, Direction direction)
		{
			Enum enumValue = (Enum)dbValue;
			enumValue = this.TransferValue(enumValue, parameterName, direction);
			if (direction == Direction.Save)
				dbValue = (ModbusMode)enumValue;
			return dbValue;
		}

		internal void AddSMMResource(SMMResource smmRes)
		{
			// Arrays cannot grow, so the list is copied into an ArrayList, extended and turned
			// back into an array; a null list is first replaced by an empty one.
			if (_VC6000Setup.SMMList == null) _VC6000Setup.SMMList = new SMMResource[0];
			ArrayList list = new ArrayList(_VC6000Setup.SMMList);
			list.Add(smmRes);
			_VC6000Setup.SMMList = (SMMResource[]) list.ToArray(typeof (SMMResource));
		}

		/// <summary>
		/// Returns the first entry with a matching SMMNodeId, or null if none matches; SMMList must
		/// be non-null, as Save and a loaded record provide.
		/// </summary>
		internal SMMResource GetSMMResource(int nodeId)
		{
			foreach (SMMResource res in _VC6000Setup.SMMList)
				if (res.SMMNodeId == nodeId)
					return res;
			return null;
		}

		/// <summary>
		/// Collects the public instance fields of a type into a table keyed by name, recursing into
		/// fields of other types with the field name and a dot as the prefix. For example, a field
		/// Port inside a field LanA gives the key "LanA.Port". A duplicate key makes Hashtable.Add
		/// throw.
		/// </summary>
		private void GetFieldList(Type type, string parent, Hashtable list)
		{
			foreach (System.Reflection.FieldInfo info in type.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public))
			{
				if (info.IsPublic)
				{
					// Enums, primitives and strings are stored as leaves; every other field type
					// is walked into.
					if (info.FieldType.IsEnum)
					{
						list.Add(parent+info.Name, info);
					}
					else if (info.FieldType.IsPrimitive)
					{
						list.Add(parent+info.Name, info);
					}
					else if (info.FieldType==typeof(string))
					{
						list.Add(parent+info.Name, info);
					}
					else
					{
						this.GetFieldList(info.FieldType, info.Name+".", list);
					}
				}
			}
		}
		#endregion Methods
	}
}
