namespace NorsaVex.CMM.cvmWebService {
    using System;
    using System.Web.Services;
    using System.Diagnostics;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.6.1038.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class SetupInfoCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal SetupInfoCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public errEnum Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((errEnum)(this.results[0]));
            }
        }
        
        /// <remarks/>
        public SetupVariable[] sr {
            get {
                this.RaiseExceptionIfNecessary();
                return ((SetupVariable[])(this.results[1]));
            }
        }
    }
}
