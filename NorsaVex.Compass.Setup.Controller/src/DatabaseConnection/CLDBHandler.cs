/*
 * Copies a plant's setup tree to and from database-side values by walking the element hierarchy
 * and converting each parameter. SavePlant and LoadPlant start the walk at a CLDBHierarchyHandler
 * with a null parent. HandlerFromElement picks a handler subclass from an element's runtime type,
 * and CLDBDefaultHandler recurses over child elements, passing itself as the parent. The
 * TransferValue overloads read a parameter's DB string into a typed value when the direction is
 * ToDB, and write a typed value into the parameter for any other direction. A missing parameter or
 * a failed conversion is logged and the incoming value is returned, rather than an exception being
 * thrown. Generic parameters are merged into, or applied from, GenParameter arrays, and
 * CLDBMeasurementHandler assembles limit and reference detail objects from the typed transfers.
 */
using System;
using System.Collections;
using log4net;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.CompassSimulator;

namespace NorsaVex.Compass.Setup.Controller.DatabaseConnection
{
    /// <summary>
    /// Base of the database handlers. Each instance is bound to one element, or to a node key only,
    /// and subclasses implement Save and Load; parentHandler carries the handler of the enclosing
    /// element and is null at the plant root.
    /// </summary>
    public abstract class CLDBHandler
    {
        /// <summary>
        /// One logger is shared by every handler instance and subclass, so all transfer failures
        /// and generic-parameter messages go to the "DatabaseConnection" logger.
        /// </summary>
        protected static readonly ILog _Log = LogManager.GetLogger("DatabaseConnection");
        /// <summary>
        /// Element whose parameters are transferred. It is null when the handler was built from a
        /// node key alone; members that read it (child recursion, the TransferValue overloads
        /// without an element argument, HasParameter) would throw a NullReferenceException while it
        /// stays null.
        /// </summary>
        protected CLElementBase _Element;
        protected NodeKey _NodeKey;
        /// <summary>
        /// Defaults to false; in this code it is only stored and exposed through ParticleLoad,
        /// never read by the transfer logic.
        /// </summary>
        protected bool _ParticleLoad = false;

        /// <summary>
        /// Implementations persist their element and decide whether and how to recurse into
        /// children; parentHandler lets a child reach data prepared by its parent's handler.
        /// </summary>
        public abstract void Save(CLDBHandler parentHandler);

        /// <summary>
        /// Performs the loading of the setup
        /// </summary>
        /// <param name="parentHandler">The handler of the parent element.</param>
        /// <param name="fromServer">Whether the setup is loaded from the server.</param>
        public abstract void Load(CLDBHandler parentHandler, bool fromServer);

        /// <summary>
        /// The node key is read from the element here, so a null element throws at construction
        /// instead of later during Save or Load.
        /// </summary>
        protected CLDBHandler(CLElementBase element)
        {
            _Element = element;
            _NodeKey = _Element.GetNodeKey();
        }

        /// <summary>
        /// Used when only the key is known, as in LoadPlant, where the element has not been
        /// obtained yet.
        /// </summary>
        protected CLDBHandler(NodeKey nodeKey)
        {
            _Element = null;
            _NodeKey = nodeKey;
        }

        /// <summary>
        /// Saves the specified plant.
        /// </summary>
        /// <param name="plant">The plant to save.</param>
        public static bool SavePlant(CLPlant plant)
        {
            // A hierarchy handler is used for the whole plant; null is passed as parent because
            // the plant is the root of the recursion.
            CLDBHierarchyHandler hierarchyHandler = new CLDBHierarchyHandler(plant);
            try
            {
                // Any exception thrown anywhere in the recursive save surfaces here. Work already
                // done before the failure is not undone by this method.
                hierarchyHandler.Save(null);
            }
            catch (Exception ex)
            {
                // The error is reported through the ErrorHandler singleton and turned into false,
                // so callers only see a boolean and never the exception.
                ErrorHandler.GetInstance().Error("Error saving plant", ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Loads the plant.
        /// </summary>
        /// <param name="nodeKey">The node key of the plant to load.</param>
        /// <param name="fromServer">if set to <c>true</c> from server.</param>
        public static bool LoadPlant(NodeKey nodeKey, bool fromServer)
        {
            // Built from the key alone, so _Element is null for this handler and its Load must not
            // rely on it.
            CLDBHierarchyHandler hierarchyHandler = new CLDBHierarchyHandler(nodeKey);
            try
            {
                // Exceptions from the whole recursive load are caught below and reported as false,
                // as in SavePlant.
                hierarchyHandler.Load(null, fromServer);
            }
            catch (Exception ex)
            {
                ErrorHandler.GetInstance().Error("Error loading plant", ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Plain read/write access to _ParticleLoad with no side effects.
        /// </summary>
        public bool ParticleLoad
        {
            get { return _ParticleLoad; }
            set { _ParticleLoad = value; }
        }

        /// <summary>
        /// Creates the handler for the element.
        /// </summary>
        /// <param name="element">The element.</param>
        protected static CLDBHandler HandlerFromElement(CLElementBase element)
        {
            // The checks run in this fixed order and the first match wins. If an element type
            // derives from more than one listed class, the earlier test decides which handler it
            // gets. A CLPlant is handled by the hierarchy handler, and any unmatched type falls
            // through to CLDBDefaultHandler, which only recurses into children.
            if (element is CLPlant)
            {
                return new CLDBHierarchyHandler(element);
            }
            if (element is CLVC6000)
            {
                return new CLDBVC6000Handler(element);
            }
            if (element is CLSMM)
            {
                return new CLDBSMMHandler(element);
            }
            if (element is CLVim)
            {
                return new CLDBVimHandler(element);
            }
            if (element is CLImexNode)
            {
                return new CLDBImexNodeHandler(element);
            }
            if (element is CLChannel)
            {
                return new CLDBChannelHandler(element);
            }
            if (element is CLPrimaryMeasurement)
            {
                return new CLDBPrimaryMeasurementHandler(element);
            }
            if (element is CLAdaptedMeasurement)
            {
                return new CLDBAdaptedMeasurementHandler(element);
            }
            if (element is CLMachine)
            {
                return new CLDBMachineHandler(element);
            }
            if (element is CLCMM)
            {
                return new CLDBCMMHandler(element);
            }
            return new CLDBDefaultHandler(element);
        }


    }

    /// <summary>
    /// Concrete handler that saves or loads nothing itself and only recurses into child elements.
    /// It also carries the shared conversion helpers (TransferValue, generic parameters,
    /// HasParameter) that the specific handlers derive from.
    /// </summary>
    public class CLDBDefaultHandler : CLDBHandler
    {
        public CLDBDefaultHandler(CLElementBase element) : base(element)
        {
        }

        public CLDBDefaultHandler(NodeKey nodeKey) : base(nodeKey)
        {
        }

        /// <summary>
        /// Saves this instance.
        /// </summary>
        override public void Save(CLDBHandler parentHandler)
        {
            // Children are visited in ElementList order and null entries are skipped. Each child
            // gets a freshly created handler with this handler as its parent, so recursion depth
            // follows the depth of the element tree. parentHandler itself is not used here.
            foreach (CLElementBase elem in _Element.ElementList)
            {
                if (elem != null)
                {
                    CLDBHandler handler = HandlerFromElement(elem);
                    handler.Save(this);
                }
            }
        }

        /// <summary>
        /// Loads this instance.
        /// </summary>
        override public void Load(CLDBHandler parentHandler, bool fromServer)
        {
            // Same traversal as Save. fromServer is passed unchanged to every descendant, so a
            // single flag chosen at LoadPlant governs the whole tree.
            foreach (CLElementBase elem in _Element.ElementList)
            {
                if (elem != null)
                {
                    CLDBHandler handler = HandlerFromElement(elem);
                    handler.Load(this, fromServer);
                }
            }
        }

        #region Helper methods
        /// <summary>
        /// Builds "Transfer failure, E  : F &gt; P" from the error text E, the element's FullName F
        /// and the parameter name P, then logs it at error level.
        /// </summary>
        protected void LogErrorFailure(string error, CLElementBase elem, Enum parameterName)
        {
            string msg = string.Format("Transfer failure, {0}  : {1} > {2}",
                                       error, elem.FullName, parameterName.ToString());
            _Log.Error(msg);
        }

        /// <summary>
        /// Same message as the Enum overload, for parameters identified by a string name.
        /// </summary>
        protected void LogErrorFailure(string error, CLElementBase elem, string parameterName)
        {
            string msg = string.Format("Transfer failure, {0}  : {1} > {2}",
                                       error, elem.FullName, parameterName.ToString());
            _Log.Error(msg);
        }

        /// <summary>
        /// Adds the offending value after the name, e.g. "Transfer failure, Convert error  : F &gt;
        /// P   | value='abc'", so a bad stored string can be seen in the log.
        /// </summary>
        protected void LogErrorFailure(string error, CLElementBase elem, Enum parameterName, object val)
        {
            string msg = string.Format("Transfer failure, {0}  : {1} > {2}   | value='{3}'",
                                       error, elem.FullName, parameterName.ToString(), val);
            _Log.Error(msg);
        }


        #endregion

        #region Setup> DB transfer methods
        /// <summary>
        /// Shorthand that works on this handler's own element; every other element-less overload
        /// below follows the same pattern.
        /// </summary>
        protected string TransferValue(string dbValue, Enum parameterName, Direction direction)
        {
            return TransferValue(dbValue, _Element, parameterName, direction);
        }

        protected string TransferValue(string dbValue, CLElementBase elem, Enum parameterName, Direction direction)
        {
            // The parameter list is indexed by the enum name, and null means the element has no
            // such parameter.
            CLParameterBase par = elem.ParameterList[parameterName];
            if (par == null)
            {
                LogErrorFailure("Parameter not found", elem, parameterName);
                // On a missing parameter the caller's value is passed back unchanged in both
                // directions, so the assignment at the call site becomes a no-op.
                return dbValue;
            }
            if (direction == Direction.ToDB)
            {
                // No conversion is needed for strings, so this overload has no try block; ToDB
                // simply returns the parameter's DB string.
                dbValue = par.GetDBValue();
            }
            else
            {
                // Any other direction writes the caller's string into the parameter and returns it
                // unchanged.
                par.SetDBValue(dbValue);
            }
            return dbValue;
        }

        protected bool TransferValue(bool dbValue, Enum parameterName, Direction direction)
        {
            return TransferValue(dbValue, _Element, parameterName, direction);
        }

        protected bool TransferValue(bool dbValue, CLElementBase elem, Enum parameterName, Direction direction)
        {
            CLParameterBase par = elem.ParameterList[parameterName];
            if (par == null)
            {
                LogErrorFailure("Parameter not found", elem, parameterName);
                return dbValue;
            }
            try
            {
                if (direction == Direction.ToDB)
                {
                    // Convert.ToBoolean accepts "True" or "False" in any letter case. Any other
                    // text throws FormatException, which is caught below, logged with the stored
                    // text, and the incoming dbValue is returned.
                    dbValue = Convert.ToBoolean(par.GetDBValue());
                }
                else
                {
                    // bool.ToString writes "True" or "False", which is the form the ToDB branch
                    // can read back.
                    par.SetDBValue(dbValue.ToString());
                }
            }
            catch (Exception)
            {
                // After a conversion failure dbValue still holds the value passed in, so the
                // caller keeps its previous field value.
                LogErrorFailure("Convert error", elem, parameterName, par.GetDBValue());
            }
            return dbValue;
        }

        protected int TransferValue(int dbValue, Enum parameterName, Direction direction)
        {
            return TransferValue(dbValue, _Element, parameterName, direction);
        }

        protected int TransferValue(int dbValue, CLElementBase elem, Enum parameterName, Direction direction)
        {
            CLParameterBase par = elem.ParameterList[parameterName];
            if (par == null)
            {
                LogErrorFailure("Parameter not found", elem, parameterName);
                return dbValue;
            }
            try
            {
                // Physical parameters with unit "%" are held as fractions in the setup and as
                // integer percent values on the database side.
                if ((par is CLPhysicalParameter) && (par.Unit == "%"))
                {
                    if (direction == Direction.ToDB)
                    {
                        // Example: a DB value of "0.25" gives 0.25 * 100 = 25. The cast truncates
                        // toward zero, so 12.9 becomes 12 rather than 13.
                        dbValue = (int)(CLNumberFormatter.ToNeutralDouble(par.GetDBValue()) * 100D);
                    }
                    else
                    {
                        // The reverse direction divides by 100 before formatting, so 25 is written
                        // back as the neutral string for 0.25.
                        par.SetDBValue(CLNumberFormatter.ToNeutralString(dbValue / 100D));
                    }
                }
                else
                {
                    if (direction == Direction.ToDB)
                    {
                        // Going through double allows stored strings with a fractional part.
                        // Convert.ToInt32(double) rounds to the nearest integer with ties to even,
                        // so 3.7 gives 4 and 2.5 gives 2; values outside the int range throw
                        // OverflowException, which the catch below logs.
                        dbValue = Convert.ToInt32((Convert.ToDouble(par.GetDBValue())));
                    }
                    else
                    {
                        par.SetDBValue(dbValue.ToString());
                    }
                }
            }
            catch (Exception)
            {
                LogErrorFailure("Convert error", elem, parameterName, par.GetDBValue());
            }
            return dbValue;
        }

        protected float TransferValue(float dbValue, Enum parameterName, Direction direction)
        {
            return TransferValue(dbValue, _Element, parameterName, direction);
        }

        protected float TransferValue(float dbValue, CLElementBase elem, Enum parameterName, Direction direction)
        {
            CLParameterBase par = elem.ParameterList[parameterName];
            if (par == null)
            {
                LogErrorFailure("Parameter not found", elem, parameterName);
                return dbValue;
            }
            try
            {
                if (direction == Direction.ToDB)
                {
                    // The value is parsed with the neutral formatter as a double and then narrowed
                    // to float, so digits beyond float precision are dropped.
                    dbValue = Convert.ToSingle(CLNumberFormatter.ToNeutralDouble(par.GetDBValue()));
                }
                else
                {
                    // Widening to double before formatting keeps the textual form consistent with
                    // the double overload.
                    par.SetDBValue(CLNumberFormatter.ToNeutralString((double)dbValue));
                }
            }
            catch (Exception)
            {
                LogErrorFailure("Convert error", elem, parameterName, par.GetDBValue());
            }
            return dbValue;
        }

        protected double TransferValue(double dbValue, Enum parameterName, Direction direction)
        {
            return TransferValue(dbValue, _Element, parameterName, direction);
        }

        protected double TransferValue(double dbValue, CLElementBase elem, Enum parameterName, Direction direction)
        {
            CLParameterBase par = elem.ParameterList[parameterName];
            if (par == null)
            {
                LogErrorFailure("Parameter not found", elem, parameterName);
                return dbValue;
            }
            try
            {
                if (direction == Direction.ToDB)
                {
                    // Both directions go through CLNumberFormatter's neutral conversions, so the
                    // stored text does not depend on the culture set on the machine.
                    dbValue = CLNumberFormatter.ToNeutralDouble(par.GetDBValue());
                }
                else
                {
                    par.SetDBValue(CLNumberFormatter.ToNeutralString(dbValue));
                }
            }
            catch (Exception)
            {
                LogErrorFailure("Convert error", elem, parameterName, par.GetDBValue());
            }
            return dbValue;
        }

        /// <summary>
        /// Transfers a value with reference to another value
        /// Same as "dbValue = refValue +/- param" 
        /// where "property/field = dbValue" and "param + refValue = field"
        /// </summary>
        /// <param name="dbValue">the db value</param>
        /// <param name="dbRef">the reference db value</param>
        /// <param name="offsetParameter">the offset parameter</param>
        /// <param name="referenceParameter">the reference parameter</param>
        /// <param name="sign">'1' or '-1'</param>
        /// <param name="direction">To or From database</param>
        protected float TransferValue(float dbValue, float dbRef, Enum offsetParameter, Enum referenceParameter,
                                      double sign, Direction direction)
        {
            return TransferValue(dbValue, dbRef,
                                 _Element, offsetParameter, referenceParameter, sign, direction);
        }

        /// <summary>
        /// The offset parameter holds a value relative to the reference parameter. Only the offset
        /// parameter is written when loading; the reference parameter is never written here, so
        /// callers transfer it separately.
        /// </summary>
        protected float TransferValue(float dbValue, float dbRef,
                                      CLElementBase elem, Enum offsetParameter, Enum referenceParameter,
                                      double sign, Direction direction)
        {
            CLParameterBase par = elem.ParameterList[offsetParameter];
            CLParameterBase parRef = elem.ParameterList[referenceParameter];
            if (par == null || parRef == null)
            {
                LogErrorFailure("Parameter not found, either", elem, referenceParameter);
                LogErrorFailure("or", elem, offsetParameter);
                return dbValue;
            }
            try
            {
                if (direction == Direction.ToDB)
                {
                    // ToDB returns reference + sign * offset. Example: reference "10", offset "2",
                    // sign -1 gives 10 + (-1 * 2) = 8.
                    dbValue =
                        Convert.ToSingle(CLNumberFormatter.ToNeutralDouble(parRef.GetDBValue())
                                         + sign * CLNumberFormatter.ToNeutralDouble(par.GetDBValue()));
                }
                else
                {
                    // The other direction inverts that formula and ignores the reference
                    // parameter, using dbRef instead. Example: dbValue 8, dbRef 10, sign -1 gives
                    // -1 * (8 - 10) = 2, the original offset. This works because sign * sign = 1
                    // when sign is 1 or -1.
                    par.SetDBValue(CLNumberFormatter.ToNeutralString(sign * (dbValue - dbRef)));
                }
            }
            catch (Exception)
            {
                LogErrorFailure("Convert error, either", elem, referenceParameter, parRef.GetDBValue());
                LogErrorFailure("or in", elem, offsetParameter, par.GetDBValue());
            }
            return dbValue;
        }

        protected Enum TransferValue(Enum dbValue, Enum parameterName, Direction direction)
        {
            return TransferValue(dbValue, _Element, parameterName, direction);
        }

        /// <summary>
        /// The runtime type of dbValue selects the enum type to parse into, so callers must pass a
        /// boxed value of the target enum type, not a bare Enum.
        /// </summary>
        protected Enum TransferValue(Enum dbValue, CLElementBase elem, Enum parameterName, Direction direction)
        {
            CLParameterBase par = elem.ParameterList[parameterName];
            if (par == null)
            {
                LogErrorFailure("Parameter not found", elem, parameterName);
                return dbValue;
            }
            try
            {
                if (direction == Direction.ToDB)
                {
                    string valS = par.GetDBValue();
                    // Enum.IsDefined with a string compares against the member names only and is
                    // case sensitive. A numeric string such as "3", or a name in different letter
                    // case, is reported as not found and the input value is returned.
                    if (!Enum.IsDefined(dbValue.GetType(), valS))
                    {
                        LogErrorFailure("Enum not found", elem, parameterName, valS);
                        return dbValue;
                    }
                    dbValue = Enum.Parse(dbValue.GetType(), valS) as Enum;
                }
                else
                {
                    // ToString writes the member name, which is the form the IsDefined check above
                    // expects when the value is read back.
                    par.SetDBValue(dbValue.ToString());
                }
            }
            catch (Exception)
            {
                LogErrorFailure("Convert error", elem, parameterName, par.GetDBValue());
            }
            return dbValue;
        }

        protected SignalSlope TransferValue(SignalSlope dbValue, Enum parameterName, Direction direction)
        {
            // The value is boxed as Enum so the shared parsing and logging routine can be reused.
            // It is cast back only for ToDB, because the other direction returns the input
            // unchanged.
            Enum enumValue = dbValue;
            enumValue = TransferValue(enumValue, parameterName, direction);
            if (direction == Direction.ToDB) dbValue = ((SignalSlope)enumValue);
            return dbValue;
        }

        protected SignalSlope TransferValue(SignalSlope dbValue, CLElementBase elem, Enum parameterName, Direction direction)
        {
            Enum enumValue = dbValue;
            enumValue = TransferValue(enumValue, elem, parameterName, direction);
            if (direction == Direction.ToDB) dbValue = ((SignalSlope)enumValue);
            return dbValue;
        }

        protected XHarmonic TransferValue(XHarmonic dbValue, Enum parameterName, Direction direction)
        {
            return TransferValue(dbValue, _Element, parameterName, direction);
        }

        /// <summary>
        /// Same boxing pattern as the SignalSlope overloads. XHarmonic, YHarmonic and AHarmonic
        /// each get their own overload so that callers keep strongly typed fields.
        /// </summary>
        protected XHarmonic TransferValue(XHarmonic dbValue, CLElementBase elem, Enum parameterName, Direction direction)
        {
            Enum enumValue = dbValue;
            enumValue = TransferValue(enumValue, elem, parameterName, direction);
            if (direction == Direction.ToDB) dbValue = ((XHarmonic)enumValue);
            return dbValue;
        }

        protected YHarmonic TransferValue(YHarmonic dbValue, Enum parameterName, Direction direction)
        {
            return TransferValue(dbValue, _Element, parameterName, direction);
        }

        protected YHarmonic TransferValue(YHarmonic dbValue, CLElementBase elem, Enum parameterName, Direction direction)
        {
            Enum enumValue = dbValue;
            enumValue = TransferValue(enumValue, elem, parameterName, direction);
            if (direction == Direction.ToDB) dbValue = ((YHarmonic)enumValue);
            return dbValue;
        }

        protected AHarmonic TransferValue(AHarmonic dbValue, Enum parameterName, Direction direction)
        {
            return TransferValue(dbValue, _Element, parameterName, direction);
        }

        protected AHarmonic TransferValue(AHarmonic dbValue, CLElementBase elem, Enum parameterName, Direction direction)
        {
            Enum enumValue = dbValue;
            enumValue = TransferValue(enumValue, elem, parameterName, direction);
            if (direction == Direction.ToDB) dbValue = ((AHarmonic)enumValue);
            return dbValue;
        }

        /// <summary>
        /// Band has only this element-less form, so it always works on this handler's own element.
        /// </summary>
        protected Band TransferValue(Band dbValue, Enum parameterName, Direction direction)
        {
            Enum enumValue = dbValue;
            enumValue = TransferValue(enumValue, parameterName, direction);
            if (direction == Direction.ToDB) dbValue = ((Band)enumValue);
            return dbValue;
        }
        #endregion

        /// <summary>
        /// Transfers the generic parameters.
        /// </summary>
        /// <param name="genParameters">Parameters from/to the simulator.</param>
        /// <param name="elemParameters">The element parameters.</param>
        /// <param name="direction">The direction.</param>
        /// <returns></returns>
        public GenParameter[] TransferGenericParameters(GenParameter[] genParameters, CLParameterList elemParameters, Direction direction)
        {
            // ToDB merges the element's generic-storage parameters into the incoming array,
            // updating existing entries and appending new ones. The other direction applies array
            // entries to the element's parameters and logs any mismatches.
            if (direction == Direction.ToDB)
            {
                // Setup to DB
                if (elemParameters == null)
                {
                    // With no parameter list there is nothing to merge, so the incoming array,
                    // which may be null, is returned as is.
                    return genParameters;
                }
                bool useGenParams = false;
                // The incoming entries are copied into a list so that new ones can be appended.
                // The GenParameter objects themselves are shared, so setting Value below changes
                // the caller's entries too.
                ArrayList resultGenParams = new ArrayList();
                if (genParameters != null)
                {
                    useGenParams = true;
                    foreach (GenParameter genPar in genParameters)
                    {
                        resultGenParams.Add(genPar);
                    }
                }

                // Do for all generic pars in setup
                foreach (CLParameterBase par in elemParameters)
                {
                    // Only parameters flagged GenericStorage take part; all others are stored
                    // through the typed transfers.
                    if (par != null && par.GenericStorage)
                    {
                        GenParameter genPar = null;
                        // Try to find
                        if (useGenParams)
                        {
                            foreach (GenParameter genParCand in resultGenParams)
                            {
                                if (genParCand.Name == par.Name)
                                {
                                    // Among entries with the same name, the one with the highest
                                    // ParameterId is updated. Because of <=, a tie goes to the
                                    // later entry in the list. Example: Gain with id 4 and Gain
                                    // with id 7 means only id 7 gets the new value, and id 4 keeps
                                    // its old one.
                                    if (genPar == null || genPar.ParameterId <= genParCand.ParameterId)
                                    {
                                        // Important: The latest overrides
                                        genPar = genParCand;
                                    }
                                }
                            }
                        }
                        // If not found, create as new.
                        if (genPar == null)
                        {
                            // A parameter with no existing entry gets a new one keyed by this
                            // handler's element. Its NodeType is MEASUREMENT for primary
                            // measurements, MACHINE_STATE for machines, and otherwise the
                            // parameter's class name.
                            genPar = new GenParameter();
                            genPar.Name = par.Name;
                            genPar.NodeKey = _Element.NodeKey;
                            if (elemParameters.Owner is CLPrimaryMeasurement)
                            {
                                genPar.NodeType = "MEASUREMENT";
                            }
                            else if (elemParameters.Owner is CLMachine)
                            {
                                genPar.NodeType = "MACHINE_STATE";
                            }
                            else
                            {
                                genPar.NodeType = par.GetType().Name;
                            }
                            resultGenParams.Add(genPar);
                        }
                        genPar.Value = par.GetGenValue();
                    }
                }
                // Returns null both when the input was null or empty and when no generic parameter
                // was found, so callers must handle a null result.
                if (resultGenParams.Count > 0)
                {
                    return (GenParameter[])resultGenParams.ToArray(typeof(GenParameter));
                }
                return null;
            }
            else
            {
                // DB to Setup
                if (genParameters == null)
                {
                    // Nothing to apply; the array is returned unchanged, as it is in every branch
                    // of the load direction.
                    return genParameters;
                }
                if (elemParameters == null)
                {
                    return genParameters;
                }
                // Check empty entries
                ArrayList writtenGenParams = new ArrayList();
                // Each incoming entry is matched by name against the element's parameters; entries
                // without a match are only logged.
                foreach (GenParameter genPar in genParameters)
                {
                    CLParameterBase par = elemParameters[genPar.Name];
                    if (par != null)
                    {
                        string currentGenValue = par.GetGenValue();
                        // A null stored value is applied as an empty string, so the parameter is
                        // cleared instead of keeping its previous content.
                        string newGenValue = (genPar.Value ?? string.Empty);
                        if (par.GenericStorage)
                        {
                            // writtenGenParams records which parameters have already received a
                            // value during this call. A second entry with the same name still
                            // overwrites the first, so the last entry in the array wins, unlike
                            // the ParameterId rule used in the ToDB direction.
                            if (writtenGenParams.Contains(par))
                            {
                                // Double naming!
                                string errMsg = string.Format("Duplicate value '{2}' overwriting '{3}' in {0}\\{1}",
                                                              genPar.NodeKey, genPar.Name, genPar.Value, currentGenValue);
                                // A duplicate is logged as an error only when both values are
                                // non-empty and differ; a repeat of the same value, or one
                                // involving an empty value, is logged as info.
                                if (!(string.IsNullOrEmpty(genPar.Value)) && 
                                    !string.IsNullOrEmpty(currentGenValue) && 
                                    genPar.Value != currentGenValue)
                                {
                                    _Log.Error(errMsg);
                                }
                                else
                                {
                                    _Log.Info(errMsg);
                                }
                            }
                            else
                            {
                                writtenGenParams.Add(par);
                            }
                            // Set the content
                            par.SetGenValue(newGenValue);
                        }
                        else
                        {
                            // not generic but in DB...
                            string infoMsg = string.Format(
                                "Generic Value '{2}' for Non-Generic Parameter {0}\\{1}",
                                ((par.Owner as CLElementBase).FullName),
                                par.Name, genPar.Value);
                            _Log.Info(infoMsg);
                            // A value stored for a non-generic parameter is still applied, but it
                            // is not added to writtenGenParams, so it does not count as a written
                            // generic value.
                            par.SetGenValue(newGenValue);
                        }
                    }
                    else
                    {
                        // No Parameter in Setup for Key
                        string msg = string.Format("No Parameter in Setup for {0}\\{1}",
                                                   genPar.NodeKey, genPar.Name);
                        _Log.Info(msg);
                    }
                }
                // check for incomplete data
                foreach (CLParameterBase par in elemParameters)
                {
                    if (par.GenericStorage)
                    {
                        if (!writtenGenParams.Contains(par))
                        {
                            // No Generic Value for Existing Parameter
                            string infoMsg = string.Format(
                                "No Generic Value for Parameter {0}\\{1}",
                                ((par.Owner as CLElementBase).FullName),
                                par.Name);
                            _Log.Info(infoMsg);
                        }
                    }
                }
                return genParameters;
            }
        }

        /// <summary>
        /// Fast Load of Generic Parameters to Setup
        /// </summary>
        /// <param name="genParameters">The gen parameter array.</param>
        /// <param name="elemParameters">The target element parameters.</param>
        public void FastLoadGenericParameters(GenParameter[] genParameters,
                                              CLParameterList elemParameters)
        {
            // Applies values the same way as the load direction of TransferGenericParameters but
            // with no duplicate tracking and no logging. Unknown names are skipped silently, and
            // when a name appears twice the last entry wins.
            if (genParameters == null)
            {
                return;
            }
            if (elemParameters == null)
            {
                return;
            }
            foreach (GenParameter genPar in genParameters)
            {
                CLParameterBase par = elemParameters[genPar.Name];
                if (par != null)
                {
                    // Set the content
                    par.SetGenValue(genPar.Value ?? string.Empty);
                }
            }
        }


        /// <summary>
        /// Determines whether the element has a parameter with the specified name.
        /// </summary>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <returns>true if the element has a parameter with the specified parameter</returns>
        protected bool HasParameter(string parameterName)
        {
            // Checks this handler's own element; _Element must be set.
            return HasParameter(this._Element, parameterName);
        }

        /// <summary>
        /// Determines whether the element has a parameter with the specified name.
        /// </summary>
        /// <param name="parameterName">The parameter name.</param>
        /// <returns>true if the element has a parameter with the specified parameter</returns>
        protected bool HasParameter(Enum parameterName)
        {
            return HasParameter(this._Element, parameterName);
        }

        /// <summary>
        /// Determines whether the specified element has a parameter with the specified name.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="parameterName">The parameter name.</param>
        /// <returns>true if the element has a parameter with the specified parameter</returns>
        protected bool HasParameter(CLElementBase element, Enum parameterName)
        {
            // The enum is turned into its member name, so the lookup uses the same key form as the
            // string overload.
            return HasParameter(element, parameterName.ToString());
        }

        /// <summary>
        /// Determines whether the specified element has a parameter with the specified name.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="parameterName">The parameter name.</param>
        /// <returns>true if the element has a parameter with the specified parameter</returns>
        protected bool HasParameter(CLElementBase element, string parameterName)
        {
            // The indexer returns null for a missing name, which is the only signal of absence
            // used here.
            return (element.ParameterList[parameterName] != null);
        }


    }

    /// <summary>
    /// Shared base for measurement handlers; it adds helpers that pack several parameters into
    /// limit, limit-setting and reference objects.
    /// </summary>
    public abstract class CLDBMeasurementHandler : CLDBDefaultHandler
    {

        public CLDBMeasurementHandler(CLElementBase element) : base(element)
        {
        }

        #region Setup> DB transfer methods

        /// <summary>
        /// Same boxing pattern as the SignalSlope overloads, applied to the detector type.
        /// </summary>
        protected DetectorType TransferValue(DetectorType toSave, Enum parameterName, Direction direction)
        {
            Enum sig = toSave;
            sig = base.TransferValue(sig, parameterName, direction);
            if (direction == Direction.ToDB)
                toSave = ((DetectorType)sig);
            return toSave;
        }

        #endregion

        #region Limit/reference handling


        /// <summary>
        /// For ToDB a fresh object is created and filled from the parameters. Otherwise lDet must
        /// be non-null and its fields are written into the parameters. The limit value is always
        /// transferred; each other field is transferred only when its parameter enum is non-null,
        /// so on ToDB a skipped field keeps the type's default value.
        /// </summary>
        protected LimitValueDetails TransferLimitValueDetails(
            LimitValueDetails lDet,
            Enum pLimitValue,
            Enum pTMValue,
            Enum pLimitDelay,
            Enum pEnable,
            Direction direction)
        {
            if (direction == Direction.ToDB)
            {
                lDet = new LimitValueDetails();
            }
            lDet.LimitValue = base.TransferValue(lDet.LimitValue, pLimitValue, direction);
            if (pTMValue != null)
            {
                lDet.TMValue = base.TransferValue(lDet.TMValue, pTMValue, direction);
            }
            if (pLimitDelay != null)
            {
                lDet.LimitDelay = base.TransferValue(lDet.LimitDelay, pLimitDelay, direction);
            }
            if (pEnable != null)
            {
                lDet.Enable = base.TransferValue(lDet.Enable, pEnable, direction);
            }
            return lDet;
        }

        /// <summary>
        /// The limit is stored relative to a reference through the offset overload. For ToDB, lRef
        /// is replaced by a fresh object, but its value is not used because that direction reads
        /// the reference parameter instead. Otherwise lRef must be non-null and its ReferenceValue
        /// is the base from which the offset is computed.
        /// </summary>
        protected LimitValueDetails TransferPhaseLimitValueDetails(
            LimitValueDetails lDet,
            ReferenceValueDetails lRef,
            EMeasurementParameterNames pLimitValue,
            Enum pReferenceValue,
            double sign,
            Enum pEnable,
            Direction direction)
        {
            if (direction == Direction.ToDB)
            {
                lDet = new LimitValueDetails();
                lRef = new ReferenceValueDetails();
            }
            // The call goes to the inherited offset overload, with the EMeasurementParameterNames
            // value passed as an Enum; the result becomes the limit value in both directions.
            lDet.LimitValue = TransferValue(lDet.LimitValue, lRef.ReferenceValue, pLimitValue, pReferenceValue, sign,
                                            direction);
            if (pEnable != null)
            {
                lDet.Enable = base.TransferValue(lDet.Enable, pEnable, direction);
            }
            return lDet;
        }


        /// <summary>
        /// Same pattern as TransferLimitValueDetails: a new object on ToDB, otherwise the given one
        /// must be non-null, and each field is transferred only when its parameter enum is
        /// non-null.
        /// </summary>
        protected LimitSetting TransferLimitSettingDetails(
            LimitSetting lSet,
            Enum pHysteresis,
            Enum pFailsafe,
            Enum pTripOverride,
            Direction direction)
        {
            if (direction == Direction.ToDB)
            {
                lSet = new LimitSetting();
            }
            if (pHysteresis != null)
            {
                lSet.Hysteresis = base.TransferValue(lSet.Hysteresis, pHysteresis, direction);
            }
            if (pFailsafe != null)
            {
                lSet.Failsafe = base.TransferValue(lSet.Failsafe, pFailsafe, direction);
            }
            if (pTripOverride != null)
            {
                lSet.TripOverride = base.TransferValue(lSet.TripOverride, pTripOverride, direction);
            }
            return lSet;
        }

        /// <summary>
        /// On ToDB a new object is created and Enable is always set to true, whatever the setup
        /// holds. When loading, a null object is logged as a warning and returned without touching
        /// the reference parameter.
        /// </summary>
        protected ReferenceValueDetails TransferReferenceValueDetails(
            ReferenceValueDetails rvd,
            EMeasurementParameterNames pReference,
            Direction direction)
        {
            if (direction == Direction.ToDB)
            {
                rvd = new ReferenceValueDetails();
                rvd.Enable = true;
            }
            else if(rvd == null) 
            {
                _Log.Warn("ReferenceValueDetails is NULL!!");
                return rvd;
            }
            // The reference value is transferred through the typed overload that matches the
            // ReferenceValue field, using this handler's own element.
            rvd.ReferenceValue = base.TransferValue(rvd.ReferenceValue, pReference, direction);
            return rvd;
        }

        #endregion

    }

}
