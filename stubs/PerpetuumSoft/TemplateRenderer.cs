// Stands in for PerpetuumSoft.Reporting.Rendering (the commercial report engine's renderer). It reads this
// stand-in's own plain XML template, not the commercial .rst format:
//
//   <Report>
//     <Parameter Name="User"/>                      asked for through ReportManager.GetReportParameter
//     <Title>[ReportName] by [User]</Title>         a title line; [Name] is replaced by that parameter's value
//     <Table Caption="Channels" DataSource="Data.Channels">   first part: data source name, then members
//       <Column Member="Name" Caption="Channel"/>   a cell: a member (dotted path) of the current row
//       <Band DataSource="Limits" KeepEmpty="true"> one row per item of that member of the current row; the
//         <Column Member="Value"/>                   rows carry the columns above; KeepEmpty keeps the outer row
//       </Band>                                      when the band has no items. DataSource "." is the row itself.
//     </Table>
//   </Report>
//
// Members are public properties or fields, DataSet tables, DataRow/DataRowView columns or dictionary keys.
// A collection gives one row per item (a DataTable one per DataRow). A Table without any Column over a
// DataTable shows all of that table's columns. A table without rows is left out of the document.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using PerpetuumSoft.Reporting.Components;
using PerpetuumSoft.Reporting.DOM;

namespace PerpetuumSoft.Reporting.Rendering
{
    /// <summary>Base type of report scripts; templates of this stand-in hold no scripts.</summary>
    public class ReportScriptBase
    {
    }

    internal class TemplateRenderer
    {
        private readonly XElement template;
        private readonly ReportManager manager;
        private readonly ReportSlot slot;

        public TemplateRenderer(string templateText, ReportManager manager, ReportSlot slot)
        {
            template = XDocument.Parse(templateText).Root;
            this.manager = manager;
            this.slot = slot;
        }

        public Document Render()
        {
            ParameterCollection parameters = new ParameterCollection();
            foreach (XElement p in template.Elements("Parameter"))
                parameters.Add(new Parameter((string)p.Attribute("Name")));
            manager.OnGetReportParameter(slot, new GetReportParameterEventArgs(parameters));

            Document document = new Document();
            foreach (XElement title in template.Elements("Title"))
            {
                document.TitleLines.Add(Regex.Replace(title.Value, @"\[(\w+)\]", m =>
                {
                    Parameter p = parameters[m.Groups[1].Value];
                    return p == null ? m.Value : Text(p.Value);
                }));
            }

            foreach (XElement table in template.Elements("Table"))
            {
                DocumentTable result = RenderTable(table);
                if (result.Rows.Count > 0)
                    document.Tables.Add(result);
            }
            return document;
        }

        private DocumentTable RenderTable(XElement table)
        {
            DocumentTable result = new DocumentTable { Caption = (string)table.Attribute("Caption") };
            string[] path = ((string)table.Attribute("DataSource") ?? string.Empty).Split('.');
            object source;
            if (!manager.DataSources.TryGetValue(path[0], out source))
                throw new InvalidOperationException("Report template: no data source '" + path[0] + "'.");
            source = Resolve(source, string.Join(".", path.Skip(1)));

            List<XElement> columns = table.Descendants("Column").ToList();
            if (columns.Count == 0 && source is DataTable)
            {
                foreach (DataColumn column in ((DataTable)source).Columns)
                    result.Columns.Add(column.Caption);
                foreach (DataRow row in ((DataTable)source).Rows)
                    result.Rows.Add(row.ItemArray.Select(Text).ToArray());
                return result;
            }

            foreach (XElement column in columns)
                result.Columns.Add((string)column.Attribute("Caption") ?? (string)column.Attribute("Member"));
            foreach (object item in Items(source))
                result.Rows.AddRange(RenderBand(table, item, new List<string>(), columns.Count));
            return result;
        }

        /// <summary>The rows one item gives: its own cells, then those of its inner band's items.</summary>
        private List<string[]> RenderBand(XElement band, object item, List<string> outerCells, int width)
        {
            List<string> cells = new List<string>(outerCells);
            foreach (XElement column in band.Elements("Column"))
                cells.Add(Text(Resolve(item, (string)column.Attribute("Member"))));

            List<string[]> rows = new List<string[]>();
            XElement inner = band.Element("Band");
            if (inner != null)
            {
                foreach (object innerItem in Items(Resolve(item, (string)inner.Attribute("DataSource"))))
                    rows.AddRange(RenderBand(inner, innerItem, cells, width));
                if (rows.Count > 0 || (string)inner.Attribute("KeepEmpty") != "true")
                    return rows;
            }

            while (cells.Count < width)
                cells.Add(string.Empty);
            rows.Add(cells.ToArray());
            return rows;
        }

        private static IEnumerable Items(object source)
        {
            if (source == null)
                return new object[0];
            if (source is DataTable)
                return ((DataTable)source).Rows;
            if (source is IEnumerable && !(source is string))
                return (IEnumerable)source;
            return new[] { source };
        }

        private static object Resolve(object item, string path)
        {
            foreach (string name in (path ?? string.Empty).Split('.'))
            {
                if (name.Length == 0 || item == null)
                    continue;
                item = Member(item, name);
            }
            return item;
        }

        private static object Member(object item, string name)
        {
            if (item is DataSet)
                return ((DataSet)item).Tables[name];
            if (item is DataRow)
                return ((DataRow)item)[name];
            if (item is DataRowView)
                return ((DataRowView)item)[name];
            if (item is IDictionary)
                return ((IDictionary)item)[name];

            PropertyInfo property = item.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
            if (property != null && property.GetIndexParameters().Length == 0)
                return property.GetValue(item, null);
            FieldInfo field = item.GetType().GetField(name, BindingFlags.Public | BindingFlags.Instance);
            if (field != null)
                return field.GetValue(item);
            throw new InvalidOperationException("Report template: '" + name + "' is no member of " + item.GetType().Name + ".");
        }

        private static string Text(object value)
        {
            if (value == null || value is DBNull)
                return string.Empty;
            return Convert.ToString(value, CultureInfo.CurrentCulture);
        }
    }
}
