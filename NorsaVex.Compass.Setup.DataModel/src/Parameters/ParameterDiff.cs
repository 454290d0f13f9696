/*
 * Compares two snapshots of the same type by parameter path and produces three sorted path lists.
 * These hold the paths found only on the left, the paths found only on the right, and the paths
 * present on both sides whose values differ. ToString renders these lists as a plain-text report
 * with counts and the left and right values side by side.
 */
using System;
using System.IO;
using System.Collections;
using System.Text;

namespace NorsaVex.Compass.Setup.DataModel.Parameters
{
  public class ParameterDiff 
  {
    private ParameterSnapshot _left;
    private ParameterSnapshot _right;
    private ArrayList _onlyLeft = new ArrayList();
    private ArrayList _onlyRight = new ArrayList();
    private ArrayList _diff = new ArrayList();

    /// <summary>
    /// Instances come only from Compare, which fills every field.
    /// </summary>
    private ParameterDiff()
    {
    }

    public ArrayList OnlyLeft
    {
      get {return _onlyLeft;}
    }

    public ArrayList OnlyRight
    {
      get {return _onlyRight;}
    }

    public ArrayList Diff
    {
      get {return _diff;}
    }

    public static ParameterDiff Compare(ParameterSnapshot left, ParameterSnapshot right)
    {
      if (left == null)
        throw new ArgumentNullException("left");
      if (right == null)
        throw new ArgumentNullException("right");
      // Type holds the full type name of each snapshotted object, so snapshots of different
      // classes are rejected.
      if (right.Type != left.Type)
        throw new ArgumentException("The left and right snapshot are not of the same kind and therefore cannot be compared.");

      ParameterDiff diff = new ParameterDiff();
      diff._left = left;
      diff._right = right;

      foreach (DictionaryEntry entry in left.PathToId)
      {
        if (!right.PathToId.ContainsKey(entry.Key))
          diff.OnlyLeft.Add(entry.Key);
      }

      foreach (DictionaryEntry entry in right.PathToId)
      {
        if (!left.PathToId.ContainsKey(entry.Key))
          diff.OnlyRight.Add(entry.Key);
      }

      // Values are looked up by path and then by id on each side, so the ids in the two snapshots
      // need not agree. Element paths have no entry in IdToValue, so both sides read null and are
      // never reported as differences.
      foreach (string path in left.PathToId.Keys)
      {
        if (!right.PathToId.ContainsKey(path))
          continue;
        string v1 = (string)left.IdToValue[left.PathToId[path]];
        string v2 = (string)right.IdToValue[right.PathToId[path]];
        // This is null-aware equality. Left "5" against right "6" is a difference, null against
        // "5" is a difference, and null on both sides is not.
        if (v1 == null && v2 != null ||
          v1 != null && v2 == null ||
          v1 != null && !v1.Equals(v2))
          diff.Diff.Add(path);
      }

      // Sorting keeps the report order independent of hashtable enumeration order.
      diff.OnlyLeft.Sort();
      diff.OnlyRight.Sort();
      diff.Diff.Sort();

      return diff;
    }

    public ParameterSnapshot Left
    {
      get {return _left;}
    }

    public ParameterSnapshot Right
    {
      get {return _right;}
    }

    public override string ToString()
    {
      StringBuilder buffer = new StringBuilder();
      using (StringWriter writer = new StringWriter(buffer))
      {
        writer.WriteLine("Date: " + DateTime.Now.ToString("F"));
        writer.WriteLine("Type: " + Left.Type);
        writer.WriteLine("");
        // IdToValue counts distinct parameter objects, not paths, so a parameter reached through
        // two paths is counted once here.
        writer.WriteLine("Number of parameters on the left : " + Left.IdToValue.Count);
        writer.WriteLine("Number of parameters on the right: " + Right.IdToValue.Count);
        writer.WriteLine("");
        writer.WriteLine("Number of parameters defined on the left only : " + OnlyLeft.Count);
        writer.WriteLine("Number of parameters defined on the right only: " + OnlyRight.Count);
        writer.WriteLine("");
        writer.WriteLine("Number of parameter differences: " + Diff.Count);

        writer.WriteLine("");
        writer.WriteLine("");
        writer.WriteLine("PARAMETERS DEFINED ON THE LEFT ONLY :");
        foreach (string path in OnlyLeft)
        {
          // Element paths have no value in IdToValue and print as "<null>".
          string val1 = (Left.IdToValue[Left.PathToId[path]] != null ? (string)Left.IdToValue[Left.PathToId[path]] : "<null>");
          string val2 = "";
          // Each entry prints the path, then both values right-aligned in 24-character columns
          // separated by a bar. The missing side is left blank.
          writer.WriteLine("{0}\r\n\t{1} | {2}", path, val1.PadLeft(24), val2.PadLeft(24));
        }

        writer.WriteLine("");
        writer.WriteLine("PARAMETERS DEFINED ON THE RIGHT ONLY:");
        foreach (string path in OnlyRight)
        {
          string val1 = "";
          string val2 = (Right.IdToValue[Right.PathToId[path]] != null ? (string)Right.IdToValue[Right.PathToId[path]] : "<null>");
          writer.WriteLine("{0}\r\n\t{1} | {2}", path, val1.PadLeft(24), val2.PadLeft(24));
        }

        writer.WriteLine("");
        writer.WriteLine("PARAMETER DIFFERENCES:");
        foreach (string path in Diff)
        {
          string val1 = (Left.IdToValue[Left.PathToId[path]] != null ? (string)Left.IdToValue[Left.PathToId[path]] : "<null>");
          string val2 = (Right.IdToValue[Right.PathToId[path]] != null ? (string)Right.IdToValue[Right.PathToId[path]] : "<null>");
          writer.WriteLine("{0}\r\n\t{1} | {2}", path, val1.PadLeft(24), val2.PadLeft(24));
        }
      }
      return buffer.ToString();
    }
  }
}
