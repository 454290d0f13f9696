using System.Xml.Serialization;
using System.Xml;
using log4net;
using Compass = NorsaVex.Compass;
using Setup = NorsaVex.Compass.Setup;
using XmlTransmitter = NorsaVex.Compass.Setup.XmlTransmitter;
using NorsaVex.Compass.Setup.DataModel;


namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
  #region --- Class XLSetupRule ---

  /// <summary>
  /// Serialized as the "SetupRule" element, the same name the provider looks for when copying a
  /// rule through XML.
  /// </summary>
  [XmlRoot("SetupRule", Namespace = "", IsNullable = false)]
  public class XLSetupRule : XLSetupBase, ISetupRule
	{
    [XmlAttribute]
    public string ID;

    public string Description;

    /// <summary>
    /// Each function is written as a SetProperty or CopyProperty element, and which one tells the
    /// serializer the concrete type to rebuild.
    /// </summary>
    [XmlArrayItem("SetProperty", typeof(XLSetProperty), IsNullable = false)]
    [XmlArrayItem("CopyProperty", typeof(XLCopyProperty), IsNullable = false)]
    public XLFunctionBase[] FunctionSet;

    /// <summary>
    /// Optional. When null, ActivateRule runs the functions at once instead of waiting for a state
    /// change.
    /// </summary>
    public XLCondition Condition;

    /// <summary>
    /// Set by CreateReferences and cleared by ReleaseReferences. IsActing and ToString read it, so
    /// IsActing in Interactive mode fails with a null reference before CreateReferences has run.
    /// </summary>
    protected CLElementBase _Owner;
    /// <summary>
    /// Guards ActivateRule and DeactivateRule, so that calling either one twice does nothing.
    /// </summary>
    protected bool _IsActive = false;

    [XmlAttribute]
    public XTSetupRuleRunMode RunMode = XTSetupRuleRunMode.Always;

		public XLSetupRule()
		{
		}

    /// <summary>
    /// Must run before ActivateRule, because the functions and the condition need their links to
    /// this rule and to the root element.
    /// </summary>
    public virtual void CreateReferences(CLElementBase root)
    {
      // Create the root link to _Owner
      // Only the _Owner must know the links between SetupRules references
      _Owner = root;

      // Initialize all the Functions
      if (FunctionSet != null)
        foreach (XLFunctionBase function in FunctionSet)
          function.CreateReferences(this, root);


      // Initialize condition
      if (Condition != null)
        Condition.CreateReferences(this, root);
    }

    /// <summary>
    /// Releases the children before clearing _Owner, so they can still reach the owner while they
    /// let go.
    /// </summary>
    public virtual void ReleaseReferences()
    {
      // Release all the Functions
      if (FunctionSet != null)
        foreach (XLFunctionBase function in FunctionSet)
          function.ReleaseReferences();


      // Release condition
      if (Condition != null)
        Condition.ReleaseReferences();

      _Owner = null;
    }


    /// <summary>
    /// The rule counts as active even when the condition is false. The functions then wait for
    /// ConditionChanged to report true.
    /// </summary>
    public virtual void ActivateRule()
    {
      if (_IsActive == true) return;

      ShowRuleInfo("Activating setup rule.");

      _IsActive = true;

      // Activate Condition first
      bool activateFunctionSet = true;
      if (Condition != null)
      {
        // Removing the handler before adding it keeps a single subscription, however often the
        // rule is activated.
        Condition.StateChanged -= ConditionChanged;
        // The result is the condition's state at this moment. Only a true result starts the
        // functions now.
        activateFunctionSet = Condition.ActivateCondition();
        Condition.StateChanged += ConditionChanged;
      }

      // only activate functions if there is no condition 
      // or the condition is currently satisfied
      if (activateFunctionSet == true)
        if (FunctionSet != null)
          foreach (XLFunctionBase function in FunctionSet)
            function.ActivateFunction(false);
    }


    /// <summary>
    /// Functions are stopped before the condition, so a final state change cannot start them again
    /// while the rule shuts down.
    /// </summary>
    public virtual void DeactivateRule()
    {
      if (_IsActive == false) return;

      ShowRuleInfo("Deactivating setup rule");

      _IsActive = false;
 
      // Deactivate Functions
      if (FunctionSet != null)
        foreach (XLFunctionBase function in FunctionSet)
          if (function.IsActive == true)
            function.DeactivateFunction();


      // Deactivate Condition
      if (Condition != null)
      {
        Condition.DeactivateCondition();
        // Unsubscribing only after DeactivateCondition means a false state raised there still
        // reaches ConditionChanged, which does nothing for functions that are already stopped.
        Condition.StateChanged -= ConditionChanged;
      }
      
    }


    /// <summary>
    /// A true state activates functions that are not yet active and executes the ones that are. A
    /// false state stops only the active ones.
    /// </summary>
    protected void ConditionChanged(object sender, bool newState)
    {
      ShowRuleInfo("Condition is {0} now.", newState.ToString());

      if (newState == true)
      {
        if (FunctionSet != null)
          foreach (XLFunctionBase function in FunctionSet)
            // if the function isn't yet activated, activate it - else just execute it.
            if (function.IsActive == false)
              function.ActivateFunction(true);
            else
              function.ExecuteFunction();
      }
      else       // newState == false
      {
        if (FunctionSet != null)
          foreach (XLFunctionBase function in FunctionSet)
          {
            if (function.IsActive == true)
              function.DeactivateFunction();
          }  
      }

    }

 
    public bool IsActive	// indicates the entire script is activated
    {
      get { return _IsActive; }
    }

    public bool IsActing	// indicates the entire script is presently applied
    {
      get 
      {
        switch (RunMode)
        {
          case XTSetupRuleRunMode.Interactive :
            // With no module, an interactive rule is treated as acting.
            return _Owner.Module == null ? true : _Owner.Module.IsInteractive;
          case XTSetupRuleRunMode.Always :
            return true;
          // Any run mode other than Interactive or Always means the rule never acts.
          default:
            return false;
        }
      }
    }

    public override string ToString()
    {
      // Example: owner "Plant\M1" and ID "R5" give "Plant\M1\R5". Without an owner the result is
      // "-\R5".
      return string.Format("{0}\\{1}", _Owner?.FullName ?? "-", this.ID);
    }

    #region ... Debug informations

    /// <summary>
    /// Handles the output of debug informations for a SetupRule and their holding elements.
    /// For a closer categorization,the element-name and logger (class) itself are displayed.
    /// The output of debug informations takes place in the log, for which we must have
    /// the special logger "SetupRuleDebug" configured accordingly.
    /// </summary>
    /// <param name="format">format pattern</param>
    /// <param name="list">parameter list</param>
    public void ShowRuleInfo(string format, params object[] list)
    {
      CLDebugger.ShowDebugInfo(_Owner, this, format, list);
    }
    #endregion
  }
  #endregion

}
