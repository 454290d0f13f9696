using System;
using System.Text;
using System.Collections;
using NorsaVex.Compass.Setup;
using NorsaVex.Compass.Setup.XmlTransmitter;
using System.Xml.Serialization;

namespace NorsaVex.Compass.Setup.DataModel
{
    //**********************************************************************
    //  CLNavigationPath
    /// <summary>
    ///  To navigate within the compass setup software's object model, the Windows operating system's and
    ///  Internet's filesystem navigation syntax has been somewhat adopted.  The syntax for any single step on this graph is
    ///    \[   {  directory |  navigation symbol}   ]   |  <parameter name>
    ///  And the grammar to construct a valid path (according to the object model) is a lexical-analysable regular language.
    /// <remarks>
    ///  Absolute paths (i.e. current directory replaced) are prefixed with the enumeration lead symbol @
    ///  Sibling Access to 'numbered directories' of a structure is achieved by suffixing an Index of
    ///    the structure to its name (without SM- prefix (sorry no UUID's, how I hate).
    ///  Child  Access to 'numbered directories' of a structure is achieved by suffixing an
    ///    equal sign (=) to its name and appending the index of the structure. 
    ///  Siblings of a structure can be accessed by a nability symbol. + or - indicates sign of modulo
    ///    to the current position (arithmetic)
    /// </remarks>
    /// </summary>
    [Serializable]
    public class CLNavigationPath : ICloneable
    {
        /// <summary>
        /// Owner the path was built for; Clone passes it on so the copy records the same machine
        /// index and state.
        /// </summary>
        private IOwner _Owner = null;
        private Int32 _MachineIndex = 0;
        private Int32 _MachineState = 0;

        //  we actually look for an abstract concept to iterate over references in backward order
        //  REMARK: Referrers does offer such an iterator, but contains a column index which may become obsolete in MOM!
        private ArrayList _path = new ArrayList();
        /// <summary>
        ///   Path constructor
        /// </summary>
        /// <param name="owner"></param>
        public CLNavigationPath(IOwner owner)
        {
            // A parameter has no index of its own, so the walk starts at its owner, the member
            // that holds it.
            if (owner is CLParameterBase)       // We may be called by a parameter, as it derivates from CLOwnerBase
                owner = owner.Owner;            // however the Owner is a CLMemberBase which supports a NodeId (implicit dirIndex)

            _Owner = owner;
            // Walks up through the element owners: the nearest machine state sets the state index,
            // a channel sets its index within its machine.
            while (owner is CLElementBase)
            {
                CLElementBase owC = owner as CLElementBase;
                if (owC is CLMachineState)
                    _MachineState = owC.Index;
                else if (owC is CLChannel)
                {
                    CLMachine ma = (owC as CLChannel).Machine;
                    // A channel not yet attached to a machine leaves the machine index at 0.
                    if (ma != null)
                        _MachineIndex = ma.ChannelIndex(owC);
                }
                owner = owC.Owner;
            }
        }
        /// <summary>
        /// The last element is the first step of the path, because Parse pushes the pieces in
        /// reverse order.
        /// </summary>
        protected ArrayList Path { get { return _path; } }
        /// <summary>
        /// Throws ArgumentOutOfRangeException when the path is empty, so the null check in Pop only
        /// catches a pushed null.
        /// </summary>
        public Marker Peek { get { return (Marker)Path[Path.Count - 1]; } }
        public Marker Pop()
        {
            Marker marker = Peek;
            if (marker == null)
                throw new InvalidOperationException();
            Path.RemoveAt(Path.Count-1);
            return marker;
        }
        public void Push(Marker marker) { Path.Add(marker); }
        public int Count { get { return Path.Count; } }

        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder() ;
            // Goes from the end of the list back to the start, so the text comes out in the order
            // it was parsed: "..\\=2\\Gain" gives back "..\\=2\\Gain".
            for (int i = Path.Count - 1; i >= 0; i--)
            {
                string current = ((Marker)Path[i]).ToString();
                if (sb.Length > 0)
                    sb.Append("\\");
                sb.Append(current);
            }

            return sb.ToString();
        }

        /// <summary>
        /// An empty string gives a path with no markers; null is rejected.
        /// </summary>
        public static CLNavigationPath Parse(IOwner owner, string path)
        {
            if (path == null)
                throw new ArgumentNullException("path");
            CLNavigationPath result = new CLNavigationPath(owner);
            if (path != string.Empty)
            {
                try
                {
                    string[] stack = path.Split('\\');
                    // Pushed from last piece to first, so Peek and Pop yield the first step first.
                    for (int i = stack.Length - 1; i >= 0; i--)
                    {
                        result.Push(Marker.Parse(stack[i], result._MachineIndex, result._MachineState));
                    }
                }
                catch(Exception e) 
                {
                    // FormatException from int.Parse keeps its own message; other failures, such
                    // as an invalid root or an empty name, are wrapped as FormatException.
                    if (e is FormatException)
                        throw;
                    throw new FormatException("The specified path denotes no valid navigation path", e);
                }
            }
            return result;
        }
        public object Clone()
        {
            CLNavigationPath result = new CLNavigationPath(_Owner);
            foreach (Marker marker in Path)
                result.Path.Add((Marker)marker.Clone());
            return result;
        }
        [Serializable()]
        public abstract class Marker : ICloneable
        {
            /// <remarks>
            /// MemberwiseClone is a Shallow Copy
            /// http://www.codeproject.com/csharp/objectclone.asp
            /// </remarks>
            public object Clone()
            {
                // All marker fields are ints or strings, so a shallow copy gives a copy that does
                // not share anything that can change.
                return MemberwiseClone();
            }

            /// <remarks>
            /// Markers:
            /// '..'    =  ParentMarker
            /// '.'     =  PositionMarker
            /// '+n -n' =  SiblingMarker
            /// '=n'    =  ChildMarker
            /// '@'     =  RootMarker
            /// 'alpha' =  ParameterMarker
            /// </remarks>
            public static Marker Parse(string marker, int maIndex, int msIndex)
            {
                // The tests run in this order, so any piece not matched above, including an empty
                // one from "a\\\\b", becomes a parameter name and throws there.
                if (marker == "..")
                    return new ParentMarker();
                else if (marker == ".")
                    return new PositionMarker(maIndex, msIndex);
                else if (marker.StartsWith("+") || marker.StartsWith("-"))
                    return new SiblingMarker(int.Parse(marker.Trim()));
                else if (marker.StartsWith("="))
                    return new ChildMarker(int.Parse(marker.Substring(1)));
                else if (marker.StartsWith("@"))
                    return new RootMarker(marker.Substring(1));
                else
                    return new ParameterMarker(marker);
            }
            public override string ToString()
            {
                return string.Empty;
            }
            protected Marker() : base() { }
        }
        public sealed class ParentMarker : Marker
        {
            public override string ToString()
            {
                return "..";
            }
        }
        public sealed class PositionMarker : Marker
        {
            private int _chIndex = -1;
            private int _msIndex = -1;
            /// <summary>
            /// Takes the machine index and state index the path found when it was built.
            /// </summary>
            public PositionMarker(int maIndex, int msIndex)
            {
                MachineIndex = maIndex;
                MachineStateIndex = msIndex;
            }

            public int MachineStateIndex
            {
                get { return _msIndex; }
                set { _msIndex = value; }
            }
            public int MachineIndex
            {
                get { return _chIndex; }
                set { _chIndex = value; }
            }
            public override string ToString()
            {
                return ".";
            }
        }
        public sealed class SiblingMarker : Marker
        {
            private int _offset;
            public SiblingMarker(int offset) { _offset = offset;}
            public override string ToString()
            {
                // The "+" is added back so that ToString and Parse round-trip; an offset of zero
                // is written as "0" and would parse again as a parameter name.
                if (Offset < 0)
                    return Offset.ToString();
                else if (Offset > 0)
                    return "+" + Offset.ToString();
                else
                    return "0";
            }

            public int Offset
            {
                get { return _offset; }
                set { if (value != _offset) _offset = value; }
            }
        }
        public sealed class ChildMarker : Marker
        {
            private int _index;
            public ChildMarker(int index) { Index = index; }

            public int Index
            {
                get { return _index; }
                set
                {
                    // Negative indexes are rejected here, in the constructor as well as on later
                    // sets.
                    if (value < 0)
                        throw new ArgumentOutOfRangeException("Index", value, "Index must not be below zero.");
                    if (value != _index)
                        _index = value;
                }
            }

            public override string ToString()
            {
                return "=" + Index.ToString();
            }
        }
        public sealed class ParameterMarker : Marker
        {
            private string _parameterName;

            public ParameterMarker(string parameterName) { ParameterName = parameterName; }

            public string ParameterName
            {
                get { return _parameterName; }
                set
                {
                    // An empty name cannot stand as a path step, because it would vanish between
                    // the separators.
                    if (value == null)
                        throw new ArgumentNullException("No ParameterName given");
                    if (value == string.Empty)
                        throw new ArgumentException("ParameterName must not be empty");
                    if (value != _parameterName)
                        _parameterName = value;
                }
            }

            public override string ToString()
            {
                return ParameterName;
            }
        }
        public sealed class RootMarker : Marker
        {
            private string _root = string.Empty;
            public RootMarker(string root) { Root = root; }
            public string Root
            {
                get { return _root; }
                set
                {
                    string result = string.Empty;
                    // Accepts lower case as well, but always stores upper case: "@m" is written
                    // back as "@M".
                    switch (value.ToUpper())
                    {
                        case "P": result = "P"; break;
                        case "S": result = "S"; break;
                        case "M": result = "M"; break;
                        case "C": result = "C"; break;
                        default: throw new ArgumentOutOfRangeException("root", value, "designator is invalid.");
                    }
                    if (result != _root)
                        _root = result;
                }
            }

            /// <summary>
            /// Exact type match only; subclasses of these types do not match.
            /// </summary>
            public bool Matches(Type type)
            {
                switch (_root)
                {
                    case "P": return type == typeof(CLPlant);
                    case "S": return type == typeof(CLSMM);
                    case "M": return type == typeof(CLMachine);
                    case "C": return type == typeof(CLChannel);
                    default: return false;
                }
            }

            public override string ToString()
            {
                return "@" + Root;
            }
        }
    }
}
