/*
 * Builds snapshots by walking an object graph through reflection and recording elements and
 * parameters under backslash-separated paths. Each object reached gets an id from an
 * ObjectIDGenerator. pathToId then maps every path to an id, and idToValue holds one value per
 * distinct parameter. Give replays the same walk in write mode, while SaveToStream and
 * LoadFromStream round-trip both tables as tab-separated text.
 */
using System;
using System.IO;
using System.Collections;
using System.Runtime.Serialization;
using System.Reflection;

namespace NorsaVex.Compass.Setup.DataModel.Parameters
{
  /// <summary>
  /// Represents a snapshot of all parameterization of an object and provides the
  /// functionality to store and load snapshots to/from a stream.
  /// </summary>
  /// <remarks>
  /// Instances of <see cref="ParameterSnapshot"/> are simply a list of key-value pairs
  /// of all parameterization in the setup. The key is the "path" of a parameter while
  /// the value is the parameterization value.
  /// <para/>
  /// In addition, an instance of <see cref="ParameterSnapshot"/> can write the recorded
  /// values back into an object of the same type.
  /// </remarks>
  [Serializable]
  public class ParameterSnapshot
  {
    private string              _type; 
    private Hashtable           _pathToId      = new Hashtable();
    private Hashtable           _idToValue     = new Hashtable();

    public ParameterSnapshot(string type, Hashtable pathToId, Hashtable idToValue)
    {
      if (type == null)
        throw new ArgumentNullException("type");
      if (type == String.Empty)
        throw new ArgumentException("type must not be empty.", "type");
      if (pathToId == null)
        throw new ArgumentNullException("pathToId");
      if (idToValue == null)
        throw new ArgumentNullException("idToValue");
      _type = type;
      // The tables are kept by reference, not copied, so later changes made by the caller show
      // through this snapshot.
      _pathToId = pathToId;
      _idToValue = idToValue;
    }

    public string Type
    {
      get {return _type;}
    }

    public Hashtable PathToId
    {
      get {return _pathToId;}
    }

    public Hashtable IdToValue
    {
      get {return _idToValue;}
    }

    public static ParameterSnapshot Take(object graph)
    {
      if (graph == null)
        throw new ArgumentNullException("graph");

      Hashtable pathToId = new Hashtable();
      Hashtable idToValue = new Hashtable();
      ParameterSnapshot result = new ParameterSnapshot(graph.GetType().FullName, pathToId, idToValue);
      result.Recurse(0, "", graph, pathToId, idToValue, new ObjectIDGenerator(), false);
      return result;
    }

    public void Give(object graph)
    {
      if (graph == null)
        throw new ArgumentNullException("graph");
      if (graph.GetType().FullName != this.Type)
        throw new ArgumentException(string.Format("Cannot apply recorded from a \"{0}\" instance to a \"{1}\" instance.", Type, graph.GetType().FullName), "graph");

      // The walk fills these tables but they are then discarded. In write mode, only the parameter
      // values on graph change.
      Hashtable pathToId = new Hashtable();
      Hashtable idToValue = new Hashtable();
      Recurse(0, "", graph, pathToId, idToValue, new ObjectIDGenerator(), true);
    }

    private void Recurse(int level, string directory, object graph, Hashtable pathToId, Hashtable idToValue, ObjectIDGenerator idGenerator, bool write)
    {
      string name = "";

      // Only elements and parameters are recorded. Any other object, including a null property
      // value, ends the walk on that branch.
      if (graph is CLElementBase)
      {
        name = ((CLElementBase)graph).NodeName;
        if (name == null)
          name = "<unset>";
      }
      else if (graph is CLParameterBase)
      {
        name = ((CLParameterBase)graph).Name;
      }
      else
      {
        return;
      }

      string path;
      // The root gets the empty path. A plain child property reuses its parent's path as
      // directory, so a parameter "Gain" on the root becomes "Gain". A list property "Items"
      // holding index 2 named "X" gives directory "\Items[2]" and path "\Items[2]\X".
      if (level == 0)
        path = "";
      else
        path = directory.Length == 0 ? name : (directory + "\\" + name);

      bool firsttime = false;
      // An object reached again through another path keeps its first id and still gets its path
      // recorded. It is not walked a second time, which also stops cycles.
      long id = idGenerator.GetId(graph, out firsttime);
      pathToId[path] = id;

      if (firsttime)
      {
        if (graph is CLParameterBase)
        {
          // In write mode the recorded value for this path is applied before the value is read
          // back, so idToValue holds the new value. Parameters whose path is absent from the
          // snapshot keep their current value.
          if (write && PathToId.ContainsKey(path))
            ((CLParameterBase)graph).Val = (string)IdToValue[PathToId[path]];
          string val = ((CLParameterBase)graph).Val;
          idToValue[id] = val;
          return;
        }
        else
        { 
          // Only public properties whose type is an element, parameter or list are followed.
          foreach (PropertyInfo p in graph.GetType().GetProperties())
          {
            if (!typeof(CLElementBase).IsAssignableFrom(p.PropertyType) &&
              !typeof(CLParameterBase).IsAssignableFrom(p.PropertyType) &&
              !typeof(CLListBase).IsAssignableFrom(p.PropertyType))
              continue;

            if (typeof(CLListBase).IsAssignableFrom(p.PropertyType))
            {
              // Null list entries are skipped. Each entry's Index, not its position in the list,
              // forms the bracketed part of the path.
              foreach (CLMemberBase mem in (CLListBase)p.GetValue(graph, null))
              {
                if (mem == null)
                  continue;
                Recurse(level + 1, path + "\\" + p.Name  + "[" +  mem.Index.ToString() + "]", mem, pathToId, idToValue, idGenerator, write);
              }
            }
            else
            {
              Recurse(level + 1, path, p.GetValue(graph, null), pathToId, idToValue, idGenerator, write);
            }
          }
        }
      }
    }

    public void SaveToStream(Stream stream)
    {
      if (stream == null)
        throw new ArgumentNullException("stream");

      ArrayList pathOrdered = new ArrayList(PathToId.Keys);
      pathOrdered.Sort();
      ArrayList idOrdered = new ArrayList(IdToValue.Keys);
      idOrdered.Sort();

      // Disposing the writer also closes the caller's stream.
      using (StreamWriter writer = new StreamWriter(stream))
      {
        // The layout is: the type line, a blank line, "path<TAB>id" lines, a blank line,
        // "id<TAB>value" lines with "<null>" for null, and a closing blank line.
        writer.WriteLine(Type);
        writer.WriteLine("");

        foreach (string path in pathOrdered)
        {
          writer.WriteLine("{0}\t{1}", path, PathToId[path]);
        }
        writer.WriteLine("");
        foreach (long id in idOrdered)
        {
          writer.WriteLine("{0}\t{1}", id, (IdToValue[id] != null ? IdToValue[id] : "<null>"));
        }
        writer.WriteLine("");

        writer.Flush();
      }
    }

    public static ParameterSnapshot LoadFromStream(Stream stream)
    {
      string                    type           = ""; 
      Hashtable                 pathToId       = new Hashtable();
      Hashtable                 idToValue      = new Hashtable();

      using (StreamReader reader = new StreamReader(stream))
      {
        // state counts blank lines. State 0 reads the type, 1 reads path/id pairs and 2 reads
        // id/value pairs. The third blank line or the end of the stream stops reading.
        int state = 0;
        while (state < 3)
        {
          string line = reader.ReadLine();
          if (line == null)
            break;
          if (line == String.Empty)
          {
            state++;
            continue;
          }
          if (state == 0)
            type = line;
          else
          {
            string[] parts = line.Split('\t');
            if (state == 1)
            {
              pathToId[parts[0]] = long.Parse(parts[1]);
            }
            else if (state == 2)
            {
              // The "<null>" marker written by SaveToStream turns back into null.
              idToValue[long.Parse(parts[0])] = (parts[1] != "<null>" ? parts[1] : null);
            }
          }
        }
      }
      // An empty stream leaves type empty, so the constructor throws ArgumentException.
      return new ParameterSnapshot(type, pathToId, idToValue);
    }
	}
 }
