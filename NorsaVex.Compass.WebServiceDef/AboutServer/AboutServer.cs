using System.Windows.Forms;


using System.Web.Services;

namespace NorsaVex.Compass.WebServiceDef.AboutServer
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.34209")]
    public delegate void infoCompletedEventHandler(object sender, infoCompletedEventArgs e);
}
