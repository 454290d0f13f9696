// Stands in for PerpetuumSoft.Reporting.DOM (the commercial report engine's document model): a rendered
// report is a few title lines and a list of plain tables of text cells, which the viewer shows and the
// export filters write.
using System.Collections.Generic;

namespace PerpetuumSoft.Reporting.DOM
{
    /// <summary>A rendered report: title lines, then tables.</summary>
    public class Document
    {
        public Document()
        {
            TitleLines = new List<string>();
            Tables = new List<DocumentTable>();
        }

        public string Name { get; set; }
        public List<string> TitleLines { get; private set; }
        public List<DocumentTable> Tables { get; private set; }
    }

    /// <summary>One table of a rendered report: column captions and rows of cell texts.</summary>
    public class DocumentTable
    {
        public DocumentTable()
        {
            Columns = new List<string>();
            Rows = new List<string[]>();
        }

        public string Caption { get; set; }
        public List<string> Columns { get; private set; }
        public List<string[]> Rows { get; private set; }
    }

    /// <summary>A report parameter the template declares; its value is asked for when rendering.</summary>
    public class Parameter
    {
        internal Parameter(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
        public object Value { get; set; }
    }

    /// <summary>The template's parameters by name; an unknown name gives null.</summary>
    public class ParameterCollection
    {
        private readonly List<Parameter> parameters = new List<Parameter>();

        public Parameter this[string name]
        {
            get { return parameters.Find(p => p.Name == name); }
        }

        internal void Add(Parameter parameter)
        {
            parameters.Add(parameter);
        }
    }
}
