/*
 * Builds the report lines that ReflectChanges uses for values present on one side only, and
 * supplies the index shown for changed cells in positional array reports.
 * ProcessCreatedDeletedObjects switches on the property name. Cell arrays get a header per cell
 * plus one line per property. Rows, generic parameters and any unlisted property are expanded
 * through ExtractPropValues. SMM and measurement arrays only have their nested generic parameters'
 * State set. ExtractPropValues walks public instance properties recursively, so nested objects and
 * arrays come out as further indented lines; no state is kept between calls.
 */
using System;
using System.Collections;
using System.Reflection;
using NorsaVex.Compass.Setup.CompassSimulator;

namespace NorsaVex.Compass.Setup.DataModel
{
    /// <summary>
    /// Builds report lines for values that exist on one side only, and marks created or deleted
    /// generic parameters as New or ToDelete.
    /// </summary>
    public class ReflectChangesTools
    {
        /// <summary>
        /// Uses the cell's own MachineState as the reported index instead of its array position;
        /// for other properties the index is left as it was.
        /// </summary>
        public static void ExtractMachineStateIndex(PropertyInfo objprop, object obj, ref int machineStateIndex)
        {
            // A null obj leaves the caller's index as it was, which is the array position.
            if (obj != null)
            {
                // The casts below assume the element type that belongs with each property name.
                if (objprop.Name == "ScalarCellDefinitions")
                {
                    ScalarMachineStateCell item = ((ScalarMachineStateCell)obj);
                    machineStateIndex = item.MachineState;
                }
                else
                    if (objprop.Name == "LogicCellDefinitions")
                    {
                        DigitalMachineStateCell item = ((DigitalMachineStateCell)obj);
                        machineStateIndex = item.MachineState;
                    }

            }
        }

        /// <summary>
        /// Created selects the text order: "null &lt;-&gt; value" for a new item and "value
        /// &lt;-&gt; null" for a deleted one.
        /// </summary>
        public static ArrayList ProcessCreatedDeletedObjects(PropertyInfo objprop, PropertyObserver objProcessed, bool created)
        {
            // The list is always returned non-null, and stays empty for SMM and measurement
            // arrays, which only mark parameters.
            var changed = new ArrayList();
            switch(objprop.Name)
            {
                case "ScalarCellDefinitions":
                    // The as-cast gives null for a null or differently typed value, so this case
                    // then adds no lines.
                    var scalarCells = objProcessed.Value as ScalarMachineStateCell[];
                    if (scalarCells != null)
                        foreach (var msrow in scalarCells)
                        {
                            // The header uses the cell's MachineState, not its position, e.g. a
                            // cell with MachineState 3 gives "ScalarCellDefinitions(3)"; each
                            // property line after it starts with a single-space " --> ".
                            changed.Add(String.Format("{0}({1})", objprop.Name, msrow.MachineState));
                            foreach (var prop in msrow.GetType().GetProperties())
                                changed.Add(String.Format(created ? " --> {0}: null <-> {1}" : " --> {0}: {1} <-> null", prop.Name, prop.GetValue(msrow, null)));
                        }
                    break;
                case "LogicCellDefinitions":
                    var logicCells = objProcessed.Value as DigitalMachineStateCell[];
                    if (logicCells != null)
                        foreach (var msrow in logicCells)
                        {
                            changed.Add(String.Format("{0}({1})", objprop.Name, msrow.MachineState));
                            foreach (var prop in msrow.GetType().GetProperties())
                                changed.Add(String.Format(created ? " --> {0}: null <-> {1}" : " --> {0}: {1} <-> null", prop.Name, prop.GetValue(msrow, null)));
                        }
                    break;
                case "RowDefinitions":
                    var rows = objProcessed.Value as MachineStateRow[];
                    // Rows are numbered by their array position, not by channel.
                    int ix=0;
                    if (rows != null)
                        foreach (var msrow in rows)
                        {
                            changed.Add(String.Format("  --> RowDefinitions({0})", ix));
                            // ExtractPropValues lines already start with " --> ", so each property
                            // line here carries two arrows.
                            foreach (var rowProp in ExtractPropValues(msrow, created))
                                changed.Add("  --> " + rowProp);
                            ix += 1;
                        }
                    break;
                case "GenericParameters":
                    var arrayGen = objProcessed.Value as GenParameter[];
                    if (arrayGen != null)
                        foreach (var item in arrayGen)
                        {
                            // Marks each parameter so that the save step knows to add it or delete
                            // it.
                            item.State = created ? SetupStatus.New : SetupStatus.ToDelete;
                            // Parameters are reported by Name, so two parameters with the same
                            // name give identical header lines.
                            changed.Add(String.Format("  --> Parameter({0})", item.Name));
                            foreach (var rowProp in ExtractPropValues(item, created))
                                changed.Add("  --> " + rowProp);
                        }
                    break;
                case "SMMList":
                    var arraySMM = objProcessed.Value as SMMResource[];
                    if (arraySMM != null)
                        foreach (var item in arraySMM)
                        {
                            // SMM and measurement entries only have their parameters marked; they
                            // add no report lines.
                            if (item.GenericParameters != null)
                            {
                                foreach (var subItem in item.GenericParameters)
                                {
                                    // State is set on the parameter objects reached through the
                                    // compared value, so the mark stays on them after the report
                                    // is returned.
                                    subItem.State = created ? SetupStatus.New : SetupStatus.ToDelete;
                                }
                            }
                        }
                    break;

                case "PrimaryMeasurements":
                case "ArrayMeasurements":
                case "ScalarMeasurements":
                    // One as-cast serves all three measurement properties, so each must hold a
                    // MeasurementSetup array for any marking to happen.
                    var arrayMeas = objProcessed.Value as MeasurementSetup[];
                    if (arrayMeas != null)
                        foreach (var item in arrayMeas)
                        {
                            if (item.GenericParameters != null)
                            {
                                foreach (var subItem in item.GenericParameters)
                                {
                                    subItem.State = created ? SetupStatus.New : SetupStatus.ToDelete;
                                }
                            }
                        }
                    break;
                // For example, a created nested object Foo whose only property X is 5 gives "Foo"
                // and then "  -->  --> X: null <-> 5".
                default:
                    changed.Add(String.Format("{0}",objprop.Name));
                    foreach (var prop in ExtractPropValues(objProcessed.Value, created))
                        changed.Add("  --> "+prop);
                    break;
                }
            return changed;
        }

        /// <summary>
        /// Turns one object into report lines without comparing anything; created only chooses the
        /// order of null and value in each line, and a null obj gives an empty list.
        /// </summary>
        public static ArrayList ExtractPropValues(object obj, bool created)
        {
            var list = new ArrayList();
            if (obj != null)
            {
                // Only public instance properties are read, so static and non-public members never
                // appear in the report.
                foreach (var prop in obj.GetType().GetProperties(BindingFlags.Public|BindingFlags.Instance))
                {
                    // Value types, strings and chars are printed as single lines; arrays and
                    // nested writable class properties are expanded recursively.
                    if (!(prop.PropertyType.IsClass) || ((prop.PropertyType.IsClass) && ((prop.PropertyType == typeof(string))) || (prop.PropertyType == typeof(char))))
                    {
                        if (prop.PropertyType == typeof(char))
                        {
                            // This writes the whole object rather than the char property's own
                            // value.
                            list.Add(string.Format(created ? " --> {0}: null <-> {1}" : " --> {0}: {1} <-> null", prop.Name, obj));
                        }
                        else
                        {
                            // A null property value is formatted as an empty string, e.g. " -->
                            // Name: null <-> " for a created item.
                            list.Add(string.Format(created ? " --> {0}: null <-> {1}" : " --> {0}: {1} <-> null", prop.Name, prop.GetValue(obj, null)));
                        }
                    }
                    else
                        if ((prop.PropertyType.IsClass) && (prop.PropertyType.IsArray))
                        {
                            // A null array property adds no lines at all, not even a header.
                            Array array = prop.GetValue(obj,null) as Array;
                            if (array!=null)
                                for (int i=0;i<array.Length;i++)
                                {
                                    var item = array.GetValue(i);
                                    // An element that has a MachineState property is labelled by
                                    // that value, e.g. position 0 with MachineState 2 shows as
                                    // "Name(2)"; other elements use their position.
                                    list.Add(string.Format("  --> {0}({1})", prop.Name, 
                                        item.GetType().GetProperty("MachineState")!=null ? 
                                        item.GetType().GetProperty("MachineState").GetValue(item, null) : 
                                        (object)i));
                                    foreach (var item2 in ExtractPropValues(item, created))
                                        list.Add("  --> " + item2);
                                }
                        }
                        else
                            if ((prop.PropertyType.IsClass) && !(prop.PropertyType.IsArray) && prop.CanWrite)
                            {
                                // Class properties without a setter fail the CanWrite test and are
                                // left out; a null value gives just this header, because the
                                // recursive call returns an empty list.
                                list.Add(prop.Name);
                                foreach (var listItem in ExtractPropValues(prop.GetValue(obj, null), created))
                                    list.Add(" --> " + listItem);
                            }
                }
            }
            // Lines are returned with their own arrow prefixes, and callers add one more level
            // each time they nest them.
            return list;
        }
    }
}
