namespace NorsaVex.CMM.cvmAboutService {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    #pragma warning disable 1591

    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.34209")]
    public delegate void infoCompletedEventHandler(object sender, infoCompletedEventArgs e);
}
