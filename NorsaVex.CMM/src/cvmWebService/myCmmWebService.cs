namespace NorsaVex.CMM.cvmWebService {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.ComponentModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.6.1038.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="BasicHttpEndpoint", Namespace="http://tempuri.org/")]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(Alarm))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(SegData))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(ArrayData))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(ScalarData))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(MoDCommand))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(ClearState))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(ErrReturn))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(SetupVariable))]
    public class CmmServer : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback SetupInfoOperationCompleted;
        
        private System.Threading.SendOrPostCallback keepaliveOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetResultOperationCompleted;
        
        private System.Threading.SendOrPostCallback clearstateStartupOperationCompleted;
        
        private System.Threading.SendOrPostCallback clearstateClosedownOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetMoDListOperationCompleted;
        
        private System.Threading.SendOrPostCallback scalarimportOperationCompleted;
        
        private System.Threading.SendOrPostCallback arrayimportOperationCompleted;
        
        private System.Threading.SendOrPostCallback SegImportOperationCompleted;
        
        private System.Threading.SendOrPostCallback alarmimportOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        public CmmServer() {
            this.Url = "http://localhost/cgi-bin/compass_ie/3.6/cmmServer";
            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public new string Url {
            get {
                return base.Url;
            }
            set {
                if ((((this.IsLocalFileSystemWebService(base.Url) == true) 
                            && (this.useDefaultCredentialsSetExplicitly == false)) 
                            && (this.IsLocalFileSystemWebService(value) == false))) {
                    base.UseDefaultCredentials = false;
                }
                base.Url = value;
            }
        }
        
        public new bool UseDefaultCredentials {
            get {
                return base.UseDefaultCredentials;
            }
            set {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public event SetupInfoCompletedEventHandler SetupInfoCompleted;
        
        public event keepaliveCompletedEventHandler keepaliveCompleted;
        
        public event GetResultCompletedEventHandler GetResultCompleted;
        
        public event clearstateStartupCompletedEventHandler clearstateStartupCompleted;
        
        public event clearstateClosedownCompletedEventHandler clearstateClosedownCompleted;
        
        public event GetMoDListCompletedEventHandler GetMoDListCompleted;
        
        public event scalarimportCompletedEventHandler scalarimportCompleted;
        
        public event arrayimportCompletedEventHandler arrayimportCompleted;
        
        public event SegImportCompletedEventHandler SegImportCompleted;
        
        public event alarmimportCompletedEventHandler alarmimportCompleted;
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://norsavex.com/compass/cmmServerPortType/SetupInfo", RequestNamespace="http://norsavex.com/compass", ResponseNamespace="http://norsavex.com/compass")]
        [return: System.Xml.Serialization.SoapElementAttribute("internalResult")]
        public errEnum SetupInfo(Id id, out SetupVariable[] sr) {
            object[] results = this.Invoke("SetupInfo", new object[] {
                        id});
            sr = ((SetupVariable[])(results[1]));
            return ((errEnum)(results[0]));
        }
        
        public System.IAsyncResult BeginSetupInfo(Id id, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SetupInfo", new object[] {
                        id}, callback, asyncState);
        }
        
        public errEnum EndSetupInfo(System.IAsyncResult asyncResult, out SetupVariable[] sr) {
            object[] results = this.EndInvoke(asyncResult);
            sr = ((SetupVariable[])(results[1]));
            return ((errEnum)(results[0]));
        }
        
        public void SetupInfoAsync(Id id) {
            this.SetupInfoAsync(id, null);
        }
        
        public void SetupInfoAsync(Id id, object userState) {
            if ((this.SetupInfoOperationCompleted == null)) {
                this.SetupInfoOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSetupInfoOperationCompleted);
            }
            this.InvokeAsync("SetupInfo", new object[] {
                        id}, this.SetupInfoOperationCompleted, userState);
        }
        
        private void OnSetupInfoOperationCompleted(object arg) {
            if ((this.SetupInfoCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SetupInfoCompleted(this, new SetupInfoCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://norsavex.com/compass/cmmServerPortType/keepalive", RequestNamespace="http://norsavex.com/compass", ResponseNamespace="http://norsavex.com/compass")]
        [return: System.Xml.Serialization.SoapElementAttribute("earr")]
        public ErrReturn[] keepalive(Id id) {
            object[] results = this.Invoke("keepalive", new object[] {
                        id});
            return ((ErrReturn[])(results[0]));
        }
        
        public System.IAsyncResult Beginkeepalive(Id id, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("keepalive", new object[] {
                        id}, callback, asyncState);
        }
        
        public ErrReturn[] Endkeepalive(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ErrReturn[])(results[0]));
        }
        
        public void keepaliveAsync(Id id) {
            this.keepaliveAsync(id, null);
        }
        
        public void keepaliveAsync(Id id, object userState) {
            if ((this.keepaliveOperationCompleted == null)) {
                this.keepaliveOperationCompleted = new System.Threading.SendOrPostCallback(this.OnkeepaliveOperationCompleted);
            }
            this.InvokeAsync("keepalive", new object[] {
                        id}, this.keepaliveOperationCompleted, userState);
        }
        
        private void OnkeepaliveOperationCompleted(object arg) {
            if ((this.keepaliveCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.keepaliveCompleted(this, new keepaliveCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://norsavex.com/compass/cmmServerPortType/GetResult", RequestNamespace="http://norsavex.com/compass", ResponseNamespace="http://norsavex.com/compass")]
        [return: System.Xml.Serialization.SoapElementAttribute("internalResult")]
        public errEnum GetResult(ref Id id, out ErrReturn[] resultArray, [System.Xml.Serialization.SoapElementAttribute("request-kind")] ReqKindType requestkind) {
            object[] results = this.Invoke("GetResult", new object[] {
                        id,
                        requestkind});
            id = ((Id)(results[1]));
            resultArray = ((ErrReturn[])(results[2]));
            return ((errEnum)(results[0]));
        }
        
        public System.IAsyncResult BeginGetResult(Id id, ReqKindType requestkind, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetResult", new object[] {
                        id,
                        requestkind}, callback, asyncState);
        }
        
        public errEnum EndGetResult(System.IAsyncResult asyncResult, out Id id, out ErrReturn[] resultArray) {
            object[] results = this.EndInvoke(asyncResult);
            id = ((Id)(results[1]));
            resultArray = ((ErrReturn[])(results[2]));
            return ((errEnum)(results[0]));
        }
        
        public void GetResultAsync(Id id, ReqKindType requestkind) {
            this.GetResultAsync(id, requestkind, null);
        }
        
        public void GetResultAsync(Id id, ReqKindType requestkind, object userState) {
            if ((this.GetResultOperationCompleted == null)) {
                this.GetResultOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetResultOperationCompleted);
            }
            this.InvokeAsync("GetResult", new object[] {
                        id,
                        requestkind}, this.GetResultOperationCompleted, userState);
        }
        
        private void OnGetResultOperationCompleted(object arg) {
            if ((this.GetResultCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetResultCompleted(this, new GetResultCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://norsavex.com/compass/cmmServerPortType/clearstateStartup", RequestNamespace="http://norsavex.com/compass", ResponseNamespace="http://norsavex.com/compass")]
        [return: System.Xml.Serialization.SoapElementAttribute("earr")]
        public ErrReturn[] clearstateStartup(Id id, ClearState[] ca) {
            object[] results = this.Invoke("clearstateStartup", new object[] {
                        id,
                        ca});
            return ((ErrReturn[])(results[0]));
        }
        
        public System.IAsyncResult BeginclearstateStartup(Id id, ClearState[] ca, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("clearstateStartup", new object[] {
                        id,
                        ca}, callback, asyncState);
        }
        
        public ErrReturn[] EndclearstateStartup(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ErrReturn[])(results[0]));
        }
        
        public void clearstateStartupAsync(Id id, ClearState[] ca) {
            this.clearstateStartupAsync(id, ca, null);
        }
        
        public void clearstateStartupAsync(Id id, ClearState[] ca, object userState) {
            if ((this.clearstateStartupOperationCompleted == null)) {
                this.clearstateStartupOperationCompleted = new System.Threading.SendOrPostCallback(this.OnclearstateStartupOperationCompleted);
            }
            this.InvokeAsync("clearstateStartup", new object[] {
                        id,
                        ca}, this.clearstateStartupOperationCompleted, userState);
        }
        
        private void OnclearstateStartupOperationCompleted(object arg) {
            if ((this.clearstateStartupCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.clearstateStartupCompleted(this, new clearstateStartupCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://norsavex.com/compass/cmmServerPortType/clearstateClosedown", RequestNamespace="http://norsavex.com/compass", ResponseNamespace="http://norsavex.com/compass")]
        [return: System.Xml.Serialization.SoapElementAttribute("earr")]
        public ErrReturn[] clearstateClosedown(Id id, ClearState[] ca) {
            object[] results = this.Invoke("clearstateClosedown", new object[] {
                        id,
                        ca});
            return ((ErrReturn[])(results[0]));
        }
        
        public System.IAsyncResult BeginclearstateClosedown(Id id, ClearState[] ca, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("clearstateClosedown", new object[] {
                        id,
                        ca}, callback, asyncState);
        }
        
        public ErrReturn[] EndclearstateClosedown(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ErrReturn[])(results[0]));
        }
        
        public void clearstateClosedownAsync(Id id, ClearState[] ca) {
            this.clearstateClosedownAsync(id, ca, null);
        }
        
        public void clearstateClosedownAsync(Id id, ClearState[] ca, object userState) {
            if ((this.clearstateClosedownOperationCompleted == null)) {
                this.clearstateClosedownOperationCompleted = new System.Threading.SendOrPostCallback(this.OnclearstateClosedownOperationCompleted);
            }
            this.InvokeAsync("clearstateClosedown", new object[] {
                        id,
                        ca}, this.clearstateClosedownOperationCompleted, userState);
        }
        
        private void OnclearstateClosedownOperationCompleted(object arg) {
            if ((this.clearstateClosedownCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.clearstateClosedownCompleted(this, new clearstateClosedownCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://norsavex.com/compass/cmmServerPortType/GetMoDList", RequestNamespace="http://norsavex.com/compass", ResponseNamespace="http://norsavex.com/compass")]
        [return: System.Xml.Serialization.SoapElementAttribute("ca")]
        public MoDCommand[] GetMoDList(Id id) {
            object[] results = this.Invoke("GetMoDList", new object[] {
                        id});
            return ((MoDCommand[])(results[0]));
        }
        
        public System.IAsyncResult BeginGetMoDList(Id id, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetMoDList", new object[] {
                        id}, callback, asyncState);
        }
        
        public MoDCommand[] EndGetMoDList(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((MoDCommand[])(results[0]));
        }
        
        public void GetMoDListAsync(Id id) {
            this.GetMoDListAsync(id, null);
        }
        
        public void GetMoDListAsync(Id id, object userState) {
            if ((this.GetMoDListOperationCompleted == null)) {
                this.GetMoDListOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetMoDListOperationCompleted);
            }
            this.InvokeAsync("GetMoDList", new object[] {
                        id}, this.GetMoDListOperationCompleted, userState);
        }
        
        private void OnGetMoDListOperationCompleted(object arg) {
            if ((this.GetMoDListCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetMoDListCompleted(this, new GetMoDListCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://norsavex.com/compass/cmmServerPortType/scalarimport", RequestNamespace="http://norsavex.com/compass", ResponseNamespace="http://norsavex.com/compass")]
        [return: System.Xml.Serialization.SoapElementAttribute("earr")]
        public ErrReturn[] scalarimport(Id id, ScalarData[] sa) {
            object[] results = this.Invoke("scalarimport", new object[] {
                        id,
                        sa});
            return ((ErrReturn[])(results[0]));
        }
        
        public System.IAsyncResult Beginscalarimport(Id id, ScalarData[] sa, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("scalarimport", new object[] {
                        id,
                        sa}, callback, asyncState);
        }
        
        public ErrReturn[] Endscalarimport(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ErrReturn[])(results[0]));
        }
        
        public void scalarimportAsync(Id id, ScalarData[] sa) {
            this.scalarimportAsync(id, sa, null);
        }
        
        public void scalarimportAsync(Id id, ScalarData[] sa, object userState) {
            if ((this.scalarimportOperationCompleted == null)) {
                this.scalarimportOperationCompleted = new System.Threading.SendOrPostCallback(this.OnscalarimportOperationCompleted);
            }
            this.InvokeAsync("scalarimport", new object[] {
                        id,
                        sa}, this.scalarimportOperationCompleted, userState);
        }
        
        private void OnscalarimportOperationCompleted(object arg) {
            if ((this.scalarimportCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.scalarimportCompleted(this, new scalarimportCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://norsavex.com/compass/cmmServerPortType/arrayimport", RequestNamespace="http://norsavex.com/compass", ResponseNamespace="http://norsavex.com/compass")]
        [return: System.Xml.Serialization.SoapElementAttribute("earr")]
        public ErrReturn[] arrayimport(Id id, ArrayData[] a2) {
            object[] results = this.Invoke("arrayimport", new object[] {
                        id,
                        a2});
            return ((ErrReturn[])(results[0]));
        }
        
        public System.IAsyncResult Beginarrayimport(Id id, ArrayData[] a2, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("arrayimport", new object[] {
                        id,
                        a2}, callback, asyncState);
        }
        
        public ErrReturn[] Endarrayimport(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ErrReturn[])(results[0]));
        }
        
        public void arrayimportAsync(Id id, ArrayData[] a2) {
            this.arrayimportAsync(id, a2, null);
        }
        
        public void arrayimportAsync(Id id, ArrayData[] a2, object userState) {
            if ((this.arrayimportOperationCompleted == null)) {
                this.arrayimportOperationCompleted = new System.Threading.SendOrPostCallback(this.OnarrayimportOperationCompleted);
            }
            this.InvokeAsync("arrayimport", new object[] {
                        id,
                        a2}, this.arrayimportOperationCompleted, userState);
        }
        
        private void OnarrayimportOperationCompleted(object arg) {
            if ((this.arrayimportCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.arrayimportCompleted(this, new arrayimportCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://norsavex.com/compass/cmmServerPortType/SegImport", RequestNamespace="http://norsavex.com/compass", ResponseNamespace="http://norsavex.com/compass")]
        [return: System.Xml.Serialization.SoapElementAttribute("earr")]
        public ErrReturn[] SegImport(Id id, SegData[] a2) {
            object[] results = this.Invoke("SegImport", new object[] {
                        id,
                        a2});
            return ((ErrReturn[])(results[0]));
        }
        
        public System.IAsyncResult BeginSegImport(Id id, SegData[] a2, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SegImport", new object[] {
                        id,
                        a2}, callback, asyncState);
        }
        
        public ErrReturn[] EndSegImport(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ErrReturn[])(results[0]));
        }
        
        public void SegImportAsync(Id id, SegData[] a2) {
            this.SegImportAsync(id, a2, null);
        }
        
        public void SegImportAsync(Id id, SegData[] a2, object userState) {
            if ((this.SegImportOperationCompleted == null)) {
                this.SegImportOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSegImportOperationCompleted);
            }
            this.InvokeAsync("SegImport", new object[] {
                        id,
                        a2}, this.SegImportOperationCompleted, userState);
        }
        
        private void OnSegImportOperationCompleted(object arg) {
            if ((this.SegImportCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SegImportCompleted(this, new SegImportCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://norsavex.com/compass/cmmServerPortType/alarmimport", RequestNamespace="http://norsavex.com/compass", ResponseNamespace="http://norsavex.com/compass")]
        [return: System.Xml.Serialization.SoapElementAttribute("earr")]
        public ErrReturn[] alarmimport(Id id, Alarm[] aa) {
            object[] results = this.Invoke("alarmimport", new object[] {
                        id,
                        aa});
            return ((ErrReturn[])(results[0]));
        }
        
        public System.IAsyncResult Beginalarmimport(Id id, Alarm[] aa, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("alarmimport", new object[] {
                        id,
                        aa}, callback, asyncState);
        }
        
        public ErrReturn[] Endalarmimport(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ErrReturn[])(results[0]));
        }
        
        public void alarmimportAsync(Id id, Alarm[] aa) {
            this.alarmimportAsync(id, aa, null);
        }
        
        public void alarmimportAsync(Id id, Alarm[] aa, object userState) {
            if ((this.alarmimportOperationCompleted == null)) {
                this.alarmimportOperationCompleted = new System.Threading.SendOrPostCallback(this.OnalarmimportOperationCompleted);
            }
            this.InvokeAsync("alarmimport", new object[] {
                        id,
                        aa}, this.alarmimportOperationCompleted, userState);
        }
        
        private void OnalarmimportOperationCompleted(object arg) {
            if ((this.alarmimportCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.alarmimportCompleted(this, new alarmimportCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
        
        private bool IsLocalFileSystemWebService(string url) {
            if (((url == null) 
                        || (url == string.Empty))) {
                return false;
            }
            System.Uri wsUri = new System.Uri(url);
            if (((wsUri.Port >= 1024) 
                        && (string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0))) {
                return true;
            }
            return false;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/compass")]
    public class Id {
        
        private string timeStampField;
        
        private string requesteridField;
        
        private string databaseField;
        
        private int setupVsField;
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string timeStamp {
            get {
                return this.timeStampField;
            }
            set {
                this.timeStampField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute("requester-id", IsNullable=true)]
        public string requesterid {
            get {
                return this.requesteridField;
            }
            set {
                this.requesteridField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string database {
            get {
                return this.databaseField;
            }
            set {
                this.databaseField = value;
            }
        }
        
        public int SetupVs {
            get {
                return this.setupVsField;
            }
            set {
                this.setupVsField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/compass")]
    public class Alarm {
        
        private string timeStampField;
        
        private MeasHeader measHeaderField;
        
        private AlarmSetEnum alarmFlagField;
        
        private AlarmKindEnum alarmKindField;
        
        private PlantAlarmEnum plantAlarmField;
        
        private SystemAlarmEnum cmmSystemAlarmField;
        
        private string messageField;
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string timeStamp {
            get {
                return this.timeStampField;
            }
            set {
                this.timeStampField = value;
            }
        }
        
        public MeasHeader measHeader {
            get {
                return this.measHeaderField;
            }
            set {
                this.measHeaderField = value;
            }
        }
        
        public AlarmSetEnum alarmFlag {
            get {
                return this.alarmFlagField;
            }
            set {
                this.alarmFlagField = value;
            }
        }
        
        public AlarmKindEnum alarmKind {
            get {
                return this.alarmKindField;
            }
            set {
                this.alarmKindField = value;
            }
        }
        
        public PlantAlarmEnum plantAlarm {
            get {
                return this.plantAlarmField;
            }
            set {
                this.plantAlarmField = value;
            }
        }
        
        public SystemAlarmEnum cmmSystemAlarm {
            get {
                return this.cmmSystemAlarmField;
            }
            set {
                this.cmmSystemAlarmField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string message {
            get {
                return this.messageField;
            }
            set {
                this.messageField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/compass")]
    public class MeasHeader {
        
        private string nodeKeyField;
        
        private MeasKindEnum kindField;
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string nodeKey {
            get {
                return this.nodeKeyField;
            }
            set {
                this.nodeKeyField = value;
            }
        }
        
        public MeasKindEnum kind {
            get {
                return this.kindField;
            }
            set {
                this.kindField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/compass")]
    public class SegData {
        
        private string timeStampField;
        
        private MeasHeader measHeaderField;
        
        private float speedField;
        
        private RotationDirection directionField;
        
        private float[][] valuesField;
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string TimeStamp {
            get {
                return this.timeStampField;
            }
            set {
                this.timeStampField = value;
            }
        }
        
        public MeasHeader MeasHeader {
            get {
                return this.measHeaderField;
            }
            set {
                this.measHeaderField = value;
            }
        }
        
        public float Speed {
            get {
                return this.speedField;
            }
            set {
                this.speedField = value;
            }
        }
        
        public RotationDirection Direction {
            get {
                return this.directionField;
            }
            set {
                this.directionField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public float[][] Values {
            get {
                return this.valuesField;
            }
            set {
                this.valuesField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/compass")]
    public class ArrayData {
        
        private string timeStampField;
        
        private MeasHeader measHeaderField;
        
        private float speedField;
        
        private float[] valuesField;
        
        private float[] values2Field;
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string timeStamp {
            get {
                return this.timeStampField;
            }
            set {
                this.timeStampField = value;
            }
        }
        
        public MeasHeader measHeader {
            get {
                return this.measHeaderField;
            }
            set {
                this.measHeaderField = value;
            }
        }
        
        public float speed {
            get {
                return this.speedField;
            }
            set {
                this.speedField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public float[] values {
            get {
                return this.valuesField;
            }
            set {
                this.valuesField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public float[] values2 {
            get {
                return this.values2Field;
            }
            set {
                this.values2Field = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/compass")]
    public class ScalarData {
        
        private string timeStampField;
        
        private MeasHeader measHeaderField;
        
        private float valueField;
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string timeStamp {
            get {
                return this.timeStampField;
            }
            set {
                this.timeStampField = value;
            }
        }
        
        public MeasHeader measHeader {
            get {
                return this.measHeaderField;
            }
            set {
                this.measHeaderField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute("val")]
        public float Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
        
        /// <summary>Name the CMM code uses for Value; not on the wire.</summary>
        [System.Xml.Serialization.SoapIgnoreAttribute()]
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public float val {
            get {
                return this.Value;
            }
            set {
                this.Value = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/compass")]
    public class MoDCommand {
        
        private double timeStampField;
        
        private string commandField;
        
        public double timeStamp {
            get {
                return this.timeStampField;
            }
            set {
                this.timeStampField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string command {
            get {
                return this.commandField;
            }
            set {
                this.commandField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/compass")]
    public class ClearState {
        
        private string timeStampField;
        
        private MeasHeader measHeaderField;
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string timeStamp {
            get {
                return this.timeStampField;
            }
            set {
                this.timeStampField = value;
            }
        }
        
        public MeasHeader measHeader {
            get {
                return this.measHeaderField;
            }
            set {
                this.measHeaderField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/compass")]
    public class ErrReturn {
        
        private int indexField;
        
        private errEnum errorField;
        
        [System.Xml.Serialization.SoapElementAttribute("inx")]
        public int Index {
            get {
                return this.indexField;
            }
            set {
                this.indexField = value;
            }
        }
        
        /// <summary>Name the CMM code uses for Index; not on the wire.</summary>
        [System.Xml.Serialization.SoapIgnoreAttribute()]
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int inx {
            get {
                return this.Index;
            }
            set {
                this.Index = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute("err")]
        public errEnum Error {
            get {
                return this.errorField;
            }
            set {
                this.errorField = value;
            }
        }
        
        /// <summary>Name the CMM code uses for Error; not on the wire.</summary>
        [System.Xml.Serialization.SoapIgnoreAttribute()]
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public errEnum err {
            get {
                return this.Error;
            }
            set {
                this.Error = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute("Vs", Namespace="http://norsavex.com/compass")]
    public class SetupVariable {
        
        private SetupNodeType nodeTypeField;
        
        private int setupIdField;
        
        private int setupVsField;
        
        [System.Xml.Serialization.SoapElementAttribute("snt")]
        public SetupNodeType NodeType {
            get {
                return this.nodeTypeField;
            }
            set {
                this.nodeTypeField = value;
            }
        }
        
        /// <summary>Name the CMM code uses for NodeType; not on the wire.</summary>
        [System.Xml.Serialization.SoapIgnoreAttribute()]
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public SetupNodeType snt {
            get {
                return this.NodeType;
            }
            set {
                this.NodeType = value;
            }
        }
        
        public int SetupId {
            get {
                return this.setupIdField;
            }
            set {
                this.setupIdField = value;
            }
        }
        
        public int SetupVs {
            get {
                return this.setupVsField;
            }
            set {
                this.setupVsField = value;
            }
        }
    }
	
}
