/*
 * Provides one shared instance that derives an IP-address item path from an OPC DA URL, and logs
 * failures through a logger that Configure sets up. GetICOMIPAddress delegates to GetIPAddressUrl,
 * which parses the URL, rejects an empty item and rebuilds the path from its first '/'-separated
 * segment. Each step that fails logs an error and returns null.
 */
namespace NorsaVex.CMM.Input.Samples
{
  #region Imports

  using NorsaVex.CMM.Common;
  using NorsaVex.CMM.Input.CmmInputBlock;

  using System;
  using System.Collections;
  using System.Xml.Serialization;

  #endregion

  public class ICOMHandler : ILoggable
  {
    #region Fields

    private KLogger _Logger = KLogger.DefaultLogger;


    /// <summary>
    /// This is the only instance, since the constructor is private; its logger stays the default
    /// one until Configure is called.
    /// </summary>
    public static readonly ICOMHandler Instance = new ICOMHandler();


    private Hashtable ICOMIPAddressList;

    private Hashtable ICOMOnlineList;

    #endregion

    #region Constructors

    /// <summary>
    /// Constructor
    /// </summary>
    private ICOMHandler()
    {
      ICOMIPAddressList = new Hashtable();
      ICOMOnlineList = new Hashtable();
    }

    #endregion

    #region Public Methods

    public string GetICOMIPAddress(string opcUrl)
    {
      var opcItem = GetIPAddressUrl(opcUrl);
      if (opcItem == null)
      {
        Logger.ErrorFormat("Failed to get Opc property url of IP Address. [{0}].", opcUrl);
        return null;
      }

      OpcDaParser parser = OpcDaParser.Parse(opcUrl);

      if (parser == null)
      {
        Logger.ErrorFormat("Failed to parse OpcUrl {0}.", opcUrl);
        return null;
      }
      parser.OpcItem = opcItem;
      return opcItem;
    }

    private string GetIPAddressUrl(string opcUrl)
    {
      OpcDaParser parser = OpcDaParser.Parse(opcUrl);

      if (parser == null)
      {
        Logger.ErrorFormat("Failed to parse OpcUrl {0}.", opcUrl);
        return null;
      }

      if (parser.OpcItem.Length <= 0)
      {
        Logger.ErrorFormat("OpcItem is invalid. OpcUrl={0}.", opcUrl);
        return null;
      }

      string[] elmnts = parser.OpcItem.Split('/');
      // Only the first segment is kept: an item of "Dev1/AI/Value" gives "Dev1#IP Address", and an
      // item without '/' is used whole.
      return string.Format("{0}{1}IP Address", elmnts[0], '#');
    }

    /// <summary>
    /// Always returns true; if GetLogger gives null, the Logger setter falls back to the default
    /// logger.
    /// </summary>
    public bool Configure(ILoggable owner)
    {
      this.Owner = owner;
      this.Logger = KLogger.GetLogger(this);
      return true;
    }

    #endregion

    #region Properties

    [XmlIgnore]
    public KLogger Logger
    {
      get
      {
        return this._Logger;
      }

      private set
      {
        this._Logger = value ?? KLogger.DefaultLogger;
      }
    }

    [XmlIgnore]
    public ILoggable Owner { get; private set; }

    [XmlIgnore]
    public virtual string LoggerPrefix
    {
      get
      {
        return "ICH";
      }
    }

    [XmlIgnore]
    public virtual int LoggerIndex
    {
      get
      {
        return -1;
      }
    }
    #endregion
  }
}
