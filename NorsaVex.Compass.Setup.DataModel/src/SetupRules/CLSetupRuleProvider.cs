/*
 * Keeps a static table of setup rules keyed by ID, filled from every rule file in a shared
 * SetupRules directory, and hands out deep copies of single rules. Initialization is lazy: each
 * public entry point except GetSetupRuleSet calls Initialize, which sets up the directory, builds
 * the table and loads all files once. GetSetupRuleSet reads and version-checks one file, and
 * LoadSetupRuleSet merges its rules into the table. Saving writes a file and clears the
 * initialized flag, so the next call reloads everything from disk.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.IO;
using System.Collections;
using System.Xml;
using log4net;
using Compass = NorsaVex.Compass;
using XmlTransmitter = NorsaVex.Compass.Setup.XmlTransmitter;
using NorsaVex.Compass.Setup.DataModel;

namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
  public class CLSetupRuleProvider : XmlTransmitter.CLProviderBase
  {
    #region --- Directories ---

    private const string RuleSetDirectory = "SetupRules";

    /// <summary>
    /// Fixed when the type is first used, from the global setup path plus SetupRules.
    /// </summary>
    private static string AllUsersRulesPath = System.IO.Path.Combine(Compass.GlobalSettings.GetSetupPath, RuleSetDirectory);

    /// <summary>
    /// Set by Initialize; while it is null, ListSetupRuleFiles returns null and no files load.
    /// </summary>
    private static DirectoryInfo AllUsersRulesDir = null;
    #endregion

    #region --- File-extension ---

    const string SetupRuleExt = "vc6rule";

    #endregion

    #region --- XML ---

    const string RuleSetElement = "SetupRuleSet";
    const string RuleElement = "SetupRule";
    const string RuleSetVersion = "1.0";

    #endregion

    #region --- Caches ---

    /// <summary>
    /// Maps each rule ID to the cached instance as loaded; GetSetupRule hands out copies, so
    /// callers can't alter these.
    /// </summary>
    static private Hashtable _SetupRuleTable;

    #endregion


    #region --- Constructor ---

    private CLSetupRuleProvider()
    {
    }

    private static bool IsInitialized = false;

    private static void Initialize()
    {
      if (IsInitialized == true)
        return;

      // Set before loading because LoadAllSetupRuleSets and ListSetupRuleFiles check this flag and
      // would otherwise call Initialize again, recursing without end.
      IsInitialized = true;

      log = LogManager.GetLogger("SetupRuleProvider");


      // Directories
      //
      AllUsersRulesDir = CreateDirectory(AllUsersRulesPath);

      // Must exist before LoadAllSetupRuleSets runs, because that method clears it first.
      _SetupRuleTable = new Hashtable();
      LoadAllSetupRuleSets();
    }
    #endregion



    #region ===== Load functions =====


    /// <summary>
    /// Unknown IDs are reported to ErrorHandler and then thrown; a found rule comes back as a fresh
    /// copy from CopySetupRule.
    /// </summary>
    public static XLSetupRule GetSetupRule(string ruleID)
    {
      if (IsInitialized == false)
        Initialize();

      XLSetupRule xRule = _SetupRuleTable[ruleID] as XLSetupRule;


      if (xRule == null)
      {
        Exception ex = new Exception(string.Format("Setup Rule \"{0}\" not found", ruleID));
        ErrorHandler.GetInstance().Error(string.Format("Setup Rule \"{0}\" not found", ruleID), ex);
        throw ex;
      }

      return CopySetupRule(xRule);
    }

    /// <summary>
    /// Deep-copies a rule by serializing it into memory and deserializing the first SetupRule
    /// element found; returns null if no such element turns up.
    /// </summary>
    private static XLSetupRule CopySetupRule(XLSetupRule source)
    {
      XLSetupRule result = null;
      MemoryStream stream = new MemoryStream();
      XmlSerializer serializer = new XmlSerializer(typeof(XLSetupRule));
      XmlTextWriter writer = new XmlTextWriter(stream, System.Text.Encoding.UTF8);
      writer.Formatting = System.Xml.Formatting.Indented;

      serializer.Serialize(writer, source);

      writer.Flush();

      // Rewinds so that the reader starts at the beginning of the written document rather than at
      // its end.
      stream.Seek(0, SeekOrigin.Begin);

      XmlReader reader = new XmlTextReader(stream);
      while (reader.Read())
      {
        // is startelement found?
        if (reader.NodeType == XmlNodeType.Element)
          if (reader.Name == RuleElement)
          {
            result = serializer.Deserialize(reader) as XLSetupRule;
            
            break;
          }
      }

      reader.Close();
      writer.Close();

      return result;
    }
    #endregion



    #region ===== Get document type list  =====

    /// <summary>
    /// Maps each rule file's name without extension to its full path, e.g. Press.vc6rule becomes
    /// key Press; returns null when the directory is unset.
    /// </summary>
    public static Hashtable ListSetupRuleFiles()
    {
      if (IsInitialized == false)
        Initialize();

      if (AllUsersRulesDir == null)
        return null;

      Hashtable hashtable = new Hashtable();

      foreach (FileInfo fileInfo in AllUsersRulesDir.GetFiles("*." + SetupRuleExt))
        hashtable[Path.GetFileNameWithoutExtension(fileInfo.Name)] = fileInfo.FullName;

      return hashtable;
    }
    #endregion


    #region ===== Load functions =====

    /// <summary>
    /// Clears the table, then loads each listed file. Hashtable order is undefined, so when two
    /// files share a rule ID, which one wins is unpredictable.
    /// </summary>
    public static void LoadAllSetupRuleSets()
    {
      if (IsInitialized == false)
        Initialize();

      _SetupRuleTable.Clear();

      Hashtable fileTable = ListSetupRuleFiles();
      if (fileTable != null)
        foreach (string path in fileTable.Values)
          LoadSetupRuleSet(path);

    }

    public static void LoadSetupRuleSet(string path)
    {
      if (IsInitialized == false)
        Initialize();

      // try to find rule
      XLSetupRuleSet ruleSet = GetSetupRuleSet(path);
      if (ruleSet != null && ruleSet.SetupRule != null)
        foreach (XLSetupRule rule in ruleSet.SetupRule)
        {
          if (rule != null)
          {
            string id = rule.ID;

            // The first rule loaded for an ID stays; later duplicates are only logged.
            if (_SetupRuleTable[rule.ID] != null)
              log.Error(string.Format("Error in LoadSetupRuleSet(). Rule {0} in file {1} was loaded from another file.", id, path));
            else
              _SetupRuleTable[rule.ID] = rule;
          }
        }
    }

    /// <summary>
    /// Reads one file without touching the table by scanning to the first SetupRuleSet element and
    /// deserializing it. Returns null if that element is missing, if its version isn't
    /// RuleSetVersion, or if any exception occurs; exceptions are reported to ErrorHandler.
    /// </summary>
    public static XLSetupRuleSet GetSetupRuleSet(string path)
    {
      XLSetupRuleSet ruleSet = null;

      try
      {
        using (System.IO.FileStream f = XmlTransmitter.CLProviderBase.OpenFile(path))
        {
          XmlSerializer serializer = new XmlSerializer(typeof(XLSetupRuleSet));

          // Prohibiting DTDs makes a document that carries one throw, which ends in the catch
          // below with a null result.
          XmlReader reader = new XmlTextReader(f) { DtdProcessing = DtdProcessing.Prohibit };

          try
          {
            while (reader.Read())
            {
              // is startelement found?
              if (reader.NodeType == XmlNodeType.Element)
                if (reader.Name == RuleSetElement)
                {
                  XLSetupRuleSet rule_Set = serializer.Deserialize(reader) as XLSetupRuleSet;

                  // if the document is incompatible it is ignored.
                  //
                  if (rule_Set == null || rule_Set.RuleVersion != RuleSetVersion)
                    break;

                  ruleSet = rule_Set;

                  break;
                }
            }
          }
          finally
          {
            reader.Close();
          }
        }
      }
      catch (Exception exep)
      {
        ruleSet = null;

        string message = string.Format("SetupRuleSet {0} couldn't be loaded.", path);
        ErrorHandler.GetInstance().Error(message, exep);
      }


      return ruleSet;
    }

    /// <summary>
    /// Overwrites any existing file with the same name. Null is returned when writing failed.
    /// </summary>
    public static string SaveSetupRuleSet(XLSetupRuleSet xRuleSet, string name)
    {
      if (IsInitialized == false)
        Initialize();

      // Stamping the version lets GetSetupRuleSet accept the file when it is reloaded.
      xRuleSet.RuleVersion = RuleSetVersion;

      // The file goes into the same directory that ListSetupRuleFiles scans, so the saved set
      // joins the next reload.
      string path = Path.Combine(AllUsersRulesPath, name + "." + SetupRuleExt);
      try
      {
        // Create the FileStream to write with.
        using (System.IO.FileStream os = new System.IO.FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
        {
          XmlSerializer serializer = new XmlSerializer(typeof(XLSetupRuleSet));
          XmlTextWriter textWriter = new XmlTextWriter(os, System.Text.Encoding.UTF8);
          textWriter.Formatting = System.Xml.Formatting.Indented;

          // Serialize using the XmlTextWriter.
          serializer.Serialize(textWriter, xRuleSet);

          textWriter.Flush();
          textWriter.Close();

          // Until the next public call, the table still holds the old rules; that call reruns
          // Initialize, which rebuilds the table from all files.
          IsInitialized = false;    // Force Initialize() to reload the Files
        }
      }
      catch (Exception exep)
      {
        log.Fatal(string.Format("SetupRuleSet {0} couldn't be written. Exception {1}, inner Exception {2}", path, exep.Message, exep.InnerException != null ? exep.InnerException.Message : "<none>"));
        path = null;
      }

      return path;
    }

    #endregion
  }
}
