/*
 * Loads validation sets from files with the vc6validation extension in a Validation folder under
 * the setup path. Every validation goes into one static table keyed by ID. Loading is lazy: each
 * public accessor calls Initialize, which creates the folder and loads all sets once. Each file is
 * deserialized with XmlSerializer, and its condition message texts are filled from a .resx file of
 * the same name. A validation is added only if its ID is not already present. SaveValidationSet
 * writes a set and its message texts back to the same folder.
 */
using System;
using System.Collections;
using System.IO;
using System.Resources;
using System.Text;
using System.Xml.Serialization;

namespace NorsaVex.Compass.Setup.DataModel.Validation
{
	/// <summary>
	/// Provides validation information based upon xml input file.
	/// </summary>
  public class CLValidationProvider
	{
    private const string ValidationSetDirectory = @"Validation";
    /// <summary>
    /// Computed once, when the type is first used, from GlobalSettings.GetSetupPath.
    /// </summary>
    private static string AllUsersValidationsPath = Path.Combine(GlobalSettings.GetSetupPath, ValidationSetDirectory);
    /// <summary>
    /// Null when the folder could neither be found nor created. In that case ListValidationFiles
    /// returns null and nothing loads.
    /// </summary>
    private static   DirectoryInfo AllUsersValidationsDir;
    const    string        ValidationExt           = "vc6validation";
    const    string        ValidationSetElement    = "ValidationSet";
    /// <summary>
    /// Sets with any other ValidationVersion attribute are skipped on load. SaveValidationSet
    /// stamps this value before writing.
    /// </summary>
    const    string        ValidationSetVersion    = "1.0";
    
    /// <summary>
    /// Starts under the "ProviderBase" logger name and is switched to "ValidationProvider" by
    /// Initialize.
    /// </summary>
    protected static log4net.ILog log = log4net.LogManager.GetLogger("ProviderBase");
    /// <summary>
    /// Maps validation ID to XLValidation. All static members share it, and it is filled only
    /// through LoadValidationSet.
    /// </summary>
    static Hashtable       _ValidationTable;

    static bool            IsInitialized = false;

		#region Construction

    private CLValidationProvider()
		{
		}

    private static void Initialize()
    {
      if (IsInitialized == true) 
        return;

      // The flag is set before loading because LoadAllValidationSets and ListValidationFiles call
      // Initialize themselves. Setting it first turns those nested calls into no-ops instead of
      // recursion.
      IsInitialized = true;

      if (_ValidationTable == null)
        _ValidationTable = new Hashtable();

      log = log4net.LogManager.GetLogger("ValidationProvider");
      AllUsersValidationsDir = CreateDirectory(AllUsersValidationsPath);
      LoadAllValidationSets();
    }

    #endregion

		#region Access

		/// <summary>
		/// Gets the matching validation for specified id
		/// </summary>
    /// <param name="validationID">Id of requested validation</param>
		/// <returns>An XLValidation instance or NULL</returns>
    public static XLValidation GetValidation(string validationID) 
		{
      Initialize();

			// Unknown IDs yield null.
			return _ValidationTable[validationID] as XLValidation;
		}

		/// <summary>
		/// Gets all validations within any validation sets and returns them as array
		/// </summary>
    /// <returns>An array of XLValidation instances or NULL</returns>
    public static XLValidation[] GetValidationList()
    {
      Initialize();

      // The order follows the hashtable and is not defined. An empty table gives an empty array.
      return (XLValidation[]) new ArrayList(_ValidationTable.Values).ToArray(typeof(XLValidation));
    }

    /// <summary>
    /// Gets all validations within any validation sets and returns them as array
    /// </summary>
    /// <param name="element">Element to return the appropiate validations for. Same as in gui.</param>
    /// <returns>An array of XLValidation instances or NULL</returns>
    public static XLValidation[] GetValidationList(CLElementBase element)
    {
      if (element == null)
        return null;

      // The first matching test decides the target, so a listed type that derives from another
      // listed type must be tested first. Unlisted types return null, while a listed type with no
      // validations returns an empty array.
      if (element is CLCMM)
        return GetValidationList(XTValidationTarget.CMM);
      if (element is CLOPCServer)
        return GetValidationList(XTValidationTarget.OPCServer);
      if (element is CLMachine)
        return GetValidationList(XTValidationTarget.Machine);
      if (element is CLVC6000)
        return GetValidationList(XTValidationTarget.VC6000);
      if (element is CLSMM)
        return GetValidationList(XTValidationTarget.SMM);
      if (element is CLVim)
        return GetValidationList(XTValidationTarget.Vim);
      if (element is CLImexNode)
        return GetValidationList(XTValidationTarget.ImexNode);
      if (element is CLChannel)
        return GetValidationList(XTValidationTarget.Channel);
      if (element is CLPrimaryMeasurement)
        return GetValidationList(XTValidationTarget.PrimaryMeasurement);
      if (element is CLAdaptedMeasurement)
        return GetValidationList(XTValidationTarget.AdaptedMeasurement);

      return null;
    }

    /// <summary>
    /// Gets all validations within any validation sets and returns them as array
    /// </summary>
    /// <param name="target">Type of CLElement to return the appropiate validations for. Same as in gui.</param>
    /// <returns>An array of XLValidation instances or NULL</returns>
    private static XLValidation[] GetValidationList(XTValidationTarget target)
    {
      Initialize();

      ArrayList validationList = new ArrayList();
      foreach (XLValidation validation in _ValidationTable.Values)
      {
        if (validation.Target == target)
          validationList.Add (validation);
      }

      return (XLValidation[]) validationList.ToArray(typeof(XLValidation));
    }

    #endregion

		#region Access

		/// <summary>
		/// List all available validation files
		/// </summary>
    /// <returns>A Hashtable. Keys = file name, data = full file name</returns>
    public static Hashtable ListValidationFiles()
    {
      Initialize();

      if (AllUsersValidationsDir == null)
        return null;

      Hashtable nameMap = new Hashtable();

      // Only the folder itself is searched, not subfolders. Default.vc6validation, for example, is
      // listed under the key "Default".
      foreach(FileInfo file in AllUsersValidationsDir.GetFiles("*." + ValidationExt))
        nameMap[Path.GetFileNameWithoutExtension(file.Name)] = file.FullName;

      return nameMap;
    }

    /// <summary>
    /// Loads all validation files found in known directory.
    /// </summary>
    public static void LoadAllValidationSets()
    {
      if (IsInitialized == false)
        Initialize();

      // Clearing first makes this a full reload, so validations from files removed since the last
      // load disappear.
      _ValidationTable.Clear();

      Hashtable nameMap = ListValidationFiles();

      if (nameMap != null)
        foreach (string fileName in nameMap.Values)
          LoadValidationSet(fileName);
    }
    
    private static void LoadValidationSet(string path)
    {
      NorsaVex.Compass.Setup.DataModel.Validation.XLValidationSet validationSet = GetValidationSet(path);
      if (validationSet != null && validationSet.Validation != null)
      {
        foreach(XLValidation validation in validationSet.Validation)
        {
          if(validation != null)
          {
            string key = validation.ID;
            // The first validation loaded for an ID is kept; later duplicates are logged and
            // skipped.
            if (_ValidationTable[validation.ID] != null)
            {
              log.Error(string.Format("Error in LoadValidationSet(). Validation {0} in file {1} was loaded from another file.", key, path));
              continue;
            }
            _ValidationTable[validation.ID] = validation;
          }
        }
      }
    }
    #endregion

    #region Caching
    public static XLValidationSet GetValidationSet(string path)
    {
      XLValidationSet validationSet = null;
      try
      {
        // OpenFile logs its own failures and returns null. Any exception thrown while reading or
        // deserializing is caught below, logged, and yields null.
        using(FileStream stream = OpenFile(path))
        {
          XmlSerializer serializer = new XmlSerializer(typeof(XLValidationSet));
          System.Xml.XmlTextReader reader = new System.Xml.XmlTextReader(stream);
          // With no resolver set, external resources referenced by the XML are not fetched.
          reader.XmlResolver = null;
          while (reader.Read())
          {
            // Only the first ValidationSet element is deserialized. The loop stops after it
            // whether or not its version matches.
            if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name == ValidationSetElement)
            {
              XLValidationSet set = serializer.Deserialize(reader) as XLValidationSet;
              if (set == null || set.ValidationVersion != ValidationSetVersion)
                break;
              validationSet = set;
              break;
            }
          }
          reader.Close();
        }
        // Runs even when no set was read, and returns at once for null.
        UpdateValidationSetResouces(validationSet, path);
      }
      catch(Exception ex)
      {
        log.Fatal(string.Format("ValidationSet {0} couldn't be read. Exception {1}, inner Exception {2}", path, ex.Message, ex.InnerException != null ? ex.InnerException.Message : "<none>"));
        validationSet = null;
      }
      return validationSet;
    }

    private static void UpdateValidationSetResouces(XLValidationSet validationSet, string path)
    {
      if (validationSet == null || validationSet.Validation == null)
        return;

      System.Resources.ResourceSet resourceSet = GetResourceManager(path);
      foreach(XLValidation validation in validationSet.Validation)
      {
        if (validation == null || validation.ConditionSet == null || validation.ConditionSet.Condition == null)
          continue;

        foreach(XLCondition condition in validation.ConditionSet.Condition)
        {
          // The text comes from the .resx entry named by MessageID. When there is no resource file
          // or no matching entry, the MessageID itself becomes the text.
          if (resourceSet != null)
            condition.Message.MessageString = resourceSet.GetString(condition.Message.MessageID);
          if (condition.Message.MessageString == null)
            condition.Message.MessageString = condition.Message.MessageID;
        }
      }
    }

    private static void SaveValidationSetResouces(XLValidationSet validationSet, string path)
    {
      if (validationSet == null || validationSet.Validation == null)
        return;
      
      // Writes the texts next to the set under the same base name, so Default.vc6validation gets
      // Default.resx. That is where GetResourceManager looks on load.
      System.Resources.ResXResourceWriter resXWriter = new System.Resources.ResXResourceWriter(Path.ChangeExtension(path, ".resx"));
      Hashtable hashTable = new Hashtable();
      foreach(XLValidation validation in validationSet.Validation)
      {
        if (validation == null || validation.ConditionSet == null || validation.ConditionSet.Condition == null)
          continue;

        foreach(XLCondition condition in validation.ConditionSet.Condition)
        {
          // Each message ID is written once, with the first text found. Empty IDs and null texts
          // are left out.
          if (condition.Message.MessageID != string.Empty && condition.Message.MessageString != null && hashTable.Contains(condition.Message.MessageID) == false)
            hashTable.Add(condition.Message.MessageID, condition.Message.MessageString);
        }
      }
      foreach (DictionaryEntry entry in hashTable)
        resXWriter.AddResource(entry.Key.ToString(), entry.Value.ToString());

      resXWriter.Generate();
      resXWriter.Close();
    }

    private static ResourceSet GetResourceManager(string path)
    {
      string resFile = Path.ChangeExtension(path, ".resx");
      try
      {
        // A missing .resx is normal and gives null without logging. Only failures while opening an
        // existing file are logged.
        if (File.Exists(resFile))
          return new System.Resources.ResXResourceSet(resFile);
        else
          return null;
      }
      catch
      {
        log.Error(string.Format("missing resource file {0}", resFile));
        return null;
      }
    }

    #endregion

    #region SaveAs

    public static string SaveValidationSet(XLValidationSet xValidationSet, string name)
    {
      // Stamping the current version keeps the saved set readable by GetValidationSet, which skips
      // other versions.
      xValidationSet.ValidationVersion = ValidationSetVersion;
      // The name "Default" becomes "<setup path>\Validation\Default.vc6validation".
      // FileMode.Create below replaces an existing file of that name.
      string destination = Path.Combine(AllUsersValidationsPath, name + "." + ValidationExt);
      // Save may be the first call, before Initialize has created the folder.
      CreateDirectory(AllUsersValidationsPath);
      try
      {
        FileStream stream = new FileStream(destination, FileMode.Create, FileAccess.Write, FileShare.None);
        using(stream)
        {
          XmlSerializer serializer = new XmlSerializer(typeof(XLValidationSet));
          System.Xml.XmlTextWriter writer = new System.Xml.XmlTextWriter(stream, Encoding.UTF8);
          writer.Formatting = System.Xml.Formatting.Indented;
          serializer.Serialize(writer, xValidationSet);
          writer.Flush();
          writer.Close();
        }
        // The validation table is not updated here. The saved set becomes visible only after
        // LoadAllValidationSets.
        SaveValidationSetResouces(xValidationSet, destination);
      }
      catch(Exception e)
      {
        log.Fatal(string.Format("SetupRuleSet {0} couldn't be write. Exception {1}, inner Exception {2}", destination, e.Message, e.InnerException != null ? e.InnerException.Message : "<none>"));
        destination = null;
      }
      // Null when writing failed, so the caller does not take the set for saved.
      return destination;
    } 
    #endregion
    
    #region Helper
    protected static DirectoryInfo CreateDirectory(string path)
    {
      DirectoryInfo directoryInfo = null;
      // Returns null only when creation fails with an IO or access error; other exceptions
      // propagate.
      if (Directory.Exists(path))
        directoryInfo = new DirectoryInfo(path);
      else
      {
        try
        {
          directoryInfo = Directory.CreateDirectory(path);
        }
        catch (System.IO.IOException ioException)
        {
          log.Error(string.Format("CreateDirectory(). IOException: {0}. {1}", path, ioException.Message));
        }
        catch (System.UnauthorizedAccessException unauthorizedAccessException)
        {
          log.Error(string.Format("CreateDirectory(). UnauthorizedAccessException: {0}. {1}", path, unauthorizedAccessException.Message));
        }
      }
      return directoryInfo;
    }

    protected static FileStream OpenFile(string fileName)
    {
      FileStream localStream = null;
      try
      {
        // FileShare.None opens the file exclusively, so a file already open elsewhere fails with
        // an IOException, which is logged and yields null. The not-found catches come before the
        // IOException catch because both exceptions derive from it.
        localStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.None);
      }
      catch (System.IO.FileNotFoundException fileNotFoundException)
      {
        log.Error(string.Format("LoadFile(). FileNotFoundException: {0}. {1}", fileName, fileNotFoundException.Message));
      }
      catch (System.IO.DirectoryNotFoundException directoryNotFoundException)
      {
        log.Error(string.Format("LoadFile(). DirectoryNotFoundException: {0}. {1}", fileName, directoryNotFoundException.Message));
      }
      catch (System.IO.IOException ioException)
      {
        log.Error(string.Format("LoadFile(). IOException: {0}. {1}", fileName, ioException.Message));
      }
      catch (System.UnauthorizedAccessException unauthorizedAccessException)
      {
        log.Error(string.Format("LoadFile(). UnauthorizedAccessException: {0}. {1}", fileName, unauthorizedAccessException.Message));
      }
      return localStream;
    }

    #endregion
  }
}
