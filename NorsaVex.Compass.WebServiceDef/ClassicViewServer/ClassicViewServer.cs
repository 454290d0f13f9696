using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using System.ComponentModel.Design.Serialization;



namespace NorsaVex.Compass.WebServiceDef.ClassicViewServer {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.34209")]
    public delegate void GetViewCompletedEventHandler(object sender, GetViewCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.34209")]
    public delegate void GetTrafficPositionCompletedEventHandler(object sender, GetTrafficPositionCompletedEventArgs e);
}
