namespace NorsaVex.Compass.WebServiceDef.UserService {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.34209")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="BasicHttpBinding_IUserService", Namespace="http://tempuri.org/")]
    public class UserServer : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback LoginOperationCompleted;
        
        private System.Threading.SendOrPostCallback KeepAliveOperationCompleted;
        
        private System.Threading.SendOrPostCallback MoDRequestOperationCompleted;
        
        private System.Threading.SendOrPostCallback LockUsersOperationCompleted;
        
        private System.Threading.SendOrPostCallback UnlockUsersOperationCompleted;
        
        private System.Threading.SendOrPostCallback ReleaseAllOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetUsersOperationCompleted;
        
        private System.Threading.SendOrPostCallback SaveUsersOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetCMMConfigOperationCompleted;
        
        private System.Threading.SendOrPostCallback SaveCMMConfigOperationCompleted;
        
        private System.Threading.SendOrPostCallback DeleteCMMConfigOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetSetupLogOperationCompleted;
        
        private System.Threading.SendOrPostCallback AppendSetupLogOperationCompleted;
        
        private System.Threading.SendOrPostCallback LockSetupLogOperationCompleted;
        
        private System.Threading.SendOrPostCallback UnLockSetupLogOperationCompleted;
        
        private System.Threading.SendOrPostCallback CopyPreferenceSetOperationCompleted;
        
        private System.Threading.SendOrPostCallback DeletePreferenceSetOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetPreferenceOperationCompleted;
        
        private System.Threading.SendOrPostCallback SavePreferenceOperationCompleted;
        
        private System.Threading.SendOrPostCallback DeletePreferenceOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetAllDbNamesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetDBPasswordOperationCompleted;
        
        private System.Threading.SendOrPostCallback SaveDBPasswordOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        /// <remarks/>
        public UserServer() {
            this.Url = "http://localhost/cgi-bin/compass_ie/3.6/userServer";
            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        /// <remarks/>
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
        
        /// <remarks/>
        public new bool UseDefaultCredentials {
            get {
                return base.UseDefaultCredentials;
            }
            set {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        /// <remarks/>
        public event LoginCompletedEventHandler LoginCompleted;
        
        /// <remarks/>
        public event KeepAliveCompletedEventHandler KeepAliveCompleted;
        
        /// <remarks/>
        public event MoDRequestCompletedEventHandler MoDRequestCompleted;
        
        /// <remarks/>
        public event LockUsersCompletedEventHandler LockUsersCompleted;
        
        /// <remarks/>
        public event UnlockUsersCompletedEventHandler UnlockUsersCompleted;
        
        /// <remarks/>
        public event ReleaseAllCompletedEventHandler ReleaseAllCompleted;
        
        /// <remarks/>
        public event GetUsersCompletedEventHandler GetUsersCompleted;
        
        /// <remarks/>
        public event SaveUsersCompletedEventHandler SaveUsersCompleted;
        
        /// <remarks/>
        public event GetCMMConfigCompletedEventHandler GetCMMConfigCompleted;
        
        /// <remarks/>
        public event SaveCMMConfigCompletedEventHandler SaveCMMConfigCompleted;
        
        /// <remarks/>
        public event DeleteCMMConfigCompletedEventHandler DeleteCMMConfigCompleted;
        
        /// <remarks/>
        public event GetSetupLogCompletedEventHandler GetSetupLogCompleted;
        
        /// <remarks/>
        public event AppendSetupLogCompletedEventHandler AppendSetupLogCompleted;
        
        /// <remarks/>
        public event LockSetupLogCompletedEventHandler LockSetupLogCompleted;
        
        /// <remarks/>
        public event UnLockSetupLogCompletedEventHandler UnLockSetupLogCompleted;
        
        /// <remarks/>
        public event CopyPreferenceSetCompletedEventHandler CopyPreferenceSetCompleted;
        
        /// <remarks/>
        public event DeletePreferenceSetCompletedEventHandler DeletePreferenceSetCompleted;
        
        /// <remarks/>
        public event GetPreferenceCompletedEventHandler GetPreferenceCompleted;
        
        /// <remarks/>
        public event SavePreferenceCompletedEventHandler SavePreferenceCompleted;
        
        /// <remarks/>
        public event DeletePreferenceCompletedEventHandler DeletePreferenceCompleted;
        
        /// <remarks/>
        public event GetAllDbNamesCompletedEventHandler GetAllDbNamesCompleted;
        
        /// <remarks/>
        public event GetDBPasswordCompletedEventHandler GetDBPasswordCompleted;
        
        /// <remarks/>
        public event SaveDBPasswordCompletedEventHandler SaveDBPasswordCompleted;
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://norsavex.com/user/IUserService/Login", RequestNamespace="http://norsavex.com/user", ResponseNamespace="http://norsavex.com/user")]
        [return: System.Xml.Serialization.SoapElementAttribute("token-handle")]
        public int Login(string clientId, [System.Xml.Serialization.SoapElementAttribute("UMD-msg")] out UMDMessages UMDmsg) {
            object[] results = this.Invoke("Login", new object[] {
                        clientId});
            UMDmsg = ((UMDMessages)(results[1]));
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginLogin(string clientId, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("Login", new object[] {
                        clientId}, callback, asyncState);
        }
        
        /// <remarks/>
        public int EndLogin(System.IAsyncResult asyncResult, out UMDMessages UMDmsg) {
            object[] results = this.EndInvoke(asyncResult);
            UMDmsg = ((UMDMessages)(results[1]));
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public void LoginAsync(string clientId) {
            this.LoginAsync(clientId, null);
        }
        
        /// <remarks/>
        public void LoginAsync(string clientId, object userState) {
            if ((this.LoginOperationCompleted == null)) {
                this.LoginOperationCompleted = new System.Threading.SendOrPostCallback(this.OnLoginOperationCompleted);
            }
            this.InvokeAsync("Login", new object[] {
                        clientId}, this.LoginOperationCompleted, userState);
        }
        
        private void OnLoginOperationCompleted(object arg) {
            if ((this.LoginCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.LoginCompleted(this, new LoginCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://norsavex.com/user/IUserService/KeepAlive", RequestNamespace="http://norsavex.com/user", ResponseNamespace="http://norsavex.com/user")]
        [return: System.Xml.Serialization.SoapElementAttribute("token-handle")]
        public int KeepAlive(string clientId, int sequence, [System.Xml.Serialization.SoapElementAttribute("UMD-msg")] out UMDMessages UMDmsg) {
            object[] results = this.Invoke("KeepAlive", new object[] {
                        clientId,
                        sequence});
            UMDmsg = ((UMDMessages)(results[1]));
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginKeepAlive(string clientId, int sequence, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("KeepAlive", new object[] {
                        clientId,
                        sequence}, callback, asyncState);
        }
        
        /// <remarks/>
        public int EndKeepAlive(System.IAsyncResult asyncResult, out UMDMessages UMDmsg) {
            object[] results = this.EndInvoke(asyncResult);
            UMDmsg = ((UMDMessages)(results[1]));
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public void KeepAliveAsync(string clientId, int sequence) {
            this.KeepAliveAsync(clientId, sequence, null);
        }
        
        /// <remarks/>
        public void KeepAliveAsync(string clientId, int sequence, object userState) {
            if ((this.KeepAliveOperationCompleted == null)) {
                this.KeepAliveOperationCompleted = new System.Threading.SendOrPostCallback(this.OnKeepAliveOperationCompleted);
            }
            this.InvokeAsync("KeepAlive", new object[] {
                        clientId,
                        sequence}, this.KeepAliveOperationCompleted, userState);
        }
        
        private void OnKeepAliveOperationCompleted(object arg) {
            if ((this.KeepAliveCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.KeepAliveCompleted(this, new KeepAliveCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://norsavex.com/user/IUserService/MoDRequest", RequestNamespace="http://norsavex.com/user", ResponseNamespace="http://norsavex.com/user")]
        [return: System.Xml.Serialization.SoapElementAttribute("response")]
        public MoDResponse MoDRequest(string clientId, string[] requests) {
            object[] results = this.Invoke("MoDRequest", new object[] {
                        clientId,
                        requests});
            return ((MoDResponse)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginMoDRequest(string clientId, string[] requests, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("MoDRequest", new object[] {
                        clientId,
                        requests}, callback, asyncState);
        }
        
        /// <remarks/>
        public MoDResponse EndMoDRequest(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((MoDResponse)(results[0]));
        }
        
        /// <remarks/>
        public void MoDRequestAsync(string clientId, string[] requests) {
            this.MoDRequestAsync(clientId, requests, null);
        }
        
        /// <remarks/>
        public void MoDRequestAsync(string clientId, string[] requests, object userState) {
            if ((this.MoDRequestOperationCompleted == null)) {
                this.MoDRequestOperationCompleted = new System.Threading.SendOrPostCallback(this.OnMoDRequestOperationCompleted);
            }
            this.InvokeAsync("MoDRequest", new object[] {
                        clientId,
                        requests}, this.MoDRequestOperationCompleted, userState);
        }
        
        private void OnMoDRequestOperationCompleted(object arg) {
            if ((this.MoDRequestCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.MoDRequestCompleted(this, new MoDRequestCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://norsavex.com/user/IUserService/LockUsers", RequestNamespace="http://norsavex.com/user", ResponseNamespace="http://norsavex.com/user")]
        [return: System.Xml.Serialization.SoapElementAttribute("token-handle")]
        public int LockUsers(string clientId, [System.Xml.Serialization.SoapElementAttribute("UMD-msg")] out UMDMessages UMDmsg) {
            object[] results = this.Invoke("LockUsers", new object[] {
                        clientId});
            UMDmsg = ((UMDMessages)(results[1]));
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginLockUsers(string clientId, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("LockUsers", new object[] {
                        clientId}, callback, asyncState);
        }
        
        /// <remarks/>
        public int EndLockUsers(System.IAsyncResult asyncResult, out UMDMessages UMDmsg) {
            object[] results = this.EndInvoke(asyncResult);
            UMDmsg = ((UMDMessages)(results[1]));
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public void LockUsersAsync(string clientId) {
            this.LockUsersAsync(clientId, null);
        }
        
        /// <remarks/>
        public void LockUsersAsync(string clientId, object userState) {
            if ((this.LockUsersOperationCompleted == null)) {
                this.LockUsersOperationCompleted = new System.Threading.SendOrPostCallback(this.OnLockUsersOperationCompleted);
            }
            this.InvokeAsync("LockUsers", new object[] {
                        clientId}, this.LockUsersOperationCompleted, userState);
        }
        
        private void OnLockUsersOperationCompleted(object arg) {
            if ((this.LockUsersCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.LockUsersCompleted(this, new LockUsersCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://norsavex.com/user/IUserService/UnlockUsers", RequestNamespace="http://norsavex.com/user", ResponseNamespace="http://norsavex.com/user")]
        [return: System.Xml.Serialization.SoapElementAttribute("token-handle")]
        public int UnlockUsers(string clientId, int oldHandle, [System.Xml.Serialization.SoapElementAttribute("UMD-msg")] out UMDMessages UMDmsg) {
            object[] results = this.Invoke("UnlockUsers", new object[] {
                        clientId,
                        oldHandle});
            UMDmsg = ((UMDMessages)(results[1]));
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginUnlockUsers(string clientId, int oldHandle, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("UnlockUsers", new object[] {
                        clientId,
                        oldHandle}, callback, asyncState);
        }
        
        /// <remarks/>
        public int EndUnlockUsers(System.IAsyncResult asyncResult, out UMDMessages UMDmsg) {
            object[] results = this.EndInvoke(asyncResult);
            UMDmsg = ((UMDMessages)(results[1]));
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public void UnlockUsersAsync(string clientId, int oldHandle) {
            this.UnlockUsersAsync(clientId, oldHandle, null);
        }
        
        /// <remarks/>
        public void UnlockUsersAsync(string clientId, int oldHandle, object userState) {
            if ((this.UnlockUsersOperationCompleted == null)) {
                this.UnlockUsersOperationCompleted = new System.Threading.SendOrPostCallback(this.OnUnlockUsersOperationCompleted);
            }
            this.InvokeAsync("UnlockUsers", new object[] {
                        clientId,
                        oldHandle}, this.UnlockUsersOperationCompleted, userState);
        }
        
        private void OnUnlockUsersOperationCompleted(object arg) {
            if ((this.UnlockUsersCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.UnlockUsersCompleted(this, new UnlockUsersCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://norsavex.com/user/IUserService/ReleaseAll", RequestNamespace="http://norsavex.com/user", ResponseNamespace="http://norsavex.com/user")]
        [return: System.Xml.Serialization.SoapElementAttribute("token-handle")]
        public int ReleaseAll(string clientId, [System.Xml.Serialization.SoapElementAttribute("UMD-msg")] out UMDMessages UMDmsg) {
            object[] results = this.Invoke("ReleaseAll", new object[] {
                        clientId});
            UMDmsg = ((UMDMessages)(results[1]));
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginReleaseAll(string clientId, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ReleaseAll", new object[] {
                        clientId}, callback, asyncState);
        }
        
        /// <remarks/>
        public int EndReleaseAll(System.IAsyncResult asyncResult, out UMDMessages UMDmsg) {
            object[] results = this.EndInvoke(asyncResult);
            UMDmsg = ((UMDMessages)(results[1]));
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public void ReleaseAllAsync(string clientId) {
            this.ReleaseAllAsync(clientId, null);
        }
        
        /// <remarks/>
        public void ReleaseAllAsync(string clientId, object userState) {
            if ((this.ReleaseAllOperationCompleted == null)) {
                this.ReleaseAllOperationCompleted = new System.Threading.SendOrPostCallback(this.OnReleaseAllOperationCompleted);
            }
            this.InvokeAsync("ReleaseAll", new object[] {
                        clientId}, this.ReleaseAllOperationCompleted, userState);
        }
        
        private void OnReleaseAllOperationCompleted(object arg) {
            if ((this.ReleaseAllCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ReleaseAllCompleted(this, new ReleaseAllCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://norsavex.com/user/IUserService/GetUsers", RequestNamespace="http://norsavex.com/user", ResponseNamespace="http://norsavex.com/user")]
        [return: System.Xml.Serialization.SoapElementAttribute("userInfo")]
        public string GetUsers() {
            object[] results = this.Invoke("GetUsers", new object[0]);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetUsers(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetUsers", new object[0], callback, asyncState);
        }
        
        /// <remarks/>
        public string EndGetUsers(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void GetUsersAsync() {
            this.GetUsersAsync(null);
        }
        
        /// <remarks/>
        public void GetUsersAsync(object userState) {
            if ((this.GetUsersOperationCompleted == null)) {
                this.GetUsersOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetUsersOperationCompleted);
            }
            this.InvokeAsync("GetUsers", new object[0], this.GetUsersOperationCompleted, userState);
        }
        
        private void OnGetUsersOperationCompleted(object arg) {
            if ((this.GetUsersCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetUsersCompleted(this, new GetUsersCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://norsavex.com/user/IUserService/SaveUsers", RequestNamespace="http://norsavex.com/user", ResponseNamespace="http://norsavex.com/user")]
        [return: System.Xml.Serialization.SoapElementAttribute("handle")]
        public int SaveUsers(string userInfo) {
            object[] results = this.Invoke("SaveUsers", new object[] {
                        userInfo});
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginSaveUsers(string userInfo, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SaveUsers", new object[] {
                        userInfo}, callback, asyncState);
        }
        
        /// <remarks/>
        public int EndSaveUsers(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public void SaveUsersAsync(string userInfo) {
            this.SaveUsersAsync(userInfo, null);
        }
        
        /// <remarks/>
        public void SaveUsersAsync(string userInfo, object userState) {
            if ((this.SaveUsersOperationCompleted == null)) {
                this.SaveUsersOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSaveUsersOperationCompleted);
            }
            this.InvokeAsync("SaveUsers", new object[] {
                        userInfo}, this.SaveUsersOperationCompleted, userState);
        }
        
        private void OnSaveUsersOperationCompleted(object arg) {
            if ((this.SaveUsersCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SaveUsersCompleted(this, new SaveUsersCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://norsavex.com/user/IUserService/GetCMMConfig", RequestNamespace="http://norsavex.com/user", ResponseNamespace="http://norsavex.com/user")]
        [return: System.Xml.Serialization.SoapElementAttribute("CMMConfig")]
        public string GetCMMConfig(string databasename, string filename) {
            object[] results = this.Invoke("GetCMMConfig", new object[] {
                        databasename,
                        filename});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetCMMConfig(string databasename, string filename, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetCMMConfig", new object[] {
                        databasename,
                        filename}, callback, asyncState);
        }
        
        /// <remarks/>
        public string EndGetCMMConfig(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void GetCMMConfigAsync(string databasename, string filename) {
            this.GetCMMConfigAsync(databasename, filename, null);
        }
        
        /// <remarks/>
        public void GetCMMConfigAsync(string databasename, string filename, object userState) {
            if ((this.GetCMMConfigOperationCompleted == null)) {
                this.GetCMMConfigOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetCMMConfigOperationCompleted);
            }
            this.InvokeAsync("GetCMMConfig", new object[] {
                        databasename,
                        filename}, this.GetCMMConfigOperationCompleted, userState);
        }
        
        private void OnGetCMMConfigOperationCompleted(object arg) {
            if ((this.GetCMMConfigCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetCMMConfigCompleted(this, new GetCMMConfigCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://norsavex.com/user/IUserService/SaveCMMConfig", RequestNamespace="http://norsavex.com/user", ResponseNamespace="http://norsavex.com/user")]
        [return: System.Xml.Serialization.SoapElementAttribute("handle")]
        public int SaveCMMConfig(string databasename, string filename, string CMMConfig) {
            object[] results = this.Invoke("SaveCMMConfig", new object[] {
                        databasename,
                        filename,
                        CMMConfig});
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginSaveCMMConfig(string databasename, string filename, string CMMConfig, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SaveCMMConfig", new object[] {
                        databasename,
                        filename,
                        CMMConfig}, callback, asyncState);
        }
        
        /// <remarks/>
        public int EndSaveCMMConfig(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public void SaveCMMConfigAsync(string databasename, string filename, string CMMConfig) {
            this.SaveCMMConfigAsync(databasename, filename, CMMConfig, null);
        }
        
        /// <remarks/>
        public void SaveCMMConfigAsync(string databasename, string filename, string CMMConfig, object userState) {
            if ((this.SaveCMMConfigOperationCompleted == null)) {
                this.SaveCMMConfigOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSaveCMMConfigOperationCompleted);
            }
            this.InvokeAsync("SaveCMMConfig", new object[] {
                        databasename,
                        filename,
                        CMMConfig}, this.SaveCMMConfigOperationCompleted, userState);
        }
        
        private void OnSaveCMMConfigOperationCompleted(object arg) {
            if ((this.SaveCMMConfigCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SaveCMMConfigCompleted(this, new SaveCMMConfigCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://norsavex.com/user/IUserService/DeleteCMMConfig", RequestNamespace="http://norsavex.com/user", ResponseNamespace="http://norsavex.com/user")]
        [return: System.Xml.Serialization.SoapElementAttribute("out")]
        public int DeleteCMMConfig(string databasename, string filename) {
            object[] results = this.Invoke("DeleteCMMConfig", new object[] {
                        databasename,
                        filename});
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginDeleteCMMConfig(string databasename, string filename, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("DeleteCMMConfig", new object[] {
                        databasename,
                        filename}, callback, asyncState);
        }
        
        /// <remarks/>
        public int EndDeleteCMMConfig(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public void DeleteCMMConfigAsync(string databasename, string filename) {
            this.DeleteCMMConfigAsync(databasename, filename, null);
        }
        
        /// <remarks/>
        public void DeleteCMMConfigAsync(string databasename, string filename, object userState) {
            if ((this.DeleteCMMConfigOperationCompleted == null)) {
                this.DeleteCMMConfigOperationCompleted = new System.Threading.SendOrPostCallback(this.OnDeleteCMMConfigOperationCompleted);
            }
            this.InvokeAsync("DeleteCMMConfig", new object[] {
                        databasename,
                        filename}, this.DeleteCMMConfigOperationCompleted, userState);
        }
        
        private void OnDeleteCMMConfigOperationCompleted(object arg) {
            if ((this.DeleteCMMConfigCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.DeleteCMMConfigCompleted(this, new DeleteCMMConfigCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://norsavex.com/user/IUserService/GetSetupLog", RequestNamespace="http://norsavex.com/user", ResponseNamespace="http://norsavex.com/user")]
        [return: System.Xml.Serialization.SoapElementAttribute("SetupLog")]
        public string GetSetupLog(string clientId) {
            object[] results = this.Invoke("GetSetupLog", new object[] {
                        clientId});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetSetupLog(string clientId, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetSetupLog", new object[] {
                        clientId}, callback, asyncState);
        }
        
        /// <remarks/>
        public string EndGetSetupLog(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void GetSetupLogAsync(string clientId) {
            this.GetSetupLogAsync(clientId, null);
        }
        
        /// <remarks/>
        public void GetSetupLogAsync(string clientId, object userState) {
            if ((this.GetSetupLogOperationCompleted == null)) {
                this.GetSetupLogOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetSetupLogOperationCompleted);
            }
            this.InvokeAsync("GetSetupLog", new object[] {
                        clientId}, this.GetSetupLogOperationCompleted, userState);
        }
        
        private void OnGetSetupLogOperationCompleted(object arg) {
            if ((this.GetSetupLogCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetSetupLogCompleted(this, new GetSetupLogCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://norsavex.com/user/IUserService/AppendSetupLog", RequestNamespace="http://norsavex.com/user", ResponseNamespace="http://norsavex.com/user")]
        [return: System.Xml.Serialization.SoapElementAttribute("handle")]
        public int AppendSetupLog(string clientId, string SetupLog) {
            object[] results = this.Invoke("AppendSetupLog", new object[] {
                        clientId,
                        SetupLog});
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginAppendSetupLog(string clientId, string SetupLog, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("AppendSetupLog", new object[] {
                        clientId,
                        SetupLog}, callback, asyncState);
        }
        
        /// <remarks/>
        public int EndAppendSetupLog(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public void AppendSetupLogAsync(string clientId, string SetupLog) {
            this.AppendSetupLogAsync(clientId, SetupLog, null);
        }
        
        /// <remarks/>
        public void AppendSetupLogAsync(string clientId, string SetupLog, object userState) {
            if ((this.AppendSetupLogOperationCompleted == null)) {
                this.AppendSetupLogOperationCompleted = new System.Threading.SendOrPostCallback(this.OnAppendSetupLogOperationCompleted);
            }
            this.InvokeAsync("AppendSetupLog", new object[] {
                        clientId,
                        SetupLog}, this.AppendSetupLogOperationCompleted, userState);
        }
        
        private void OnAppendSetupLogOperationCompleted(object arg) {
            if ((this.AppendSetupLogCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.AppendSetupLogCompleted(this, new AppendSetupLogCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://norsavex.com/user/IUserService/LockSetupLog", RequestNamespace="http://norsavex.com/user", ResponseNamespace="http://norsavex.com/user")]
        [return: System.Xml.Serialization.SoapElementAttribute("handle")]
        public int LockSetupLog(string clientId) {
            object[] results = this.Invoke("LockSetupLog", new object[] {
                        clientId});
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginLockSetupLog(string clientId, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("LockSetupLog", new object[] {
                        clientId}, callback, asyncState);
        }
        
        /// <remarks/>
        public int EndLockSetupLog(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public void LockSetupLogAsync(string clientId) {
            this.LockSetupLogAsync(clientId, null);
        }
        
        /// <remarks/>
        public void LockSetupLogAsync(string clientId, object userState) {
            if ((this.LockSetupLogOperationCompleted == null)) {
                this.LockSetupLogOperationCompleted = new System.Threading.SendOrPostCallback(this.OnLockSetupLogOperationCompleted);
            }
            this.InvokeAsync("LockSetupLog", new object[] {
                        clientId}, this.LockSetupLogOperationCompleted, userState);
        }
        
        private void OnLockSetupLogOperationCompleted(object arg) {
            if ((this.LockSetupLogCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.LockSetupLogCompleted(this, new LockSetupLogCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://norsavex.com/user/IUserService/UnLockSetupLog", RequestNamespace="http://norsavex.com/user", ResponseNamespace="http://norsavex.com/user")]
        [return: System.Xml.Serialization.SoapElementAttribute("handle")]
        public int UnLockSetupLog(string clientId) {
            object[] results = this.Invoke("UnLockSetupLog", new object[] {
                        clientId});
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginUnLockSetupLog(string clientId, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("UnLockSetupLog", new object[] {
                        clientId}, callback, asyncState);
        }
        
        /// <remarks/>
        public int EndUnLockSetupLog(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public void UnLockSetupLogAsync(string clientId) {
            this.UnLockSetupLogAsync(clientId, null);
        }
        
        /// <remarks/>
        public void UnLockSetupLogAsync(string clientId, object userState) {
            if ((this.UnLockSetupLogOperationCompleted == null)) {
                this.UnLockSetupLogOperationCompleted = new System.Threading.SendOrPostCallback(this.OnUnLockSetupLogOperationCompleted);
            }
            this.InvokeAsync("UnLockSetupLog", new object[] {
                        clientId}, this.UnLockSetupLogOperationCompleted, userState);
        }
        
        private void OnUnLockSetupLogOperationCompleted(object arg) {
            if ((this.UnLockSetupLogCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.UnLockSetupLogCompleted(this, new UnLockSetupLogCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://norsavex.com/user/IUserService/CopyPreferenceSet", RequestNamespace="http://norsavex.com/user", ResponseNamespace="http://norsavex.com/user")]
        [return: System.Xml.Serialization.SoapElementAttribute("handle")]
        public int CopyPreferenceSet(string currentUser, string from, string to) {
            object[] results = this.Invoke("CopyPreferenceSet", new object[] {
                        currentUser,
                        from,
                        to});
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginCopyPreferenceSet(string currentUser, string from, string to, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("CopyPreferenceSet", new object[] {
                        currentUser,
                        from,
                        to}, callback, asyncState);
        }
        
        /// <remarks/>
        public int EndCopyPreferenceSet(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public void CopyPreferenceSetAsync(string currentUser, string from, string to) {
            this.CopyPreferenceSetAsync(currentUser, from, to, null);
        }
        
        /// <remarks/>
        public void CopyPreferenceSetAsync(string currentUser, string from, string to, object userState) {
            if ((this.CopyPreferenceSetOperationCompleted == null)) {
                this.CopyPreferenceSetOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCopyPreferenceSetOperationCompleted);
            }
            this.InvokeAsync("CopyPreferenceSet", new object[] {
                        currentUser,
                        from,
                        to}, this.CopyPreferenceSetOperationCompleted, userState);
        }
        
        private void OnCopyPreferenceSetOperationCompleted(object arg) {
            if ((this.CopyPreferenceSetCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.CopyPreferenceSetCompleted(this, new CopyPreferenceSetCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://norsavex.com/user/IUserService/DeletePreferenceSet", RequestNamespace="http://norsavex.com/user", ResponseNamespace="http://norsavex.com/user")]
        [return: System.Xml.Serialization.SoapElementAttribute("handle")]
        public int DeletePreferenceSet(string currentUser, string user) {
            object[] results = this.Invoke("DeletePreferenceSet", new object[] {
                        currentUser,
                        user});
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginDeletePreferenceSet(string currentUser, string user, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("DeletePreferenceSet", new object[] {
                        currentUser,
                        user}, callback, asyncState);
        }
        
        /// <remarks/>
        public int EndDeletePreferenceSet(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public void DeletePreferenceSetAsync(string currentUser, string user) {
            this.DeletePreferenceSetAsync(currentUser, user, null);
        }
        
        /// <remarks/>
        public void DeletePreferenceSetAsync(string currentUser, string user, object userState) {
            if ((this.DeletePreferenceSetOperationCompleted == null)) {
                this.DeletePreferenceSetOperationCompleted = new System.Threading.SendOrPostCallback(this.OnDeletePreferenceSetOperationCompleted);
            }
            this.InvokeAsync("DeletePreferenceSet", new object[] {
                        currentUser,
                        user}, this.DeletePreferenceSetOperationCompleted, userState);
        }
        
        private void OnDeletePreferenceSetOperationCompleted(object arg) {
            if ((this.DeletePreferenceSetCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.DeletePreferenceSetCompleted(this, new DeletePreferenceSetCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://norsavex.com/user/IUserService/GetPreference", RequestNamespace="http://norsavex.com/user", ResponseNamespace="http://norsavex.com/user")]
        [return: System.Xml.Serialization.SoapElementAttribute("format")]
        public ResponseFormat GetPreference(string currentUser, string preferenceKey, out string unicodeData, out string charData) {
            object[] results = this.Invoke("GetPreference", new object[] {
                        currentUser,
                        preferenceKey});
            unicodeData = ((string)(results[1]));
            charData = ((string)(results[2]));
            return ((ResponseFormat)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetPreference(string currentUser, string preferenceKey, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetPreference", new object[] {
                        currentUser,
                        preferenceKey}, callback, asyncState);
        }
        
        /// <remarks/>
        public ResponseFormat EndGetPreference(System.IAsyncResult asyncResult, out string unicodeData, out string charData) {
            object[] results = this.EndInvoke(asyncResult);
            unicodeData = ((string)(results[1]));
            charData = ((string)(results[2]));
            return ((ResponseFormat)(results[0]));
        }
        
        /// <remarks/>
        public void GetPreferenceAsync(string currentUser, string preferenceKey) {
            this.GetPreferenceAsync(currentUser, preferenceKey, null);
        }
        
        /// <remarks/>
        public void GetPreferenceAsync(string currentUser, string preferenceKey, object userState) {
            if ((this.GetPreferenceOperationCompleted == null)) {
                this.GetPreferenceOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetPreferenceOperationCompleted);
            }
            this.InvokeAsync("GetPreference", new object[] {
                        currentUser,
                        preferenceKey}, this.GetPreferenceOperationCompleted, userState);
        }
        
        private void OnGetPreferenceOperationCompleted(object arg) {
            if ((this.GetPreferenceCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetPreferenceCompleted(this, new GetPreferenceCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://norsavex.com/user/IUserService/SavePreference", RequestNamespace="http://norsavex.com/user", ResponseNamespace="http://norsavex.com/user")]
        [return: System.Xml.Serialization.SoapElementAttribute("handle")]
        public int SavePreference(string CurrentUser, string preferenceKey, string preferenceData) {
            object[] results = this.Invoke("SavePreference", new object[] {
                        CurrentUser,
                        preferenceKey,
                        preferenceData});
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginSavePreference(string CurrentUser, string preferenceKey, string preferenceData, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SavePreference", new object[] {
                        CurrentUser,
                        preferenceKey,
                        preferenceData}, callback, asyncState);
        }
        
        /// <remarks/>
        public int EndSavePreference(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public void SavePreferenceAsync(string CurrentUser, string preferenceKey, string preferenceData) {
            this.SavePreferenceAsync(CurrentUser, preferenceKey, preferenceData, null);
        }
        
        /// <remarks/>
        public void SavePreferenceAsync(string CurrentUser, string preferenceKey, string preferenceData, object userState) {
            if ((this.SavePreferenceOperationCompleted == null)) {
                this.SavePreferenceOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSavePreferenceOperationCompleted);
            }
            this.InvokeAsync("SavePreference", new object[] {
                        CurrentUser,
                        preferenceKey,
                        preferenceData}, this.SavePreferenceOperationCompleted, userState);
        }
        
        private void OnSavePreferenceOperationCompleted(object arg) {
            if ((this.SavePreferenceCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SavePreferenceCompleted(this, new SavePreferenceCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://norsavex.com/user/IUserService/DeletePreference", RequestNamespace="http://norsavex.com/user", ResponseNamespace="http://norsavex.com/user")]
        [return: System.Xml.Serialization.SoapElementAttribute("handle")]
        public int DeletePreference(string CurrentUser, string preferenceKey) {
            object[] results = this.Invoke("DeletePreference", new object[] {
                        CurrentUser,
                        preferenceKey});
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginDeletePreference(string CurrentUser, string preferenceKey, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("DeletePreference", new object[] {
                        CurrentUser,
                        preferenceKey}, callback, asyncState);
        }
        
        /// <remarks/>
        public int EndDeletePreference(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public void DeletePreferenceAsync(string CurrentUser, string preferenceKey) {
            this.DeletePreferenceAsync(CurrentUser, preferenceKey, null);
        }
        
        /// <remarks/>
        public void DeletePreferenceAsync(string CurrentUser, string preferenceKey, object userState) {
            if ((this.DeletePreferenceOperationCompleted == null)) {
                this.DeletePreferenceOperationCompleted = new System.Threading.SendOrPostCallback(this.OnDeletePreferenceOperationCompleted);
            }
            this.InvokeAsync("DeletePreference", new object[] {
                        CurrentUser,
                        preferenceKey}, this.DeletePreferenceOperationCompleted, userState);
        }
        
        private void OnDeletePreferenceOperationCompleted(object arg) {
            if ((this.DeletePreferenceCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.DeletePreferenceCompleted(this, new DeletePreferenceCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://norsavex.com/user/IUserService/GetAllDbNames", RequestNamespace="http://norsavex.com/user", ResponseNamespace="http://norsavex.com/user")]
        [return: System.Xml.Serialization.SoapElementAttribute("DbNames")]
        public string[] GetAllDbNames() {
            object[] results = this.Invoke("GetAllDbNames", new object[0]);
            return ((string[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetAllDbNames(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetAllDbNames", new object[0], callback, asyncState);
        }
        
        /// <remarks/>
        public string[] EndGetAllDbNames(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string[])(results[0]));
        }
        
        /// <remarks/>
        public void GetAllDbNamesAsync() {
            this.GetAllDbNamesAsync(null);
        }
        
        /// <remarks/>
        public void GetAllDbNamesAsync(object userState) {
            if ((this.GetAllDbNamesOperationCompleted == null)) {
                this.GetAllDbNamesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetAllDbNamesOperationCompleted);
            }
            this.InvokeAsync("GetAllDbNames", new object[0], this.GetAllDbNamesOperationCompleted, userState);
        }
        
        private void OnGetAllDbNamesOperationCompleted(object arg) {
            if ((this.GetAllDbNamesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetAllDbNamesCompleted(this, new GetAllDbNamesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://norsavex.com/user/IUserService/GetDBPassword", RequestNamespace="http://norsavex.com/user", ResponseNamespace="http://norsavex.com/user")]
        [return: System.Xml.Serialization.SoapElementAttribute("privilege")]
        public int GetDBPassword(string database, string user, [System.Xml.Serialization.SoapElementAttribute(DataType="hexBinary")] out byte[] password) {
            object[] results = this.Invoke("GetDBPassword", new object[] {
                        database,
                        user});
            password = ((byte[])(results[1]));
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetDBPassword(string database, string user, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetDBPassword", new object[] {
                        database,
                        user}, callback, asyncState);
        }
        
        /// <remarks/>
        public int EndGetDBPassword(System.IAsyncResult asyncResult, out byte[] password) {
            object[] results = this.EndInvoke(asyncResult);
            password = ((byte[])(results[1]));
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public void GetDBPasswordAsync(string database, string user) {
            this.GetDBPasswordAsync(database, user, null);
        }
        
        /// <remarks/>
        public void GetDBPasswordAsync(string database, string user, object userState) {
            if ((this.GetDBPasswordOperationCompleted == null)) {
                this.GetDBPasswordOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetDBPasswordOperationCompleted);
            }
            this.InvokeAsync("GetDBPassword", new object[] {
                        database,
                        user}, this.GetDBPasswordOperationCompleted, userState);
        }
        
        private void OnGetDBPasswordOperationCompleted(object arg) {
            if ((this.GetDBPasswordCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetDBPasswordCompleted(this, new GetDBPasswordCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://norsavex.com/user/IUserService/SaveDBPassword", RequestNamespace="http://norsavex.com/user", ResponseNamespace="http://norsavex.com/user")]
        [return: System.Xml.Serialization.SoapElementAttribute("errCode")]
        public int SaveDBPassword(string database, string user, [System.Xml.Serialization.SoapElementAttribute(DataType="hexBinary")] byte[] password) {
            object[] results = this.Invoke("SaveDBPassword", new object[] {
                        database,
                        user,
                        password});
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginSaveDBPassword(string database, string user, byte[] password, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SaveDBPassword", new object[] {
                        database,
                        user,
                        password}, callback, asyncState);
        }
        
        /// <remarks/>
        public int EndSaveDBPassword(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public void SaveDBPasswordAsync(string database, string user, byte[] password) {
            this.SaveDBPasswordAsync(database, user, password, null);
        }
        
        /// <remarks/>
        public void SaveDBPasswordAsync(string database, string user, byte[] password, object userState) {
            if ((this.SaveDBPasswordOperationCompleted == null)) {
                this.SaveDBPasswordOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSaveDBPasswordOperationCompleted);
            }
            this.InvokeAsync("SaveDBPassword", new object[] {
                        database,
                        user,
                        password}, this.SaveDBPasswordOperationCompleted, userState);
        }
        
        private void OnSaveDBPasswordOperationCompleted(object arg) {
            if ((this.SaveDBPasswordCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SaveDBPasswordCompleted(this, new SaveDBPasswordCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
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
}
