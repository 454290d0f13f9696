// The cvmAboutService proxy of the backend's about service (SOAP RPC/encoded "info"), written in
// the form wsdl.exe generates; the wire names are those of the other about-service proxies in the
// tree (namespace http://norsavex.com/about).
namespace NorsaVex.CMM.cvmAboutService {
    using System;
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.ComponentModel;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.34209")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="BasicHttpBinding_IAboutServer", Namespace="http://tempuri.org/")]
    public partial class AboutServer : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback infoOperationCompleted;
        
        /// <remarks/>
        public AboutServer() {
            this.Url = "http://localhost/aboutServer";
        }
        
        /// <remarks/>
        public event infoCompletedEventHandler infoCompleted;
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://norsavex.com/about/IAboutServer/info", RequestNamespace="http://norsavex.com/about", ResponseNamespace="http://norsavex.com/about")]
        [return: System.Xml.Serialization.SoapElementAttribute("version")]
        public string info(out string xplBuildId, out string licenceXpl, out double serverTime, out string compassDbVersion, out int backendInterfaceVersion, out int backendBaseIVersion, out int backendSetupIVersion, out int backendMWIVersion, out int backendCmmIVersion) {
            object[] results = this.Invoke("info", new object[0]);
            xplBuildId = ((string)(results[1]));
            licenceXpl = ((string)(results[2]));
            serverTime = ((double)(results[3]));
            compassDbVersion = ((string)(results[4]));
            backendInterfaceVersion = ((int)(results[5]));
            backendBaseIVersion = ((int)(results[6]));
            backendSetupIVersion = ((int)(results[7]));
            backendMWIVersion = ((int)(results[8]));
            backendCmmIVersion = ((int)(results[9]));
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void infoAsync(object userState) {
            if ((this.infoOperationCompleted == null)) {
                this.infoOperationCompleted = new System.Threading.SendOrPostCallback(this.OninfoOperationCompleted);
            }
            this.InvokeAsync("info", new object[0], this.infoOperationCompleted, userState);
        }
        
        private void OninfoOperationCompleted(object arg) {
            if ((this.infoCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.infoCompleted(this, new infoCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.34209")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class infoCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal infoCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
        
        /// <remarks/>
        public int backendCmmIVersion {
            get {
                this.RaiseExceptionIfNecessary();
                return ((int)(this.results[9]));
            }
        }
    }
}
