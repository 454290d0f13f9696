using System.Collections.Generic;
using System.Linq;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;

namespace NorsaVex.Compass.DataCollector.DataCollector.Dialog.ViewModels
{
    /// <summary>
    /// The servers and databases the connection dialog shows: a copy of the saved list, whose
    /// Selected flags the dialog changes; Servers is handed to ReConnect when the dialog is accepted.
    /// </summary>
    public class NewConnectDialogViewModel
    {
        public NewConnectDialogViewModel()
        {
            Servers = new List<CvmServer>();
        }

        public List<CvmServer> Servers { get; private set; }

        public void Initialize(IEnumerable<CvmServer> servers)
        {
            Servers = servers.Select(s => new CvmServer
            {
                Name = s.Name,
                DatabaseList = (s.DatabaseList ?? new List<DbEntry>()).Select(d => new DbEntry { Name = d.Name, Selected = d.Selected }).ToList()
            }).ToList();
        }
    }
}
