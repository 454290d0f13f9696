/*
 * Base class for OPC operations on device elements. It opens an OPC client for an element's server
 * address and checks that a device is reachable and matches its configured application ID,
 * firmware support and rack slot. It also reads single device values, such as the codepage and the
 * hardware module ID. Derived classes must call Connect first, because every read goes through the
 * _OPCClient field that Connect sets. CheckDeviceConnection then runs the reading helpers in a
 * fixed order and stops at the first failure. Errors are gathered per element in one shared list,
 * and completion and cancellation are reported through two delegates.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using log4net;

using NorsaVex.Compass;


using NorsaVex.Compass.Setup.DataModel;


using NorsaVex.Common.OPCClient6000;

namespace NorsaVex.Compass.Setup.Controller.OPCConnection
{
  /// <summary>
  /// Zusammenfassung für CLOPCBaseFunctions.
  /// </summary>
  public abstract class CLOPCBaseFunctions
  {
    #region member declaration

    /// <summary>
    /// One logger shared by all instances and derived classes; it only receives debug and error
    /// output.
    /// </summary>
    static protected readonly ILog _log = LogManager.GetLogger("OPCConnection");
    /// <summary>
    /// Element this operation works on; it is set once in the constructor and exposed read-only
    /// through Element.
    /// </summary>
    protected CLElementBase _Element;
    /// <summary>
    /// Each entry is a two-slot object array: the element at index 0 and the error text at index 1.
    /// GetErrorElement and GetErrorText depend on this layout.
    /// </summary>
    protected ArrayList _ErrorList;
    #region OPCXMLCommand

    /// <summary>
    /// Null until Connect succeeds, so CheckOPCClient and IsConnected check it for null first,
    /// while the read helpers use it directly and need Connect to have run.
    /// </summary>
    protected OPCClient6000 _OPCClient;

    #endregion

    #region VC6000Command

    /// <summary>
    /// Assigned from VC6000Connector.GetInstance in Connect, so it stays null until Connect
    /// succeeds.
    /// </summary>
    protected VC6000Connector _VC6000Connector;

    #endregion

    /// <summary>
    /// Stays null when the single-argument constructor is used, in which case UpdateStatusText does
    /// nothing.
    /// </summary>
    private readonly Plugin.IStatusBarService _StatusBarService;

    #endregion

    /// <summary>
    /// Returns true when the caller wants the running operation to stop; IsCanceled passes that
    /// answer on.
    /// </summary>
    public delegate bool CancelEventHandler(object sender);

    /// <summary>
    /// Tag paths relative to a device; ReadOPCValue joins them to the equipment ID with a slash,
    /// such as "&lt;equipmentId&gt;/DEVICE INFO/Release no.".
    /// </summary>
    protected const string Tag_ApplicationID      = "DEVICE INFO/Application ID";
    protected const string Tag_HardwareVersion    = "DEVICE INFO/Release no.";
    protected const string Tag_EquipmentId        = "DEVICE INFO/Equipment ID";
    protected const string Tag_RackInfoSlot       = "RACK_INFO/Slot";

    /// <summary>
    /// Lowest hardware version from which ReadCodepage reads the codepage tag; ParseHardwareVersion
    /// turns it into prefix RB with version 8.0.0.
    /// </summary>
    protected const string MinRackbench_Codepage  = "RB008_00_00";
    protected const string Tag_Codepage           = "LABEL01/Text_3";

    /// <summary>
    /// Lowest hardware version from which ReadHWModuleId reads the module tag; it parses to version
    /// 10.0.0 with prefix RB.
    /// </summary>
    protected const string MinRackbench_HWModule  = "RB010_00_00";
    protected const string Tag_HWModule            = "AMD-632 INPUT01/HW Module";
    protected const string ID_HWModule_AMD_632    = "31";
    private static Regex RackbenchRegex = new Regex(@"^(.*?)([0-9]+)[._]([0-9]+)[._]([0-9]+).*$", RegexOptions.Compiled);

    // to inform the OPCConnection-class about successful completion:
    private event EventHandler _Completed;
    // to inform the OPCConnection-class about cancelation by the user:
    private event CancelEventHandler _Canceled;

    /// <summary>
    /// Initialisiert eine neue Instanz der <see cref="CLOPCBaseFunctions"/>-Klasse.
    /// </summary>
    /// <param name="element">The element.</param>
    public CLOPCBaseFunctions(CLElementBase element)
    {
      _Element = element;
      _ErrorList = new ArrayList();
    }

    /// <summary>
    /// Used by derived classes that show progress text; it chains to the public constructor so the
    /// element and the error list are set up first.
    /// </summary>
    protected CLOPCBaseFunctions(CLElementBase element, Plugin.IStatusBarService statusBarService)
      : this(element)
    {
      _StatusBarService = statusBarService;
    }

    #region properties

    public CLElementBase Element
    {
      get { return _Element; }
    }

    public int ErrorCount
    {
      get { return _ErrorList.Count; }
    }

    /// <summary>
    /// Returns null for any index outside 0 to ErrorCount-1 instead of throwing, so callers can
    /// loop without their own bounds checks.
    /// </summary>
    public CLElementBase GetErrorElement(int index)
    {
      if(index < 0 || index > _ErrorList.Count - 1)
      {
        return null;
      }
      else
      {
        // Slot 0 of the stored pair holds the element; the "as" cast gives null if that slot holds
        // something other than a CLElementBase.
        return ((object[])_ErrorList[index])[0] as CLElementBase;
      }
    }

    /// <summary>
    /// Returns an empty string for an out-of-range index; otherwise it returns slot 1 of the stored
    /// pair.
    /// </summary>
    public string GetErrorText(int index)
    {
      if(index < 0 || index > _ErrorList.Count - 1)
      {
        return string.Empty;
      }
      else
      {
        return (string)((object[])_ErrorList[index])[1];
      }
    }

    /// <summary>
    /// Prüft ob ein Element einen Fehler eingetragen hat
    /// </summary>
    /// <param name="elem">das zu prüfende Element</param>
    /// <returns>Hat das Element einen Fehler eingetragen, wird true zurück gegeben, sonst false</returns>
    public bool HasElementError(CLElementBase elem)
    {
      // Linear scan that compares each stored element with the == operator, so a list with several
      // entries for the same element still returns true at its first match.
      for(int i = 0; i < _ErrorList.Count; i++)
      {
        if(GetErrorElement(i) == elem)
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// The setter replaces the whole delegate instead of adding to it, so only the last assigned
    /// handler set this way stays attached.
    /// </summary>
    public EventHandler Completed
    {
      get { return _Completed; }
      set { _Completed = value; }
    }

    /// <summary>
    /// Same as Completed: assigning replaces any earlier handler.
    /// </summary>
    public CancelEventHandler Canceled
    {
      get { return this._Canceled; }
      set { this._Canceled = value; }
    }

    #endregion properties

    #region protected methods

    /// <summary>
    /// Updates the text in the status bar
    /// </summary>
    /// <param name="strMessage"></param>
    protected void UpdateStatusText(string strMessage)
    {
      // A missing status bar service is allowed; the text is then silently dropped.
      if(_StatusBarService != null)
      {
        _StatusBarService.ShowText(strMessage);
      }
    }

    /// <summary>
    /// Baut den OPCClient6000 </summary>
    /// <param name="element">HG</param>
    /// <returns></returns>
    protected bool Connect(CLElementBase element)
    {
      // Reuses the existing client if it already points at this element's server, so a repeated
      // call does not build a new client.
      if(this.IsConnected(element))
      {
        return true;
      }

      // An empty address means the element has no server to reach; Connect returns false and
      // leaves any earlier client in place.
      string opcServerAddress = CLOPCFunctionHelper.GetOPCServerAddress(element);
      if (opcServerAddress == String.Empty)
        return false;
      if(CLController.Instance.UseDCOM)
      {
        _OPCClient = new OPCClient6000("opcda://" + opcServerAddress);
        _log.Debug(String.Format("Connect opc server at: {0}    Using: DCOM", opcServerAddress));
      }
      else
      {
        _OPCClient = new OPCClient6000(String.Format("http://{0}:{1}", opcServerAddress, CLController.Instance.OPCPort));
        _log.Debug(String.Format("Connect opc server at: {0}:{1}    Using: XML", opcServerAddress, CLController.Instance.OPCPort));
      }

      // Connect only builds the client objects and does not contact the server; CheckOPCClient
      // performs the actual reachability test.
      _VC6000Connector = VC6000Connector.GetInstance();
      return true;
    }

    /// <summary>
    /// Checks whether the global OPCListener is connected to the given element.
    /// </summary>
    /// <param name="element">The element to check for.</param>
    /// <returns>True, if the element is connected, False, if not.</returns>
    protected bool IsConnected(CLElementBase element)
    {
      // first the obvious:
      if(null == this._OPCClient)
        return false;

      // Rebuilds the same host string as Connect and compares it with the client's HostName, so a
      // change to the DCOM flag or the port makes the existing client count as not connected.
      string opcServerAddress = CLOPCFunctionHelper.GetOPCServerAddress(element);
      if(CLController.Instance.UseDCOM)
        return this._OPCClient.HostName == "opcda://" + opcServerAddress;
      else
        return this._OPCClient.HostName == String.Format("http://{0}:{1}", opcServerAddress, CLController.Instance.OPCPort);
    }

    protected void OnCompleted()
    {
      // Raised on the caller's thread; nothing happens when no handler is set.
      if(Completed != null)
      {
        Completed(this, System.EventArgs.Empty);
      }
    }

    /// <summary>
    /// Asks the handler each time it is read, so derived loops can poll it between steps; with no
    /// handler the operation is never cancelled.
    /// </summary>
    protected bool IsCanceled
    {
      get
      {
        if(Canceled != null)
        {
          return Canceled(this);
        }
        else
        {
          return false;
        }
      }
    }

    protected void ClearErrors()
    {
      this._ErrorList.Clear();
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="elem"></param>
    /// <param name="error"></param>
    public void AddError(CLElementBase elem, Enum error, string message)
    {
      // A non-empty message takes priority; otherwise the enum value's text from the text
      // repository is stored.
      if(!string.IsNullOrEmpty(message))
      {
        AddError(elem, message);
      }
      else
      {
        AddError(elem, error);
      }
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="elem"></param>
    /// <param name="error"></param>
    public void AddError(CLElementBase elem, Enum error)
    {
      _log.Debug("Add error for '" + elem.NodeName + "', Error code: " + error.ToString());
      // Stores the looked-up display text instead of the enum value, while the log line keeps the
      // raw enum name.
      _ErrorList.Add(new object[] { elem, CLTextRepository.Instance.GetEnumText(error) });
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="elem"></param>
    /// <param name="error"></param>
    public void AddError(CLElementBase elem, string error)
    {
      _log.Debug("Add error for '" + elem.NodeName + "', String: " + error);
      _ErrorList.Add(new object[] { elem, error });
    }

    protected EOPCXMLError CheckOPCClient()
    {
      try
      {
        // A null client and a server that is not running both give NoOpcServerConnection, the same
        // result as an exception from the client.
        if(_OPCClient != null && _OPCClient.IsServerRunning())
        {
          return EOPCXMLError.NoError;
        }
      }
      catch(OPCClient6000Exception)
      {
        return EOPCXMLError.NoOpcServerConnection;
      }
      return EOPCXMLError.NoOpcServerConnection;
    }

    protected EOPCXMLError CheckDeviceConnection(CLElementBase elem, bool updateVersion)
    {
      string reason = null;
      return this.CheckDeviceConnection(elem, updateVersion, out reason);
    }

    protected EOPCXMLError CheckDeviceConnection(CLElementBase elem, bool updateVersion, out string reason)
    {
      reason = null;
      // Checks run in order (equipment ID, namespace, device ready, application ID, hardware
      // version, firmware support, slot), and the first failure is returned.
      string equipmentId = CLOPCFunctionHelper.GetDeviceEquipmentId(elem);
      if(equipmentId == null || equipmentId.Length == 0)
      {
        return EOPCXMLError.NoDeviceEquipmentId;
      }
      else if(!this._OPCClient.IsDeviceInNamespace(equipmentId))
      {
        return EOPCXMLError.DeviceNotAvailable;
      }
      else if(!this._OPCClient.WaitForDevice(equipmentId))
      {
        return EOPCXMLError.DeviceNotAvailable;
      }

      string currenApplicationID;

      // read application id
      EOPCXMLError result = this.ReadApplicationID(equipmentId, out currenApplicationID);
      // Any read failure is returned unchanged, so the caller sees ErrorReadingDeviceConfiguration
      // and not a mismatch.
      if(result != EOPCXMLError.NoError)
      {
        return result;
      }

      // compare application ids
      CLLookupParameter lookupParam = null;
      // Only CLSMM and CLVC6000 elements carry an ApplicationId parameter here; any other element
      // type ends at the null check below.
      if (elem is CLSMM)
        lookupParam = elem.ParameterList[ESMMParameterNames.ApplicationId] as CLLookupParameter;
      else if (elem is CLVC6000)
        lookupParam = elem.ParameterList[EVC6000ParameterNames.ApplicationId] as CLLookupParameter;
      if(lookupParam == null)
      {
        _log.Error("Element '" + elem.NodeName + "' has no ApplicationId parameter");
        return EOPCXMLError.ErrorReadingDeviceConfiguration;
      }
      string expectedApplicationId;
      try
      {
        // An exception while getting the expected value is reported as WrongApplicationID, just
        // like a plain mismatch.
        expectedApplicationId = lookupParam.GetOPCValue();
      }
      catch
      {
        return EOPCXMLError.WrongApplicationID;
      }
      // Exact, case-sensitive string comparison between the configured value and the value read
      // from the device.
      if(expectedApplicationId != currenApplicationID)
      {
        return EOPCXMLError.WrongApplicationID;
      }

      // read hardware version
      string hardwareVersion;
      result = this.ReadHardwareVersion(equipmentId, out hardwareVersion);
      if(result != EOPCXMLError.NoError)
      {
        return result;
      }

      // check firmware version
      bool firmwareSupported = true;
      // The element decides whether the hardware version string read from the device is supported;
      // elements of other types are always accepted here.
      if (elem is CLSMM)
      {
        object param = elem.ParameterList[ESMMParameterNames.MinVersion];
        firmwareSupported = ((CLSMM)elem).SupportsFirmware(hardwareVersion);
      }
      else if (elem is CLVC6000)
      {
        object param = elem.ParameterList[EVC6000ParameterNames.MinVersion];
        firmwareSupported = ((CLVC6000)elem).SupportsFirmware(hardwareVersion);
      }
      if (!firmwareSupported)
        return EOPCXMLError.UnsupportedFirmware;

      if(elem is CLSMM)
      {
        // read and compare slot number
        int slotNumber;
        // For a CLSMM this first checks its owning CLVC6000 through ReadSlotNumber, which calls
        // CheckDeviceConnection again; that call skips this block because the owner is not a
        // CLSMM. The slot read is 1-based and Index is 0-based, so Index 2 must be found in Slot3.
        result = this.ReadSlotNumber(elem.Owner as CLVC6000, equipmentId, out slotNumber);
        if(result != EOPCXMLError.NoError)
        {
          return result;
        }
        // the SM has to be set up in the right slot in the VC
        if(slotNumber != ((CLSMM)elem).Index + 1)
        {
          return EOPCXMLError.WrongSlotNumber;
        }
      }

      return EOPCXMLError.NoError;
    }

    protected EOPCXMLError ReadApplicationID(string equipmentId, out string applicationID)
    {
      applicationID = String.Empty;
      // The retry flag is set only by OPCClient6000Exception, which ReadOPCValue also throws for
      // bad quality; an empty value or any other exception ends the loop at once. This gives at
      // most 3 read attempts.
      bool retry = false;
      // allow 3 retries
      int retries = 0;
      do
      {
        retry = false;
        try
        {
          object result = ReadOPCValue(equipmentId, Tag_ApplicationID);
          // A null or empty value counts as a failure and falls through to
          // ErrorReadingDeviceConfiguration.
          if(result != null && result.ToString().Length > 0)
          {
            applicationID = result.ToString();
            return EOPCXMLError.NoError;
          }
          _log.Debug("Retrieved empty Application ID from device: " + equipmentId);
        }
        catch(OPCClient6000Exception e)
        {
          _log.Debug("Device not ready to read Application ID from: " + equipmentId, e);
          retry = true;
          retries++;
        }
        catch(Exception e)
        {
          _log.Error("Error reading Application ID for:" + equipmentId, e);
          ErrorHandler.GetInstance().Debug("Error reading Application ID", e);
        }
      }
      while(retry && retries < 3);
      return EOPCXMLError.ErrorReadingDeviceConfiguration;
    }

    protected EOPCXMLError ReadHardwareVersion(string equipmentId, out string hardwareVersion)
    {
      hardwareVersion = String.Empty;
      // Same retry rules as ReadApplicationID: at most 3 attempts, and retries happen only after
      // OPCClient6000Exception.
      bool retry = false;
      // allow 3 retries
      int retries = 0;
      do
      {
        retry = false;
        try
        {
          object result = ReadOPCValue(equipmentId, Tag_HardwareVersion);
          if(result != null && result.ToString().Length > 0)
          {
            hardwareVersion = result.ToString();
            return EOPCXMLError.NoError;
          }
          _log.Debug("Retrieved empty Hardware Version from device: " + equipmentId);
        }
        catch(OPCClient6000Exception e)
        {
          _log.Debug("Device not ready to read Hardware Version from: " + equipmentId, e);
          retry = true;
          retries++;
        }
        catch(Exception e)
        {
          _log.Error("Error reading Hardware Version for:" + equipmentId, e);
          ErrorHandler.GetInstance().Debug("Error reading Hardware Version", e);
        }
      }
      while(retry && retries < 3);
      return EOPCXMLError.ErrorReadingDeviceConfiguration;
    }


    protected EOPCXMLError ReadCodepage(string equipmentId, out int codepage)
    {      
      // Stays 0 whenever the device is not expected to provide a codepage; in those cases the
      // method still returns NoError.
      codepage = 0;
      string hardwareVersion = String.Empty;
      try
      {
        // Failing to read the hardware version is treated as old firmware and is not an error.
        if (this.ReadHardwareVersion(equipmentId, out hardwareVersion) != EOPCXMLError.NoError)
        {
          // old FW, no codepage
          return EOPCXMLError.NoError;
        }
      }
      catch (Exception)
      {
        return EOPCXMLError.NoError;
      }
      bool isRackbench = false;
      bool minIsRackbench = false;
      int minMajor = 0;
      int minMinor = 0;
      int minBuild = 0;
      int deviceMajor = 0;
      int deviceMinor = 0;
      int deviceBuild = 0;
      // The device must parse, carry the RB prefix and be at least 8.0.0, compared by major, then
      // minor, then build. Example: "RB008_00_00" is equal and goes on to the read, "RB007_09_99"
      // is older and returns NoError with 0, and "XY009_00_00" has another prefix and also returns
      // 0.
      if (this.ParseHardwareVersion(hardwareVersion, out isRackbench, out deviceMajor, out deviceMinor, out deviceBuild)
        && this.ParseHardwareVersion(CLOPCBaseFunctions.MinRackbench_Codepage, out minIsRackbench, out minMajor, out minMinor, out minBuild))
      {
        if (!isRackbench || deviceMajor < minMajor || (deviceMajor == minMajor && deviceMinor < minMinor) || (deviceMajor == minMajor && deviceMinor == minMinor && deviceBuild < minBuild))
        {
          // no Rackbench
          // Rackbench but sw too old
          // no codepage
          return EOPCXMLError.NoError;
        }
      }
      else
      {
        // old FW, no codepage
        return EOPCXMLError.NoError;
      }

      try
      {
        // Only from here on can a read failure produce ErrorReadingDeviceConfiguration.
        object result = ReadOPCValue(equipmentId, CLOPCBaseFunctions.Tag_Codepage);
        try
        {
          if (result != null && result.ToString().Length > 0)
          {
            // Convert.ToInt32 throws FormatException for non-numeric text, which is caught below
            // and still returns NoError with codepage 0.
            codepage = Convert.ToInt32(result.ToString());
            _log.Debug(String.Format("Retrieve codepage {1} from device: {0}", equipmentId, codepage));
          }
          else
          {
            _log.Debug("Retrieve empty codepage string from device: " + equipmentId);
          }
          return EOPCXMLError.NoError;
        }
        catch (FormatException e)
        {
          _log.Debug(String.Format("Non-numeric Codepage string '{1}' read from: {0}", equipmentId, result.ToString()), e);
          return EOPCXMLError.NoError; // Don't tell the user if his Codepage.txt is not OK
        }
      }
      catch (OPCClient6000Exception e)
      {
        // OPC failures and other exceptions both fall through to ErrorReadingDeviceConfiguration,
        // with no retry.
        _log.Error("Can not read Codepage from: " + equipmentId, e);
      }
      catch (Exception e)
      {
        ErrorHandler.GetInstance().Debug("Error reading Codepage from: " + equipmentId, e);
      }
      return EOPCXMLError.ErrorReadingDeviceConfiguration;
    }




    protected EOPCXMLError ReadHWModuleId(string equipmentId, out string hwmodule)
    {
      // The default "0" is returned whenever the device is older, lacks the RB prefix or has an
      // unreadable version.
      hwmodule = "0";
      string hardwareVersion = String.Empty;
      try
      {
        if (this.ReadHardwareVersion(equipmentId, out hardwareVersion) != EOPCXMLError.NoError)
        {
          // We read a very old status
          return EOPCXMLError.NoError;
        }
      }
      catch (Exception)
      {
        return EOPCXMLError.NoError;
      }
      bool isRackbench = false;
      bool minIsRackbench = false;
      int minMajor = 0;
      int minMinor = 0;
      int minBuild = 0;
      int deviceMajor = 0;
      int deviceMinor = 0;
      int deviceBuild = 0;
      // Same gate as ReadCodepage, but with minimum version 10.0.0: "RB010_00_00" and newer are
      // read, and anything older keeps "0".
      if (this.ParseHardwareVersion(hardwareVersion, out isRackbench, out deviceMajor, out deviceMinor, out deviceBuild)
        && this.ParseHardwareVersion(CLOPCBaseFunctions.MinRackbench_HWModule, out minIsRackbench, out minMajor, out minMinor, out minBuild))
      {
        if (!isRackbench || deviceMajor < minMajor || (deviceMajor == minMajor && deviceMinor < minMinor) || (deviceMajor == minMajor && deviceMinor == minMinor && deviceBuild < minBuild))
        {
          // no Rackbench
          // Rackbench but HW_Module not implemented
          return EOPCXMLError.NoError;
        }
      }
      else
      {
        // old firmware, no HW_Module
        return EOPCXMLError.NoError;
      }

      try
      {
        object result = ReadOPCValue(equipmentId, CLOPCBaseFunctions.Tag_HWModule);
        try
        {
          if (result != null && result.ToString().Length > 0)
          {
            // The value is kept as raw text without a numeric check; an empty value keeps the
            // default "0" and still returns NoError.
            hwmodule = result.ToString();
            _log.Debug(String.Format("Retrieve HW Module {1} from device: {0}", equipmentId, hwmodule));
          }
          else
          {
            _log.Debug("Retrieve empty HW Module string from device: " + equipmentId);
          }
          return EOPCXMLError.NoError;
        }
        catch (FormatException e)
        {
          _log.Debug(String.Format("Non-numeric HW Module string '{1}' read from: {0}", equipmentId, result.ToString()), e);
          return EOPCXMLError.NoError; // Don't tell the user if we didn't find out about the HW Module
        }
      }
      catch (OPCClient6000Exception e)
      {
        _log.Error("Can not read HW Module from: " + equipmentId, e);
      }
      catch (Exception e)
      {
        ErrorHandler.GetInstance().Debug("Error reading HW Module from: " + equipmentId, e);
      }
      return EOPCXMLError.ErrorReadingDeviceConfiguration;
    }

    /// <summary>
    /// Finds which of the four rack slots of the given CLVC6000 reports the equipment ID; it
    /// returns a 1-based slot number, or 0 with an error.
    /// </summary>
    protected EOPCXMLError ReadSlotNumber(CLVC6000 vc6000, string equipmentId, out int slotNumber)
    {
      slotNumber = 0;
      // The rack device itself must pass every connection check before its slot tags are read.
      EOPCXMLError eResult = this.CheckDeviceConnection(vc6000, true);
      if(eResult != EOPCXMLError.NoError)
      {
        return eResult;
      }

      string equipmentIdVC6000 = CLOPCFunctionHelper.GetDeviceEquipmentId(vc6000);

      OPCItem6000Collection items = new OPCItem6000Collection();
      System.Collections.Hashtable itemDict = new Hashtable();
      // Builds the four items "<rackId>/RACK_INFO/Slot1" to "Slot4" once. The hashtable keeps them
      // by zero-based index so each value can be traced back to its slot number after the batch
      // read.
      for(int i = 0; i < 4; ++i)
      {
        string path = equipmentIdVC6000 + "/RACK_INFO/Slot" + (i + 1).ToString();
        OPCItem6000 opcItem = new OPCItem6000(path);
        items.Add(opcItem);
        itemDict[i] = opcItem;
      }
      bool retry = false;
      // allow 3 retries
      int retries = 0;
      do
      {
        retry = false;
        try
        {
          // All four slots are read in one call; the same item objects are read again on each
          // retry.
          _OPCClient.ReadItemlistSync(items, false);
          for(int i = 0; i < 4; ++i)
          {
            OPCItem6000 item = itemDict[i] as OPCItem6000;
            if(item.ReadValue.ToString() == equipmentId)
            {
              // A match with bad quality throws inside the try block, so it is handled like a
              // failed read and triggers a retry.
              if(item.QualityBits != VARIANTQUALITYBITS.VARIANT_QUALITY_GOOD)
              {
                _log.Debug("Bad quality while reading slot number:" + equipmentId);
                throw new OPCClient6000Exception(EnumOPCClientException.ItemNotFound);
              }
              slotNumber = i + 1;
              return EOPCXMLError.NoError;
            }
          }
          // No slot matched: the retry flag stays false, the loop ends and the method returns
          // ErrorReadingDeviceConfiguration without another attempt.
          _log.Error("Error reading slot number for:" + equipmentId);
        }
        catch(OPCClient6000Exception opcExc)
        {
          // Logged at debug level for the first two failures and at error level on the third,
          // which is the last attempt.
          retry = true;
          retries++;
          if(retries < 3)
          {
            _log.Debug("Device not ready to read slot number from: " + equipmentId, opcExc);
          }
          else
          {
            _log.Error("Error reading slot number from: " + equipmentId, opcExc);
          }
        }
        catch(Exception e)
        {
          ErrorHandler.GetInstance().Debug("Error reading slot number from: " + equipmentId, e);
        }
      }
      while(retry && retries < 3);
      return EOPCXMLError.ErrorReadingDeviceConfiguration;
    }

    /// <summary>
    /// Reads one tag synchronously and returns its raw value. A quality other than good is thrown
    /// as an OPCClient6000Exception, which lets the retry loops treat it like a communication
    /// failure.
    /// </summary>
    protected object ReadOPCValue(string equipmentId, string url)
    {
      OPCItem6000Collection items = new OPCItem6000Collection();
      OPCItem6000 item = new OPCItem6000(equipmentId + "/" + url);
      items.Add(item);
      this._OPCClient.ReadItemlistSync(items, false);
      if(item.QualityBits == VARIANTQUALITYBITS.VARIANT_QUALITY_GOOD)
      {
        return item.ReadValue;
      }
      else
      {
        throw new OPCClient6000Exception(EnumOPCClientException.ItemNotFound);
      }
    }

    /// <summary>
    /// Reads out a single item and updates the value.
    /// </summary>
    /// <param name="pItem"></param>
    protected void ReadSingleItem(ref OPCItem6000 pItem)
    {
      // The item is read in place as part of a one-element collection, and the reference is then
      // reset to the collection's first entry.
      OPCItem6000Collection items = new OPCItem6000Collection();
      items.Add(pItem);
      _OPCClient.ReadItemlistSync(items, false);
      pItem = items[0];
    }

    /// <summary>
    /// Parses strings of the form prefix, digits, separator, digits, separator, digits, where each
    /// separator is a dot or an underscore. isSM is true only for the prefix RB in any case. On
    /// failure it returns false with all numbers set to -1.
    /// </summary>
    protected bool ParseHardwareVersion(string version, out bool isSM, out int major, out int minor, out int build)
    {
      isSM = false;
      major = -1;
      minor = -1;
      build = -1;

      if (String.IsNullOrEmpty(version))
        return false;

      // The lazy prefix group stops before the first digit run. Example: "RB012_01_05" gives
      // prefix "RB", major 12, minor 1 and build 5, and leading zeros are dropped.
      Regex versionRegex = new Regex(@"^(.*?)([0-9]+)[._]([0-9]+)[._]([0-9]+)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
      Match match = versionRegex.Match(version);
      if (match.Success && match.Groups.Count >= 4)
      {
        isSM = String.Compare(match.Groups[1].ToString(), "RB", StringComparison.InvariantCultureIgnoreCase) == 0;
        Int32.TryParse(match.Groups[2].ToString(), out major);
        Int32.TryParse(match.Groups[3].ToString(), out minor);
        // The pattern has four capture groups, so a successful match always has five groups and
        // the build number is always parsed.
        if (match.Groups.Count >= 5)
        {
          Int32.TryParse(match.Groups[4].ToString(), out build);
        }
        else
        {
          build = 0;
        }
        return true;
      }
      return false;
    }

    /// <summary>
    /// Shorter overload for callers that only need the major and minor numbers; it discards the
    /// prefix flag and the build number.
    /// </summary>
    protected bool ParseHardwareVersion(string version, out int major, out int minor)
    {
      bool dummy1;
      int dummy2;
      return ParseHardwareVersion(version, out dummy1, out major, out minor, out dummy2);
    }

    #endregion protected methods
  }
}
