namespace NorsaVex.CMM.cvmWebService {
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.6.1038.0")]
    public delegate void scalarimportCompletedEventHandler(object sender, scalarimportCompletedEventArgs e);
}
