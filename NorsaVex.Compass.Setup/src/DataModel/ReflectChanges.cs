/*
 * Compares two object graphs by reflection, returning whether anything differs and a list of
 * readable change lines. HasChanged walks the public properties and picks a comparison by property
 * type. Nested class values are compared recursively through new ReflectChanges instances.
 * GenParameter arrays go to ReflectChangesGenerics and other arrays to ReflectChangesArrays.
 * Strings and value types are compared with Equals. A property that has a value on only one side
 * is reported through ReflectChangesTools when it holds data. Nested results follow their parent's
 * line with a "  --> " prefix, so deeper levels carry more prefixes; the server name is passed
 * down every level.
 */
using System;
using System.Collections;
using System.Reflection;
using NorsaVex.Compass.Setup.CompassSimulator;

namespace NorsaVex.Compass.Setup.DataModel
{
    public class ReflectChanges
    {
        /// <summary>
        /// Public properties of newObject's type, or of orgObject's type when newObject is null, or
        /// an empty array when both are null; the other object is read through the same property
        /// names.
        /// </summary>
        private readonly PropertyInfo[] properties;
        private readonly object newObject;
        private readonly object orgObject;

        /// <summary>
        /// Either argument may be null; with both null there are no properties to visit, so
        /// HasChanged returns false with an empty list.
        /// </summary>
        public ReflectChanges(object newObject, object orgObject)
        {
            this.newObject = newObject;
            this.orgObject = orgObject;
            properties = (newObject != null) ? newObject.GetType().GetProperties() : ((orgObject != null) ? orgObject.GetType().GetProperties() : new PropertyInfo[0]);
        }

        /// <summary>
        /// Returns true if any property differs and fills changedProperties with one line per
        /// change, nested details directly after their parent line; server is only handed on to
        /// nested comparisons and ReflectChangesArrays.
        /// </summary>
        public bool HasChanged(out String[] changedProperties, string server)
        {
            bool hasChanged = false;
            var changedProps = new ArrayList();
            foreach(var prop in properties)
            {
                var newProp = new PropertyObserver(newObject, prop.Name);
                var orgProp = new PropertyObserver(orgObject, prop.Name);
                // Both sides hold a value, so the property type picks the comparison; otherwise
                // the value exists on one side only and is treated as created or deleted, and a
                // property null on both sides is skipped.
                if (!(newProp.Value == null || orgProp.Value==null))
                {
                    if ((prop.PropertyType.IsClass) && (prop.PropertyType.IsArray) &&
                        (prop.PropertyType == typeof(GenParameter[])))
                    {
                        // special case for generics
                        ArrayList newArray = new ArrayList((ICollection)(newProp.Value as Array));
                        ArrayList orgArray = new ArrayList((ICollection)(orgProp.Value as Array));
                        ArrayList changeList = ReflectChangesGenerics(prop, newArray, orgArray, ref hasChanged);
                        if (changeList != null)
                            changedProps.AddRange(changeList);
                        // Assigned even when nothing changed, in which case the property gets a
                        // new array holding the same elements.
                        newProp.Value = newArray.ToArray(typeof(GenParameter)) as GenParameter[];
                    }
                    else
                    if ((prop.PropertyType.IsClass) && (prop.PropertyType.IsArray))
                    {
                        // Other class arrays are paired element by element in a way chosen by the
                        // property name.
                        Array newArray = (newProp.Value as Array);
                        Array orgArray = (orgProp.Value as Array);
                        ArrayList changeList = ReflectChangesArrays(prop, newArray, orgArray, ref hasChanged, server);
                        if (changeList != null)
                            changedProps.AddRange(changeList);
                    }
                    else
                    if ((prop.PropertyType.IsClass) && 
                        (!prop.PropertyType.IsArray) && 
                        (prop.PropertyType != typeof(string)))
                    {
                        // Nested class values (strings excluded) are compared recursively; on a
                        // change the property name is added, followed by each nested line prefixed
                        // with "  --> ".
                        var newObj = new ReflectChanges(newProp.Value, orgProp.Value);
                        string[] changes;
                        var hasObjChanged=newObj.HasChanged(out changes, server);
                        if (hasObjChanged)
                        {
                            hasChanged = true;
                            changedProps.Add(prop.Name);
                            foreach (var change in changes)
                                changedProps.Add(("  --> " + change));
                        }
                    }
                    else
                    if ((!prop.PropertyType.IsClass) || (prop.PropertyType == typeof(string)))
                    {
                        // The original value is printed before the new one: Name changed from "A"
                        // to "B" yields "Name: A <-> B".
                        if (!newProp.Value.Equals(orgProp.Value))
                        {
                            hasChanged = true;
                            changedProps.Add(string.Format("{0}: {2} <-> {1}", prop.Name, newProp.Value.ToString(), orgProp.Value.ToString()));
                        }
                    }
                }
                else
                    if (newProp.Value != null)
                    {
                        bool isEmpty;
                        if (ClassHasEmptyMethod(newProp.Value, out isEmpty))
                        {
                            if (!isEmpty)
                            {
                                hasChanged = true;
                                var changeList = ReflectChangesTools.ProcessCreatedDeletedObjects(prop, newProp, true);
                                if (changeList != null)
                                    changedProps.AddRange(changeList);
                            }
                        }
                        else
                            if (!IsEmpty(newProp.Value))
                            {
                                hasChanged = true;
                                var changeList = ReflectChangesTools.ProcessCreatedDeletedObjects(prop, newProp, true);
                                if (changeList != null)
                                    changedProps.AddRange(changeList);
                            }
                    }
                    else
                        if (orgProp.Value != null)
                        {
                            // Only the original side has a value, so it counts as deleted when
                            // non-empty; here only the static IsEmpty is consulted.
                            if (!IsEmpty(orgProp.Value))
                            {
                                hasChanged = true;
                                var changeList = ReflectChangesTools.ProcessCreatedDeletedObjects(prop, orgProp, false);
                                if (changeList != null)
                                    changedProps.AddRange(changeList);
                            }
                        }
            }
            changedProperties = (string[])changedProps.ToArray(typeof(string));
            return hasChanged;
        }

        /// <summary>
        /// Null, "" and zero-length arrays are empty. For other objects the properties are checked
        /// in the order GetProperties returns them. An array property returns false only if some
        /// element is non-empty; otherwise checking moves on. The first nested class, string or
        /// non-class property decides alone: a nested class by recursion, a string by equality with
        /// "", a value type as non-empty. An object whose first property is an int counts as
        /// non-empty even when it is 0. No properties, or only empty arrays, means empty.
        /// </summary>
        public static bool IsEmpty(object obj)
        {
            if (obj == null || ((obj is string) && (((obj as string) == string.Empty))))
                return true;
            else if (obj is Array)
                return (((obj as Array).Length == 0));
            else
            {
                var props = obj.GetType().GetProperties();
                foreach (var prop in props)
                {
                    var observer = new PropertyObserver(obj, prop.Name);
                    if (prop.PropertyType.IsClass && !prop.PropertyType.IsArray && (prop.PropertyType != typeof(string)))
                        return IsEmpty(observer.Value);
                    else if (prop.PropertyType.IsClass && prop.PropertyType.IsArray)
                    {
                        Array array = observer.Value as Array;
                        if (array != null && array.Length > 0)
                        {
                            for (int i = 0; i < array.Length; i++)
                                if (!IsEmpty(array.GetValue(i)))
                                    return false;
                        }
                    }
                    else
                        if (prop.PropertyType == typeof(string))
                            return ((observer.Value as string) == string.Empty);
                        else
                            return !prop.PropertyType.IsValueType;
                }
                return true;
            }
        }

        /// <summary>
        /// The property named "AllGeneric" is never compared and reports nothing. Any other
        /// GenParameter array goes to GenericParameterChanges, which fills changedGenerics and the
        /// message list; on a change newList is replaced by changedGenerics. hasChanged is only
        /// ever set to true, never cleared.
        /// </summary>
        public static ArrayList ReflectChangesGenerics(PropertyInfo prop, ArrayList newList, ArrayList orgList, ref bool hasChanged)
        {
            bool changed = false;
            var changedProps = new ArrayList();
            var changedGenerics = new ArrayList();
            switch(prop.Name)
            {
                case "AllGeneric":
                    break;
                default: 
                    var genChanges = new GenericParameterChanges(newList, orgList);
                    changed = genChanges.DetectParameterChanges(changedGenerics, changedProps);
                    if (changed)
                    {
                        newList.Clear();
                        newList.AddRange(changedGenerics);
                    }
                    break;
            }
            if (changed) hasChanged = true;
            return changedProps;
        }

        /// <summary>
        /// Chooses a pairing from the property name. SMMList pairs by SMMNodeId, cell definitions
        /// by MachineState, and RowDefinitions by channel and setup number. The three measurement
        /// lists are skipped, and any other name is compared by position. An item missing on one
        /// side is compared against a newly constructed item. hasChanged is only set to true.
        /// </summary>
        public static ArrayList ReflectChangesArrays(PropertyInfo prop, Array newArray, Array orgArray, ref bool hasChanged, string server)
        {
            bool changed = false;
            // Row key format: channel 12 with setup 3 gives "//12/3".
            const string refstr = "//{0}/{1}";
            var changedProps = new ArrayList();
            // Fetched on every call, but only the two cell definition cases use it: its length
            // bounds the MachineState indexes they visit.
            var machinestates = SetupModel.Instance.NodeService.GetMachineStateDefinitions(server);
            switch (prop.Name)
            {
                // Handle all known sets of machine states
                // SMM list (Assigmend of Sensor to SMM Slot of an SMM device)
                case "SMMList":
                    // Node ids from both arrays without duplicates, so each node added, removed or
                    // kept is compared once.
                    var refList = new ArrayList();
                    foreach (var item in newArray)
                    {
                        var itemValue = item as SMMResource;
                        if (!refList.Contains(itemValue.SMMNodeId))
                            refList.Add(itemValue.SMMNodeId);
                    }
                    foreach (var item in orgArray)
                    {
                        var itemValue = item as SMMResource;
                        if (!refList.Contains(itemValue.SMMNodeId))
                            refList.Add(itemValue.SMMNodeId);
                    }
                    foreach (var key in refList)
                    {
                        // A node absent from one array is compared against a new SMMResource; when
                        // several items share a node id only the first is used.
                        var newItem = new SMMResource();
                        var orgItem = new SMMResource();
                        foreach (SMMResource item in newArray)
                            if (item.SMMNodeId == (int)key)
                            {
                                newItem = item;
                                break;
                            }
                        foreach (SMMResource item in orgArray)
                            if (item.SMMNodeId == (int)key)
                            {
                                orgItem = item;
                                break;
                            }
                        var compObj = new ReflectChanges(newItem, orgItem);
                        string[] changes;
                        var hasChangedObj = compObj.HasChanged(out changes, server);
                        if (hasChangedObj)
                        {
                            changed = true;
                            // A new item with SlotNumber 0 is reported as deletion of the original
                            // slot; otherwise the line names the node id, e.g. "SMMList(7)".
                            changedProps.Add((newItem.SlotNumber != 0) ? string.Format("SMMList({0})", (int)key) : string.Format("SM Slot {0} deleted", orgItem.SlotNumber));
                            foreach (var change in changes)
                                changedProps.Add(("  --> " + change));                            
                        }
                    }
                    break;

                // SCALAR Cell definitions
                case "ScalarCellDefinitions":
                    // Visits indexes 0 to Length-2: with 5 definitions, 0 through 3. For each
                    // index the first cell with that MachineState on each side is compared, a new
                    // cell standing in when none matches.
                    for (int i=0; i < machinestates.Length-1; i++)
                    {
                        var newM = new ScalarMachineStateCell();
                        var orgM = new ScalarMachineStateCell();
                        foreach (ScalarMachineStateCell item in newArray)
                            if (item.MachineState == i)
                            {
                                newM = item;
                                break;
                            }
                        foreach (ScalarMachineStateCell item in orgArray)
                            if (item.MachineState == i)
                            {
                                orgM = item;
                                break;
                            }
                        var compObj = new ReflectChanges(newM,orgM);
                        string[] changes;
                        var hasChangedObj = compObj.HasChanged(out changes, server);
                        if (hasChangedObj)
                        {
                            changed = true;
                            changedProps.Add(prop.Name + "(" + i + ")");
                            foreach (var change in changes)
                                changedProps.Add(("  --> " + change));
                        }
                    }
                    break;
                // LOGIC Cell definitions
                case "LogicCellDefinitions":
                    // Same pairing as ScalarCellDefinitions, applied to DigitalMachineStateCell
                    // items.
                    for (int i=0; i < machinestates.Length-1; i++)
                    {
                        var newM = new DigitalMachineStateCell();
                        var orgM = new DigitalMachineStateCell();
                        foreach (var item in newArray)
                            if (((DigitalMachineStateCell)item).MachineState == i)
                            {
                                newM = (DigitalMachineStateCell)item;
                                break;
                            }
                        foreach (DigitalMachineStateCell item in orgArray)
                            if (item.MachineState == i)
                            {
                                orgM = item;
                                break;
                            }
                        var compObj = new ReflectChanges(newM, orgM);
                        string[] changes;
                        var hasChangedObj = compObj.HasChanged(out changes, server);
                        if (hasChangedObj)
                        {
                            changed = true;
                            changedProps.Add(prop.Name + "(" + i + ")");
                            foreach (var change in changes)
                                changedProps.Add(("  --> " + change));
                        }
                    }
                    break;
                // ROW definitions
                case "RowDefinitions":
                    // Channel/setup keys from both row arrays, without duplicates, built with
                    // refstr.
                    var refList2 = new ArrayList();
                    foreach (MachineStateRow item in newArray)
                        if (!refList2.Contains(String.Format(refstr, item.ChannelId, item.SetupNumber)))
                            refList2.Add(String.Format(refstr, item.ChannelId, item.SetupNumber));
                    foreach (MachineStateRow item in orgArray)
                        if (!refList2.Contains(String.Format(refstr, item.ChannelId, item.SetupNumber)))
                            refList2.Add(String.Format(refstr,item.ChannelId, item.SetupNumber));
                    foreach (var key in refList2)
                    {
                        var newM = new MachineStateRow();
                        var orgM = new MachineStateRow();
                        // There is no break here, so when several rows share a key the last one is
                        // used.
                        foreach (var item in newArray)
                            if (String.Format(refstr,((MachineStateRow)item).ChannelId,((MachineStateRow)item).SetupNumber)==(string)key)
                                newM = (MachineStateRow)item;
                        foreach (var item in orgArray)
                            if (String.Format(refstr, ((MachineStateRow)item).ChannelId, ((MachineStateRow)item).SetupNumber) == (string)key)
                                orgM = (MachineStateRow)item;
                        var compObj = new ReflectChanges(newM, orgM);
                        string[] changes;
                        var hasChangedObj = compObj.HasChanged(out changes, server);
                        if (hasChangedObj)
                        {
                            changed = true;
                            // Label comes from the new row unless its ChannelId is 0, then from
                            // the original; channel 12, setup 3 gives "ChannelID(12)\3".
                            changedProps.Add(String.Format("ChannelID({0})\\{1}", (newM.ChannelId != 0) ? newM.ChannelId : orgM.ChannelId, (newM.ChannelId != 0) ? newM.SetupNumber: orgM.SetupNumber));
                            foreach (var change in changes)
                                changedProps.Add(("  --> " + change));
                        }
                    }
                    break;
                // Primary measurements: 
                case "PrimaryMeasurements":
                    // currently nothing
                    break;
                // Array measurements: 
                case "ArrayMeasurements":
                    // currently nothing
                    break;
                case "ScalarMeasurements":
                    // currently nothing
                    break;
                default:
                    // Generic comparison, BUT ASSUME ORDERED
                    if (newArray.Length == orgArray.Length)
                    {
                        for (int i = 0; i < newArray.Length; i++)
                        {
                            var setValue = newArray.GetValue(i);
                            var getValue = orgArray.GetValue(i);
                            if (setValue != null)
                            {
                                // Reports index, original and new value: element 2 changing from a
                                // to b gives "Names (2) a --> b".
                                if (setValue is string) // because string is actually a class
                                {
                                    if (!setValue.Equals(getValue))
                                    {
                                        changed = true;
                                        changedProps.Add(String.Format("{0} ({1}) {2} --> {3}", prop.Name, i, getValue, setValue));
                                    }
                                }
                                else if (!setValue.GetType().IsValueType)
                                {
                                    // Class elements are compared recursively;
                                    // ExtractMachineStateIndex receives the position by ref and
                                    // may replace it with a machine state index for the label.
                                    string[] changes;
                                    var compareObj=new ReflectChanges(newArray.GetValue(i), orgArray.GetValue(i));
                                    var hasChangedObj = compareObj.HasChanged(out changes, server);
                                    if (hasChangedObj)
                                    {
                                        changed = true;
                                        int machstateindex = i;
                                        ReflectChangesTools.ExtractMachineStateIndex(prop, setValue, ref machstateindex);
                                        changedProps.Add(prop.Name + "(" + machstateindex + ")");
                                        foreach (string listItem in changes)
                                            changedProps.Add("  --> " + listItem);
                                    }
                                }
                                else
                                {
                                    // Values are converted to double and count as changed only
                                    // when they differ by more than 1% of the larger value. 100 vs
                                    // 100.5 differs by 0.5, under 1.005, so there is no change.
                                    // 100 vs 102 differs by 2, over 1.02, so it has changed. The
                                    // first such difference adds one message and ends the loop.
                                    var hasChangedValue = (Math.Abs(Convert.ToDouble(newArray.GetValue(i)) - Convert.ToDouble(orgArray.GetValue(i)) )> Math.Abs(Math.Max(Convert.ToDouble(newArray.GetValue(i)), Convert.ToDouble(orgArray.GetValue(i)) )*0.01));
                                    if (hasChangedValue)
                                    {
                                        changed = true;
                                        changedProps.Add("  -->  values changed in "  + prop.Name);
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                // A null element in the new array is always reported by property
                                // name and index.
                                changed = true;
                                changedProps.Add(prop.Name + "(" + i + ")");
                            }
                        }
                    }
                    else
                    {
                        changed = true;
                        changedProps.Add(prop.Name);
                    }
                    break;
             }
            if (changed) hasChanged = true;
            return changedProps;
        }

        /// <summary>
        /// Looks up a public method named IsEmpty on the runtime type and, if found, invokes it
        /// with no arguments and casts the result to bool. The method must take no parameters and
        /// return bool, or the call throws. The return value tells whether such a method exists;
        /// isEmpty is false when it does not.
        /// </summary>
        public static bool ClassHasEmptyMethod(object obj, out bool isEmpty)
        {
            var checkMethod = obj.GetType().GetMethod("IsEmpty");
            if (checkMethod!=null)
            {
                var result = checkMethod.Invoke(obj, null);
                isEmpty = (bool)result;
                return true;
            }
            else
            {
                isEmpty = false;
                return false;
            }
                }
           }
       }
