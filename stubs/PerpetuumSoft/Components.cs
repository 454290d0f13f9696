// Stands in for PerpetuumSoft.Reporting.Components (the commercial report engine's ReportManager, report
// slots and data-source list). A slot's template is this stand-in's plain XML (see Rendering/TemplateRenderer),
// not the commercial .rst format.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using PerpetuumSoft.Reporting.DOM;
using PerpetuumSoft.Reporting.Rendering;

namespace PerpetuumSoft.Reporting.Components
{
    public delegate void GetReportParameterEventHandler(object sender, GetReportParameterEventArgs e);

    /// <summary>Asks the host for the values of the parameters a template declares.</summary>
    public class GetReportParameterEventArgs : EventArgs
    {
        internal GetReportParameterEventArgs(ParameterCollection parameters)
        {
            Parameters = parameters;
        }

        public ParameterCollection Parameters { get; private set; }
    }

    /// <summary>Named data sources the templates read from.</summary>
    public class ObjectPointerCollection
    {
        private readonly List<KeyValuePair<string, object>> items = new List<KeyValuePair<string, object>>();

        public ObjectPointerCollection(string[] names, object[] values)
        {
            for (int i = 0; i < names.Length; i++)
                Add(names[i], values[i]);
        }

        public void Add(string name, object value)
        {
            items.Add(new KeyValuePair<string, object>(name, value));
        }

        public void Clear()
        {
            items.Clear();
        }

        internal bool TryGetValue(string name, out object value)
        {
            int index = items.FindIndex(item => item.Key == name);
            value = index < 0 ? null : items[index].Value;
            return index >= 0;
        }
    }

    /// <summary>The report slots of a manager; adding one ties it to the manager.</summary>
    public class ReportSlotCollection
    {
        private readonly ReportManager owner;
        private readonly List<ReportSlot> slots = new List<ReportSlot>();

        internal ReportSlotCollection(ReportManager owner)
        {
            this.owner = owner;
        }

        public void AddRange(ReportSlot[] reportSlots)
        {
            foreach (ReportSlot slot in reportSlots)
            {
                slot.Manager = owner;
                slots.Add(slot);
            }
        }
    }

    /// <summary>Holds the data sources and report slots, and asks for report parameters.</summary>
    public class ReportManager : Component
    {
        public ReportManager(IContainer container)
        {
            container.Add(this);
            DataSources = new ObjectPointerCollection(new string[0], new object[0]);
            Reports = new ReportSlotCollection(this);
        }

        public ObjectPointerCollection DataSources { get; set; }
        public Form OwnerForm { get; set; }
        public ReportSlotCollection Reports { get; private set; }

        public event GetReportParameterEventHandler GetReportParameter;

        internal void OnGetReportParameter(ReportSlot slot, GetReportParameterEventArgs e)
        {
            if (GetReportParameter != null)
                GetReportParameter(slot, e);
        }
    }

    /// <summary>A report: renders its template over the manager's data sources.</summary>
    public abstract class ReportSlot : Component
    {
        protected ReportSlot(IContainer container)
        {
            container.Add(this);
        }

        public string ReportName { get; set; }
        public Type ReportScriptType { get; set; }
        internal ReportManager Manager { get; set; }
        internal Document Document { get; private set; }

        public event EventHandler RenderCompleted;

        internal abstract string LoadTemplate();
        internal abstract void SaveTemplate(string text);

        /// <summary>Renders the template over the data sources into a document.</summary>
        public Document RenderDocument()
        {
            if (Manager == null)
                throw new InvalidOperationException("Report slot '" + ReportName + "' belongs to no ReportManager.");
            Document document = new TemplateRenderer(LoadTemplate(), Manager, this).Render();
            document.Name = ReportName;
            if (RenderCompleted != null)
                RenderCompleted(this, EventArgs.Empty);
            return document;
        }

        /// <summary>Renders the report and keeps the document for the viewer.</summary>
        public void Prepare()
        {
            Document = RenderDocument();
        }

        /// <summary>Opens the template in a plain text editor.</summary>
        public void DesignTemplate()
        {
            using (View.TemplateEditorForm editor = new View.TemplateEditorForm(this))
            {
                editor.ShowDialog(Manager != null ? Manager.OwnerForm : null);
            }
        }
    }

    /// <summary>A report whose template is a file.</summary>
    public class FileReportSlot : ReportSlot
    {
        public FileReportSlot(IContainer container) : base(container)
        {
        }

        public string FilePath { get; set; }

        internal override string LoadTemplate()
        {
            if (string.IsNullOrEmpty(FilePath))
                throw new FileNotFoundException("Report '" + ReportName + "' has no template file.");
            return File.ReadAllText(FilePath);
        }

        internal override void SaveTemplate(string text)
        {
            File.WriteAllText(FilePath, text);
        }
    }
}
