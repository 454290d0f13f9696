#pragma warning disable 1591
namespace NorsaVex.Compass.Setup.CompassSimulator {
    using System;
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.ComponentModel;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.6.1038.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="BasicHttpEndpoint", Namespace="http://tempuri.org/")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VC6000Setup))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(MachineStateCell))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ChannelSetupData))]
    public class SetupServer : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback GetMeasExtensionOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetOrgOperationCompleted;
        
        private System.Threading.SendOrPostCallback SaveOrgOperationCompleted;
        
        private System.Threading.SendOrPostCallback SaveChannelListOperationCompleted;
        
        private System.Threading.SendOrPostCallback CleanupFilesOperationCompleted;
        
        private System.Threading.SendOrPostCallback LoadChannelOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetMachinestateDefinitionsOperationCompleted;
        
        private System.Threading.SendOrPostCallback SaveMachineStateDefinitionsOperationCompleted;
        
        private System.Threading.SendOrPostCallback SaveChannelOperationCompleted;
        
        private System.Threading.SendOrPostCallback LoadMachineStateOperationCompleted;
        
        private System.Threading.SendOrPostCallback SaveMachineStateOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetSMMChannelListOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetMachineChannelListOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetVIMChannelListOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetImexChannelListOperationCompleted;
        
        private System.Threading.SendOrPostCallback SaveRackInfoOperationCompleted;
        
        private System.Threading.SendOrPostCallback DeleteRackInfoOperationCompleted;
        
        private System.Threading.SendOrPostCallback LoadRackInfoOperationCompleted;
        
        private System.Threading.SendOrPostCallback SaveCMMInfoOperationCompleted;
        
        private System.Threading.SendOrPostCallback DeleteCMMInfoOperationCompleted;
        
        private System.Threading.SendOrPostCallback LoadCMMInfoOperationCompleted;
        
        private System.Threading.SendOrPostCallback LoadPlantTreeOperationCompleted;
        
        private System.Threading.SendOrPostCallback SavePlantTreeOperationCompleted;
        
        private System.Threading.SendOrPostCallback RemoveDatabaseOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetDatabaseListFromServerOperationCompleted;
        
        private System.Threading.SendOrPostCallback StartSaveOperationCompleted;
        
        private System.Threading.SendOrPostCallback EndSaveOperationCompleted;
        
        private System.Threading.SendOrPostCallback LoadGenericParametersOperationCompleted;
        
        private System.Threading.SendOrPostCallback SaveGenericParametersOperationCompleted;
        
        private System.Threading.SendOrPostCallback SaveVIMInfoOperationCompleted;
        
        private System.Threading.SendOrPostCallback LoadVIMInfoOperationCompleted;
        
        private System.Threading.SendOrPostCallback SaveImexInfoOperationCompleted;
        
        private System.Threading.SendOrPostCallback LoadImexInfoOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        /// <remarks/>
        public SetupServer() {
            this.SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12;
            this.Url = global::NorsaVex.Compass.Setup.Properties.Settings.Default.SetupInterface_CompassSimulator_SetupServer;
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
        
        /// <remarks/>
        public event GetMeasExtensionCompletedEventHandler GetMeasExtensionCompleted;
        
        /// <remarks/>
        public event GetOrgCompletedEventHandler GetOrgCompleted;
        
        /// <remarks/>
        public event SaveOrgCompletedEventHandler SaveOrgCompleted;
        
        /// <remarks/>
        public event SaveChannelListCompletedEventHandler SaveChannelListCompleted;
        
        /// <remarks/>
        public event CleanupFilesCompletedEventHandler CleanupFilesCompleted;
        
        /// <remarks/>
        public event LoadChannelCompletedEventHandler LoadChannelCompleted;
        
        /// <remarks/>
        public event GetMachinestateDefinitionsCompletedEventHandler GetMachinestateDefinitionsCompleted;
        
        /// <remarks/>
        public event SaveMachineStateDefinitionsCompletedEventHandler SaveMachineStateDefinitionsCompleted;
        
        /// <remarks/>
        public event SaveChannelCompletedEventHandler SaveChannelCompleted;
        
        /// <remarks/>
        public event LoadMachineStateCompletedEventHandler LoadMachineStateCompleted;
        
        /// <remarks/>
        public event SaveMachineStateCompletedEventHandler SaveMachineStateCompleted;
        
        /// <remarks/>
        public event GetSMMChannelListCompletedEventHandler GetSMMChannelListCompleted;
        
        /// <remarks/>
        public event GetMachineChannelListCompletedEventHandler GetMachineChannelListCompleted;
        
        /// <remarks/>
        public event GetVIMChannelListCompletedEventHandler GetVIMChannelListCompleted;
        
        /// <remarks/>
        public event GetImexChannelListCompletedEventHandler GetImexChannelListCompleted;
        
        /// <remarks/>
        public event SaveRackInfoCompletedEventHandler SaveRackInfoCompleted;
        
        /// <remarks/>
        public event DeleteRackInfoCompletedEventHandler DeleteRackInfoCompleted;
        
        /// <remarks/>
        public event LoadRackInfoCompletedEventHandler LoadRackInfoCompleted;
        
        /// <remarks/>
        public event SaveCMMInfoCompletedEventHandler SaveCMMInfoCompleted;
        
        /// <remarks/>
        public event DeleteCMMInfoCompletedEventHandler DeleteCMMInfoCompleted;
        
        /// <remarks/>
        public event LoadCMMInfoCompletedEventHandler LoadCMMInfoCompleted;
        
        /// <remarks/>
        public event LoadPlantTreeCompletedEventHandler LoadPlantTreeCompleted;
        
        /// <remarks/>
        public event SavePlantTreeCompletedEventHandler SavePlantTreeCompleted;
        
        /// <remarks/>
        public event RemoveDatabaseCompletedEventHandler RemoveDatabaseCompleted;
        
        /// <remarks/>
        public event GetDatabaseListFromServerCompletedEventHandler GetDatabaseListFromServerCompleted;
        
        /// <remarks/>
        public event StartSaveCompletedEventHandler StartSaveCompleted;
        
        /// <remarks/>
        public event EndSaveCompletedEventHandler EndSaveCompleted;
        
        /// <remarks/>
        public event LoadGenericParametersCompletedEventHandler LoadGenericParametersCompleted;
        
        /// <remarks/>
        public event SaveGenericParametersCompletedEventHandler SaveGenericParametersCompleted;
        
        /// <remarks/>
        public event SaveVIMInfoCompletedEventHandler SaveVIMInfoCompleted;
        
        /// <remarks/>
        public event LoadVIMInfoCompletedEventHandler LoadVIMInfoCompleted;
        
        /// <remarks/>
        public event SaveImexInfoCompletedEventHandler SaveImexInfoCompleted;
        
        /// <remarks/>
        public event LoadImexInfoCompletedEventHandler LoadImexInfoCompleted;
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://norsavex.com/setup/ISetupServer/GetMeasExtension", RequestNamespace="http://norsavex.com/setup", ResponseNamespace="http://norsavex.com/setup", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int GetMeasExtension(MeasurementSetup meas) {
            object[] results = this.Invoke("GetMeasExtension", new object[] {
                        meas});
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetMeasExtension(MeasurementSetup meas, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetMeasExtension", new object[] {
                        meas}, callback, asyncState);
        }
        
        /// <remarks/>
        public int EndGetMeasExtension(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public void GetMeasExtensionAsync(MeasurementSetup meas) {
            this.GetMeasExtensionAsync(meas, null);
        }
        
        /// <remarks/>
        public void GetMeasExtensionAsync(MeasurementSetup meas, object userState) {
            if ((this.GetMeasExtensionOperationCompleted == null)) {
                this.GetMeasExtensionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetMeasExtensionOperationCompleted);
            }
            this.InvokeAsync("GetMeasExtension", new object[] {
                        meas}, this.GetMeasExtensionOperationCompleted, userState);
        }
        
        private void OnGetMeasExtensionOperationCompleted(object arg) {
            if ((this.GetMeasExtensionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetMeasExtensionCompleted(this, new GetMeasExtensionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://norsavex.com/setup/ISetupServer/GetOrg", RequestNamespace="http://norsavex.com/setup", ResponseNamespace="http://norsavex.com/setup", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public object GetOrg(string NodeKey, string TypeName) {
            object[] results = this.Invoke("GetOrg", new object[] {
                        NodeKey,
                        TypeName});
            return ((object)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetOrg(string NodeKey, string TypeName, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetOrg", new object[] {
                        NodeKey,
                        TypeName}, callback, asyncState);
        }
        
        /// <remarks/>
        public object EndGetOrg(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((object)(results[0]));
        }
        
        /// <remarks/>
        public void GetOrgAsync(string NodeKey, string TypeName) {
            this.GetOrgAsync(NodeKey, TypeName, null);
        }
        
        /// <remarks/>
        public void GetOrgAsync(string NodeKey, string TypeName, object userState) {
            if ((this.GetOrgOperationCompleted == null)) {
                this.GetOrgOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetOrgOperationCompleted);
            }
            this.InvokeAsync("GetOrg", new object[] {
                        NodeKey,
                        TypeName}, this.GetOrgOperationCompleted, userState);
        }
        
        private void OnGetOrgOperationCompleted(object arg) {
            if ((this.GetOrgCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetOrgCompleted(this, new GetOrgCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://norsavex.com/setup/ISetupServer/SaveOrg", RequestNamespace="http://norsavex.com/setup", ResponseNamespace="http://norsavex.com/setup", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void SaveOrg(string NodeKey, object obj) {
            this.Invoke("SaveOrg", new object[] {
                        NodeKey,
                        obj});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginSaveOrg(string NodeKey, object obj, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SaveOrg", new object[] {
                        NodeKey,
                        obj}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndSaveOrg(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        public void SaveOrgAsync(string NodeKey, object obj) {
            this.SaveOrgAsync(NodeKey, obj, null);
        }
        
        /// <remarks/>
        public void SaveOrgAsync(string NodeKey, object obj, object userState) {
            if ((this.SaveOrgOperationCompleted == null)) {
                this.SaveOrgOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSaveOrgOperationCompleted);
            }
            this.InvokeAsync("SaveOrg", new object[] {
                        NodeKey,
                        obj}, this.SaveOrgOperationCompleted, userState);
        }
        
        private void OnSaveOrgOperationCompleted(object arg) {
            if ((this.SaveOrgCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SaveOrgCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://norsavex.com/setup/ISetupServer/SaveChannelList", RequestNamespace="http://norsavex.com/setup", ResponseNamespace="http://norsavex.com/setup", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ServerFeedBack[] SaveChannelList(ServerHeader header, string NodeKey, ChannelResource[] list) {
            object[] results = this.Invoke("SaveChannelList", new object[] {
                        header,
                        NodeKey,
                        list});
            return ((ServerFeedBack[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginSaveChannelList(ServerHeader header, string NodeKey, ChannelResource[] list, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SaveChannelList", new object[] {
                        header,
                        NodeKey,
                        list}, callback, asyncState);
        }
        
        /// <remarks/>
        public ServerFeedBack[] EndSaveChannelList(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ServerFeedBack[])(results[0]));
        }
        
        /// <remarks/>
        public void SaveChannelListAsync(ServerHeader header, string NodeKey, ChannelResource[] list) {
            this.SaveChannelListAsync(header, NodeKey, list, null);
        }
        
        /// <remarks/>
        public void SaveChannelListAsync(ServerHeader header, string NodeKey, ChannelResource[] list, object userState) {
            if ((this.SaveChannelListOperationCompleted == null)) {
                this.SaveChannelListOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSaveChannelListOperationCompleted);
            }
            this.InvokeAsync("SaveChannelList", new object[] {
                        header,
                        NodeKey,
                        list}, this.SaveChannelListOperationCompleted, userState);
        }
        
        private void OnSaveChannelListOperationCompleted(object arg) {
            if ((this.SaveChannelListCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SaveChannelListCompleted(this, new SaveChannelListCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://norsavex.com/setup/ISetupServer/CleanupFiles", RequestNamespace="http://norsavex.com/setup", ResponseNamespace="http://norsavex.com/setup", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ServerFeedBack[] CleanupFiles(ServerHeader header, string NodeKey) {
            object[] results = this.Invoke("CleanupFiles", new object[] {
                        header,
                        NodeKey});
            return ((ServerFeedBack[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginCleanupFiles(ServerHeader header, string NodeKey, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("CleanupFiles", new object[] {
                        header,
                        NodeKey}, callback, asyncState);
        }
        
        /// <remarks/>
        public ServerFeedBack[] EndCleanupFiles(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ServerFeedBack[])(results[0]));
        }
        
        /// <remarks/>
        public void CleanupFilesAsync(ServerHeader header, string NodeKey) {
            this.CleanupFilesAsync(header, NodeKey, null);
        }
        
        /// <remarks/>
        public void CleanupFilesAsync(ServerHeader header, string NodeKey, object userState) {
            if ((this.CleanupFilesOperationCompleted == null)) {
                this.CleanupFilesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCleanupFilesOperationCompleted);
            }
            this.InvokeAsync("CleanupFiles", new object[] {
                        header,
                        NodeKey}, this.CleanupFilesOperationCompleted, userState);
        }
        
        private void OnCleanupFilesOperationCompleted(object arg) {
            if ((this.CleanupFilesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.CleanupFilesCompleted(this, new CleanupFilesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://norsavex.com/setup/ISetupServer/LoadChannel", RequestNamespace="http://norsavex.com/setup", ResponseNamespace="http://norsavex.com/setup", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ServerFeedBack[] LoadChannel(ServerHeader header, string NodeKey, out ChannelSetupDataEx result) {
            object[] results = this.Invoke("LoadChannel", new object[] {
                        header,
                        NodeKey});
            result = ((ChannelSetupDataEx)(results[1]));
            return ((ServerFeedBack[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginLoadChannel(ServerHeader header, string NodeKey, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("LoadChannel", new object[] {
                        header,
                        NodeKey}, callback, asyncState);
        }
        
        /// <remarks/>
        public ServerFeedBack[] EndLoadChannel(System.IAsyncResult asyncResult, out ChannelSetupDataEx result) {
            object[] results = this.EndInvoke(asyncResult);
            result = ((ChannelSetupDataEx)(results[1]));
            return ((ServerFeedBack[])(results[0]));
        }
        
        /// <remarks/>
        public void LoadChannelAsync(ServerHeader header, string NodeKey) {
            this.LoadChannelAsync(header, NodeKey, null);
        }
        
        /// <remarks/>
        public void LoadChannelAsync(ServerHeader header, string NodeKey, object userState) {
            if ((this.LoadChannelOperationCompleted == null)) {
                this.LoadChannelOperationCompleted = new System.Threading.SendOrPostCallback(this.OnLoadChannelOperationCompleted);
            }
            this.InvokeAsync("LoadChannel", new object[] {
                        header,
                        NodeKey}, this.LoadChannelOperationCompleted, userState);
        }
        
        private void OnLoadChannelOperationCompleted(object arg) {
            if ((this.LoadChannelCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.LoadChannelCompleted(this, new LoadChannelCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://norsavex.com/setup/ISetupServer/GetMachinestateDefinitions", RequestNamespace="http://norsavex.com/setup", ResponseNamespace="http://norsavex.com/setup", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ServerFeedBack[] GetMachinestateDefinitions(ServerHeader header, string NodeKey, out MachineStateIdentifier[] result) {
            object[] results = this.Invoke("GetMachinestateDefinitions", new object[] {
                        header,
                        NodeKey});
            result = ((MachineStateIdentifier[])(results[1]));
            return ((ServerFeedBack[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetMachinestateDefinitions(ServerHeader header, string NodeKey, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetMachinestateDefinitions", new object[] {
                        header,
                        NodeKey}, callback, asyncState);
        }
        
        /// <remarks/>
        public ServerFeedBack[] EndGetMachinestateDefinitions(System.IAsyncResult asyncResult, out MachineStateIdentifier[] result) {
            object[] results = this.EndInvoke(asyncResult);
            result = ((MachineStateIdentifier[])(results[1]));
            return ((ServerFeedBack[])(results[0]));
        }
        
        /// <remarks/>
        public void GetMachinestateDefinitionsAsync(ServerHeader header, string NodeKey) {
            this.GetMachinestateDefinitionsAsync(header, NodeKey, null);
        }
        
        /// <remarks/>
        public void GetMachinestateDefinitionsAsync(ServerHeader header, string NodeKey, object userState) {
            if ((this.GetMachinestateDefinitionsOperationCompleted == null)) {
                this.GetMachinestateDefinitionsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetMachinestateDefinitionsOperationCompleted);
            }
            this.InvokeAsync("GetMachinestateDefinitions", new object[] {
                        header,
                        NodeKey}, this.GetMachinestateDefinitionsOperationCompleted, userState);
        }
        
        private void OnGetMachinestateDefinitionsOperationCompleted(object arg) {
            if ((this.GetMachinestateDefinitionsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetMachinestateDefinitionsCompleted(this, new GetMachinestateDefinitionsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://norsavex.com/setup/ISetupServer/SaveMachineStateDefinitions", RequestNamespace="http://norsavex.com/setup", ResponseNamespace="http://norsavex.com/setup", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ServerFeedBack[] SaveMachineStateDefinitions(ServerHeader header, string NodeKey, MachineStateIdentifier[] machinestates) {
            object[] results = this.Invoke("SaveMachineStateDefinitions", new object[] {
                        header,
                        NodeKey,
                        machinestates});
            return ((ServerFeedBack[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginSaveMachineStateDefinitions(ServerHeader header, string NodeKey, MachineStateIdentifier[] machinestates, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SaveMachineStateDefinitions", new object[] {
                        header,
                        NodeKey,
                        machinestates}, callback, asyncState);
        }
        
        /// <remarks/>
        public ServerFeedBack[] EndSaveMachineStateDefinitions(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ServerFeedBack[])(results[0]));
        }
        
        /// <remarks/>
        public void SaveMachineStateDefinitionsAsync(ServerHeader header, string NodeKey, MachineStateIdentifier[] machinestates) {
            this.SaveMachineStateDefinitionsAsync(header, NodeKey, machinestates, null);
        }
        
        /// <remarks/>
        public void SaveMachineStateDefinitionsAsync(ServerHeader header, string NodeKey, MachineStateIdentifier[] machinestates, object userState) {
            if ((this.SaveMachineStateDefinitionsOperationCompleted == null)) {
                this.SaveMachineStateDefinitionsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSaveMachineStateDefinitionsOperationCompleted);
            }
            this.InvokeAsync("SaveMachineStateDefinitions", new object[] {
                        header,
                        NodeKey,
                        machinestates}, this.SaveMachineStateDefinitionsOperationCompleted, userState);
        }
        
        private void OnSaveMachineStateDefinitionsOperationCompleted(object arg) {
            if ((this.SaveMachineStateDefinitionsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SaveMachineStateDefinitionsCompleted(this, new SaveMachineStateDefinitionsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://norsavex.com/setup/ISetupServer/SaveChannel", RequestNamespace="http://norsavex.com/setup", ResponseNamespace="http://norsavex.com/setup", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ServerFeedBack[] SaveChannel(ServerHeader header, string NodeKey, ChannelSetupDataEx channel) {
            object[] results = this.Invoke("SaveChannel", new object[] {
                        header,
                        NodeKey,
                        channel});
            return ((ServerFeedBack[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginSaveChannel(ServerHeader header, string NodeKey, ChannelSetupDataEx channel, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SaveChannel", new object[] {
                        header,
                        NodeKey,
                        channel}, callback, asyncState);
        }
        
        /// <remarks/>
        public ServerFeedBack[] EndSaveChannel(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ServerFeedBack[])(results[0]));
        }
        
        /// <remarks/>
        public void SaveChannelAsync(ServerHeader header, string NodeKey, ChannelSetupDataEx channel) {
            this.SaveChannelAsync(header, NodeKey, channel, null);
        }
        
        /// <remarks/>
        public void SaveChannelAsync(ServerHeader header, string NodeKey, ChannelSetupDataEx channel, object userState) {
            if ((this.SaveChannelOperationCompleted == null)) {
                this.SaveChannelOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSaveChannelOperationCompleted);
            }
            this.InvokeAsync("SaveChannel", new object[] {
                        header,
                        NodeKey,
                        channel}, this.SaveChannelOperationCompleted, userState);
        }
        
        private void OnSaveChannelOperationCompleted(object arg) {
            if ((this.SaveChannelCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SaveChannelCompleted(this, new SaveChannelCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://norsavex.com/setup/ISetupServer/LoadMachineState", RequestNamespace="http://norsavex.com/setup", ResponseNamespace="http://norsavex.com/setup", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ServerFeedBack[] LoadMachineState(ServerHeader header, string NodeKey, out MachineStateSetup machinestate) {
            object[] results = this.Invoke("LoadMachineState", new object[] {
                        header,
                        NodeKey});
            machinestate = ((MachineStateSetup)(results[1]));
            return ((ServerFeedBack[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginLoadMachineState(ServerHeader header, string NodeKey, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("LoadMachineState", new object[] {
                        header,
                        NodeKey}, callback, asyncState);
        }
        
        /// <remarks/>
        public ServerFeedBack[] EndLoadMachineState(System.IAsyncResult asyncResult, out MachineStateSetup machinestate) {
            object[] results = this.EndInvoke(asyncResult);
            machinestate = ((MachineStateSetup)(results[1]));
            return ((ServerFeedBack[])(results[0]));
        }
        
        /// <remarks/>
        public void LoadMachineStateAsync(ServerHeader header, string NodeKey) {
            this.LoadMachineStateAsync(header, NodeKey, null);
        }
        
        /// <remarks/>
        public void LoadMachineStateAsync(ServerHeader header, string NodeKey, object userState) {
            if ((this.LoadMachineStateOperationCompleted == null)) {
                this.LoadMachineStateOperationCompleted = new System.Threading.SendOrPostCallback(this.OnLoadMachineStateOperationCompleted);
            }
            this.InvokeAsync("LoadMachineState", new object[] {
                        header,
                        NodeKey}, this.LoadMachineStateOperationCompleted, userState);
        }
        
        private void OnLoadMachineStateOperationCompleted(object arg) {
            if ((this.LoadMachineStateCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.LoadMachineStateCompleted(this, new LoadMachineStateCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://norsavex.com/setup/ISetupServer/SaveMachineState", RequestNamespace="http://norsavex.com/setup", ResponseNamespace="http://norsavex.com/setup", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ServerFeedBack[] SaveMachineState(ServerHeader header, string NodeKey, MachineStateSetup ms) {
            object[] results = this.Invoke("SaveMachineState", new object[] {
                        header,
                        NodeKey,
                        ms});
            return ((ServerFeedBack[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginSaveMachineState(ServerHeader header, string NodeKey, MachineStateSetup ms, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SaveMachineState", new object[] {
                        header,
                        NodeKey,
                        ms}, callback, asyncState);
        }
        
        /// <remarks/>
        public ServerFeedBack[] EndSaveMachineState(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ServerFeedBack[])(results[0]));
        }
        
        /// <remarks/>
        public void SaveMachineStateAsync(ServerHeader header, string NodeKey, MachineStateSetup ms) {
            this.SaveMachineStateAsync(header, NodeKey, ms, null);
        }
        
        /// <remarks/>
        public void SaveMachineStateAsync(ServerHeader header, string NodeKey, MachineStateSetup ms, object userState) {
            if ((this.SaveMachineStateOperationCompleted == null)) {
                this.SaveMachineStateOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSaveMachineStateOperationCompleted);
            }
            this.InvokeAsync("SaveMachineState", new object[] {
                        header,
                        NodeKey,
                        ms}, this.SaveMachineStateOperationCompleted, userState);
        }
        
        private void OnSaveMachineStateOperationCompleted(object arg) {
            if ((this.SaveMachineStateCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SaveMachineStateCompleted(this, new SaveMachineStateCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://norsavex.com/setup/ISetupServer/GetSMMChannelList", RequestNamespace="http://norsavex.com/setup", ResponseNamespace="http://norsavex.com/setup", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ServerFeedBack[] GetSMMChannelList(ServerHeader header, string NodeKey, string VC6000Key, out ChannelResource[] ResourceList) {
            object[] results = this.Invoke("GetSMMChannelList", new object[] {
                        header,
                        NodeKey,
                        VC6000Key});
            ResourceList = ((ChannelResource[])(results[1]));
            return ((ServerFeedBack[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetSMMChannelList(ServerHeader header, string NodeKey, string VC6000Key, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetSMMChannelList", new object[] {
                        header,
                        NodeKey,
                        VC6000Key}, callback, asyncState);
        }
        
        /// <remarks/>
        public ServerFeedBack[] EndGetSMMChannelList(System.IAsyncResult asyncResult, out ChannelResource[] ResourceList) {
            object[] results = this.EndInvoke(asyncResult);
            ResourceList = ((ChannelResource[])(results[1]));
            return ((ServerFeedBack[])(results[0]));
        }
        
        /// <remarks/>
        public void GetSMMChannelListAsync(ServerHeader header, string NodeKey, string VC6000Key) {
            this.GetSMMChannelListAsync(header, NodeKey, VC6000Key, null);
        }
        
        /// <remarks/>
        public void GetSMMChannelListAsync(ServerHeader header, string NodeKey, string VC6000Key, object userState) {
            if ((this.GetSMMChannelListOperationCompleted == null)) {
                this.GetSMMChannelListOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetSMMChannelListOperationCompleted);
            }
            this.InvokeAsync("GetSMMChannelList", new object[] {
                        header,
                        NodeKey,
                        VC6000Key}, this.GetSMMChannelListOperationCompleted, userState);
        }
        
        private void OnGetSMMChannelListOperationCompleted(object arg) {
            if ((this.GetSMMChannelListCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetSMMChannelListCompleted(this, new GetSMMChannelListCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://norsavex.com/setup/ISetupServer/GetMachineChannelList", RequestNamespace="http://norsavex.com/setup", ResponseNamespace="http://norsavex.com/setup", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ServerFeedBack[] GetMachineChannelList(ServerHeader header, string NodeKey, out ChannelResource[] ResourceList) {
            object[] results = this.Invoke("GetMachineChannelList", new object[] {
                        header,
                        NodeKey});
            ResourceList = ((ChannelResource[])(results[1]));
            return ((ServerFeedBack[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetMachineChannelList(ServerHeader header, string NodeKey, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetMachineChannelList", new object[] {
                        header,
                        NodeKey}, callback, asyncState);
        }
        
        /// <remarks/>
        public ServerFeedBack[] EndGetMachineChannelList(System.IAsyncResult asyncResult, out ChannelResource[] ResourceList) {
            object[] results = this.EndInvoke(asyncResult);
            ResourceList = ((ChannelResource[])(results[1]));
            return ((ServerFeedBack[])(results[0]));
        }
        
        /// <remarks/>
        public void GetMachineChannelListAsync(ServerHeader header, string NodeKey) {
            this.GetMachineChannelListAsync(header, NodeKey, null);
        }
        
        /// <remarks/>
        public void GetMachineChannelListAsync(ServerHeader header, string NodeKey, object userState) {
            if ((this.GetMachineChannelListOperationCompleted == null)) {
                this.GetMachineChannelListOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetMachineChannelListOperationCompleted);
            }
            this.InvokeAsync("GetMachineChannelList", new object[] {
                        header,
                        NodeKey}, this.GetMachineChannelListOperationCompleted, userState);
        }
        
        private void OnGetMachineChannelListOperationCompleted(object arg) {
            if ((this.GetMachineChannelListCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetMachineChannelListCompleted(this, new GetMachineChannelListCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://norsavex.com/setup/ISetupServer/GetVIMChannelList", RequestNamespace="http://norsavex.com/setup", ResponseNamespace="http://norsavex.com/setup", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ServerFeedBack[] GetVIMChannelList(ServerHeader header, string NodeKey, out ChannelResource[] ResourceList) {
            object[] results = this.Invoke("GetVIMChannelList", new object[] {
                        header,
                        NodeKey});
            ResourceList = ((ChannelResource[])(results[1]));
            return ((ServerFeedBack[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetVIMChannelList(ServerHeader header, string NodeKey, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetVIMChannelList", new object[] {
                        header,
                        NodeKey}, callback, asyncState);
        }
        
        /// <remarks/>
        public ServerFeedBack[] EndGetVIMChannelList(System.IAsyncResult asyncResult, out ChannelResource[] ResourceList) {
            object[] results = this.EndInvoke(asyncResult);
            ResourceList = ((ChannelResource[])(results[1]));
            return ((ServerFeedBack[])(results[0]));
        }
        
        /// <remarks/>
        public void GetVIMChannelListAsync(ServerHeader header, string NodeKey) {
            this.GetVIMChannelListAsync(header, NodeKey, null);
        }
        
        /// <remarks/>
        public void GetVIMChannelListAsync(ServerHeader header, string NodeKey, object userState) {
            if ((this.GetVIMChannelListOperationCompleted == null)) {
                this.GetVIMChannelListOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetVIMChannelListOperationCompleted);
            }
            this.InvokeAsync("GetVIMChannelList", new object[] {
                        header,
                        NodeKey}, this.GetVIMChannelListOperationCompleted, userState);
        }
        
        private void OnGetVIMChannelListOperationCompleted(object arg) {
            if ((this.GetVIMChannelListCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetVIMChannelListCompleted(this, new GetVIMChannelListCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://norsavex.com/setup/ISetupServer/GetImexChannelList", RequestNamespace="http://norsavex.com/setup", ResponseNamespace="http://norsavex.com/setup", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ServerFeedBack[] GetImexChannelList(ServerHeader header, string NodeKey, out ChannelResource[] ResourceList) {
            object[] results = this.Invoke("GetImexChannelList", new object[] {
                        header,
                        NodeKey});
            ResourceList = ((ChannelResource[])(results[1]));
            return ((ServerFeedBack[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetImexChannelList(ServerHeader header, string NodeKey, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetImexChannelList", new object[] {
                        header,
                        NodeKey}, callback, asyncState);
        }
        
        /// <remarks/>
        public ServerFeedBack[] EndGetImexChannelList(System.IAsyncResult asyncResult, out ChannelResource[] ResourceList) {
            object[] results = this.EndInvoke(asyncResult);
            ResourceList = ((ChannelResource[])(results[1]));
            return ((ServerFeedBack[])(results[0]));
        }
        
        /// <remarks/>
        public void GetImexChannelListAsync(ServerHeader header, string NodeKey) {
            this.GetImexChannelListAsync(header, NodeKey, null);
        }
        
        /// <remarks/>
        public void GetImexChannelListAsync(ServerHeader header, string NodeKey, object userState) {
            if ((this.GetImexChannelListOperationCompleted == null)) {
                this.GetImexChannelListOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetImexChannelListOperationCompleted);
            }
            this.InvokeAsync("GetImexChannelList", new object[] {
                        header,
                        NodeKey}, this.GetImexChannelListOperationCompleted, userState);
        }
        
        private void OnGetImexChannelListOperationCompleted(object arg) {
            if ((this.GetImexChannelListCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetImexChannelListCompleted(this, new GetImexChannelListCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://norsavex.com/setup/ISetupServer/SaveRackInfo", RequestNamespace="http://norsavex.com/setup", ResponseNamespace="http://norsavex.com/setup", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ServerFeedBack[] SaveRackInfo(ServerHeader header, string NodeKey, VC6000SetupEx Rack) {
            object[] results = this.Invoke("SaveRackInfo", new object[] {
                        header,
                        NodeKey,
                        Rack});
            return ((ServerFeedBack[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginSaveRackInfo(ServerHeader header, string NodeKey, VC6000SetupEx Rack, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SaveRackInfo", new object[] {
                        header,
                        NodeKey,
                        Rack}, callback, asyncState);
        }
        
        /// <remarks/>
        public ServerFeedBack[] EndSaveRackInfo(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ServerFeedBack[])(results[0]));
        }
        
        /// <remarks/>
        public void SaveRackInfoAsync(ServerHeader header, string NodeKey, VC6000SetupEx Rack) {
            this.SaveRackInfoAsync(header, NodeKey, Rack, null);
        }
        
        /// <remarks/>
        public void SaveRackInfoAsync(ServerHeader header, string NodeKey, VC6000SetupEx Rack, object userState) {
            if ((this.SaveRackInfoOperationCompleted == null)) {
                this.SaveRackInfoOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSaveRackInfoOperationCompleted);
            }
            this.InvokeAsync("SaveRackInfo", new object[] {
                        header,
                        NodeKey,
                        Rack}, this.SaveRackInfoOperationCompleted, userState);
        }
        
        private void OnSaveRackInfoOperationCompleted(object arg) {
            if ((this.SaveRackInfoCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SaveRackInfoCompleted(this, new SaveRackInfoCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://norsavex.com/setup/ISetupServer/DeleteRackInfo", RequestNamespace="http://norsavex.com/setup", ResponseNamespace="http://norsavex.com/setup", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ServerFeedBack[] DeleteRackInfo(ServerHeader header, string NodeKey) {
            object[] results = this.Invoke("DeleteRackInfo", new object[] {
                        header,
                        NodeKey});
            return ((ServerFeedBack[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginDeleteRackInfo(ServerHeader header, string NodeKey, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("DeleteRackInfo", new object[] {
                        header,
                        NodeKey}, callback, asyncState);
        }
        
        /// <remarks/>
        public ServerFeedBack[] EndDeleteRackInfo(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ServerFeedBack[])(results[0]));
        }
        
        /// <remarks/>
        public void DeleteRackInfoAsync(ServerHeader header, string NodeKey) {
            this.DeleteRackInfoAsync(header, NodeKey, null);
        }
        
        /// <remarks/>
        public void DeleteRackInfoAsync(ServerHeader header, string NodeKey, object userState) {
            if ((this.DeleteRackInfoOperationCompleted == null)) {
                this.DeleteRackInfoOperationCompleted = new System.Threading.SendOrPostCallback(this.OnDeleteRackInfoOperationCompleted);
            }
            this.InvokeAsync("DeleteRackInfo", new object[] {
                        header,
                        NodeKey}, this.DeleteRackInfoOperationCompleted, userState);
        }
        
        private void OnDeleteRackInfoOperationCompleted(object arg) {
            if ((this.DeleteRackInfoCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.DeleteRackInfoCompleted(this, new DeleteRackInfoCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://norsavex.com/setup/ISetupServer/LoadRackInfo", RequestNamespace="http://norsavex.com/setup", ResponseNamespace="http://norsavex.com/setup", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ServerFeedBack[] LoadRackInfo(ServerHeader header, string NodeKey, out VC6000SetupEx Rack) {
            object[] results = this.Invoke("LoadRackInfo", new object[] {
                        header,
                        NodeKey});
            Rack = ((VC6000SetupEx)(results[1]));
            return ((ServerFeedBack[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginLoadRackInfo(ServerHeader header, string NodeKey, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("LoadRackInfo", new object[] {
                        header,
                        NodeKey}, callback, asyncState);
        }
        
        /// <remarks/>
        public ServerFeedBack[] EndLoadRackInfo(System.IAsyncResult asyncResult, out VC6000SetupEx Rack) {
            object[] results = this.EndInvoke(asyncResult);
            Rack = ((VC6000SetupEx)(results[1]));
            return ((ServerFeedBack[])(results[0]));
        }
        
        /// <remarks/>
        public void LoadRackInfoAsync(ServerHeader header, string NodeKey) {
            this.LoadRackInfoAsync(header, NodeKey, null);
        }
        
        /// <remarks/>
        public void LoadRackInfoAsync(ServerHeader header, string NodeKey, object userState) {
            if ((this.LoadRackInfoOperationCompleted == null)) {
                this.LoadRackInfoOperationCompleted = new System.Threading.SendOrPostCallback(this.OnLoadRackInfoOperationCompleted);
            }
            this.InvokeAsync("LoadRackInfo", new object[] {
                        header,
                        NodeKey}, this.LoadRackInfoOperationCompleted, userState);
        }
        
        private void OnLoadRackInfoOperationCompleted(object arg) {
            if ((this.LoadRackInfoCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.LoadRackInfoCompleted(this, new LoadRackInfoCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://norsavex.com/setup/ISetupServer/SaveCMMInfo", RequestNamespace="http://norsavex.com/setup", ResponseNamespace="http://norsavex.com/setup", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ServerFeedBack[] SaveCMMInfo(ServerHeader header, string NodeKey, CMMSetup CMM) {
            object[] results = this.Invoke("SaveCMMInfo", new object[] {
                        header,
                        NodeKey,
                        CMM});
            return ((ServerFeedBack[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginSaveCMMInfo(ServerHeader header, string NodeKey, CMMSetup CMM, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SaveCMMInfo", new object[] {
                        header,
                        NodeKey,
                        CMM}, callback, asyncState);
        }
        
        /// <remarks/>
        public ServerFeedBack[] EndSaveCMMInfo(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ServerFeedBack[])(results[0]));
        }
        
        /// <remarks/>
        public void SaveCMMInfoAsync(ServerHeader header, string NodeKey, CMMSetup CMM) {
            this.SaveCMMInfoAsync(header, NodeKey, CMM, null);
        }
        
        /// <remarks/>
        public void SaveCMMInfoAsync(ServerHeader header, string NodeKey, CMMSetup CMM, object userState) {
            if ((this.SaveCMMInfoOperationCompleted == null)) {
                this.SaveCMMInfoOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSaveCMMInfoOperationCompleted);
            }
            this.InvokeAsync("SaveCMMInfo", new object[] {
                        header,
                        NodeKey,
                        CMM}, this.SaveCMMInfoOperationCompleted, userState);
        }
        
        private void OnSaveCMMInfoOperationCompleted(object arg) {
            if ((this.SaveCMMInfoCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SaveCMMInfoCompleted(this, new SaveCMMInfoCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://norsavex.com/setup/ISetupServer/DeleteCMMInfo", RequestNamespace="http://norsavex.com/setup", ResponseNamespace="http://norsavex.com/setup", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ServerFeedBack[] DeleteCMMInfo(ServerHeader header, string NodeKey) {
            object[] results = this.Invoke("DeleteCMMInfo", new object[] {
                        header,
                        NodeKey});
            return ((ServerFeedBack[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginDeleteCMMInfo(ServerHeader header, string NodeKey, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("DeleteCMMInfo", new object[] {
                        header,
                        NodeKey}, callback, asyncState);
        }
        
        /// <remarks/>
        public ServerFeedBack[] EndDeleteCMMInfo(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ServerFeedBack[])(results[0]));
        }
        
        /// <remarks/>
        public void DeleteCMMInfoAsync(ServerHeader header, string NodeKey) {
            this.DeleteCMMInfoAsync(header, NodeKey, null);
        }
        
        /// <remarks/>
        public void DeleteCMMInfoAsync(ServerHeader header, string NodeKey, object userState) {
            if ((this.DeleteCMMInfoOperationCompleted == null)) {
                this.DeleteCMMInfoOperationCompleted = new System.Threading.SendOrPostCallback(this.OnDeleteCMMInfoOperationCompleted);
            }
            this.InvokeAsync("DeleteCMMInfo", new object[] {
                        header,
                        NodeKey}, this.DeleteCMMInfoOperationCompleted, userState);
        }
        
        private void OnDeleteCMMInfoOperationCompleted(object arg) {
            if ((this.DeleteCMMInfoCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.DeleteCMMInfoCompleted(this, new DeleteCMMInfoCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://norsavex.com/setup/ISetupServer/LoadCMMInfo", RequestNamespace="http://norsavex.com/setup", ResponseNamespace="http://norsavex.com/setup", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ServerFeedBack[] LoadCMMInfo(ServerHeader header, string NodeKey, out CMMSetup CMM) {
            object[] results = this.Invoke("LoadCMMInfo", new object[] {
                        header,
                        NodeKey});
            CMM = ((CMMSetup)(results[1]));
            return ((ServerFeedBack[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginLoadCMMInfo(ServerHeader header, string NodeKey, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("LoadCMMInfo", new object[] {
                        header,
                        NodeKey}, callback, asyncState);
        }
        
        /// <remarks/>
        public ServerFeedBack[] EndLoadCMMInfo(System.IAsyncResult asyncResult, out CMMSetup CMM) {
            object[] results = this.EndInvoke(asyncResult);
            CMM = ((CMMSetup)(results[1]));
            return ((ServerFeedBack[])(results[0]));
        }
        
        /// <remarks/>
        public void LoadCMMInfoAsync(ServerHeader header, string NodeKey) {
            this.LoadCMMInfoAsync(header, NodeKey, null);
        }
        
        /// <remarks/>
        public void LoadCMMInfoAsync(ServerHeader header, string NodeKey, object userState) {
            if ((this.LoadCMMInfoOperationCompleted == null)) {
                this.LoadCMMInfoOperationCompleted = new System.Threading.SendOrPostCallback(this.OnLoadCMMInfoOperationCompleted);
            }
            this.InvokeAsync("LoadCMMInfo", new object[] {
                        header,
                        NodeKey}, this.LoadCMMInfoOperationCompleted, userState);
        }
        
        private void OnLoadCMMInfoOperationCompleted(object arg) {
            if ((this.LoadCMMInfoCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.LoadCMMInfoCompleted(this, new LoadCMMInfoCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://norsavex.com/setup/ISetupServer/LoadPlantTree", RequestNamespace="http://norsavex.com/setup", ResponseNamespace="http://norsavex.com/setup", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ServerFeedBack[] LoadPlantTree(ServerHeader header, string NodeKey, out ServerSetupNode[] nodes) {
            object[] results = this.Invoke("LoadPlantTree", new object[] {
                        header,
                        NodeKey});
            nodes = ((ServerSetupNode[])(results[1]));
            return ((ServerFeedBack[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginLoadPlantTree(ServerHeader header, string NodeKey, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("LoadPlantTree", new object[] {
                        header,
                        NodeKey}, callback, asyncState);
        }
        
        /// <remarks/>
        public ServerFeedBack[] EndLoadPlantTree(System.IAsyncResult asyncResult, out ServerSetupNode[] nodes) {
            object[] results = this.EndInvoke(asyncResult);
            nodes = ((ServerSetupNode[])(results[1]));
            return ((ServerFeedBack[])(results[0]));
        }
        
        /// <remarks/>
        public void LoadPlantTreeAsync(ServerHeader header, string NodeKey) {
            this.LoadPlantTreeAsync(header, NodeKey, null);
        }
        
        /// <remarks/>
        public void LoadPlantTreeAsync(ServerHeader header, string NodeKey, object userState) {
            if ((this.LoadPlantTreeOperationCompleted == null)) {
                this.LoadPlantTreeOperationCompleted = new System.Threading.SendOrPostCallback(this.OnLoadPlantTreeOperationCompleted);
            }
            this.InvokeAsync("LoadPlantTree", new object[] {
                        header,
                        NodeKey}, this.LoadPlantTreeOperationCompleted, userState);
        }
        
        private void OnLoadPlantTreeOperationCompleted(object arg) {
            if ((this.LoadPlantTreeCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.LoadPlantTreeCompleted(this, new LoadPlantTreeCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://norsavex.com/setup/ISetupServer/SavePlantTree", RequestNamespace="http://norsavex.com/setup", ResponseNamespace="http://norsavex.com/setup", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ServerFeedBack[] SavePlantTree(ServerHeader header, string NodeKey, ServerSetupNode[] elements) {
            object[] results = this.Invoke("SavePlantTree", new object[] {
                        header,
                        NodeKey,
                        elements});
            return ((ServerFeedBack[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginSavePlantTree(ServerHeader header, string NodeKey, ServerSetupNode[] elements, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SavePlantTree", new object[] {
                        header,
                        NodeKey,
                        elements}, callback, asyncState);
        }
        
        /// <remarks/>
        public ServerFeedBack[] EndSavePlantTree(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ServerFeedBack[])(results[0]));
        }
        
        /// <remarks/>
        public void SavePlantTreeAsync(ServerHeader header, string NodeKey, ServerSetupNode[] elements) {
            this.SavePlantTreeAsync(header, NodeKey, elements, null);
        }
        
        /// <remarks/>
        public void SavePlantTreeAsync(ServerHeader header, string NodeKey, ServerSetupNode[] elements, object userState) {
            if ((this.SavePlantTreeOperationCompleted == null)) {
                this.SavePlantTreeOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSavePlantTreeOperationCompleted);
            }
            this.InvokeAsync("SavePlantTree", new object[] {
                        header,
                        NodeKey,
                        elements}, this.SavePlantTreeOperationCompleted, userState);
        }
        
        private void OnSavePlantTreeOperationCompleted(object arg) {
            if ((this.SavePlantTreeCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SavePlantTreeCompleted(this, new SavePlantTreeCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://norsavex.com/setup/ISetupServer/RemoveDatabase", RequestNamespace="http://norsavex.com/setup", ResponseNamespace="http://norsavex.com/setup", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ServerFeedBack[] RemoveDatabase(ServerHeader header, string NodeKey) {
            object[] results = this.Invoke("RemoveDatabase", new object[] {
                        header,
                        NodeKey});
            return ((ServerFeedBack[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginRemoveDatabase(ServerHeader header, string NodeKey, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("RemoveDatabase", new object[] {
                        header,
                        NodeKey}, callback, asyncState);
        }
        
        /// <remarks/>
        public ServerFeedBack[] EndRemoveDatabase(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ServerFeedBack[])(results[0]));
        }
        
        /// <remarks/>
        public void RemoveDatabaseAsync(ServerHeader header, string NodeKey) {
            this.RemoveDatabaseAsync(header, NodeKey, null);
        }
        
        /// <remarks/>
        public void RemoveDatabaseAsync(ServerHeader header, string NodeKey, object userState) {
            if ((this.RemoveDatabaseOperationCompleted == null)) {
                this.RemoveDatabaseOperationCompleted = new System.Threading.SendOrPostCallback(this.OnRemoveDatabaseOperationCompleted);
            }
            this.InvokeAsync("RemoveDatabase", new object[] {
                        header,
                        NodeKey}, this.RemoveDatabaseOperationCompleted, userState);
        }
        
        private void OnRemoveDatabaseOperationCompleted(object arg) {
            if ((this.RemoveDatabaseCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.RemoveDatabaseCompleted(this, new RemoveDatabaseCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://norsavex.com/setup/ISetupServer/GetDatabaseListFromServer", RequestNamespace="http://norsavex.com/setup", ResponseNamespace="http://norsavex.com/setup", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ServerFeedBack[] GetDatabaseListFromServer(out ServerSetupNode[] elements) {
            object[] results = this.Invoke("GetDatabaseListFromServer", new object[0]);
            elements = ((ServerSetupNode[])(results[1]));
            return ((ServerFeedBack[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetDatabaseListFromServer(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetDatabaseListFromServer", new object[0], callback, asyncState);
        }
        
        /// <remarks/>
        public ServerFeedBack[] EndGetDatabaseListFromServer(System.IAsyncResult asyncResult, out ServerSetupNode[] elements) {
            object[] results = this.EndInvoke(asyncResult);
            elements = ((ServerSetupNode[])(results[1]));
            return ((ServerFeedBack[])(results[0]));
        }
        
        /// <remarks/>
        public void GetDatabaseListFromServerAsync() {
            this.GetDatabaseListFromServerAsync(null);
        }
        
        /// <remarks/>
        public void GetDatabaseListFromServerAsync(object userState) {
            if ((this.GetDatabaseListFromServerOperationCompleted == null)) {
                this.GetDatabaseListFromServerOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetDatabaseListFromServerOperationCompleted);
            }
            this.InvokeAsync("GetDatabaseListFromServer", new object[0], this.GetDatabaseListFromServerOperationCompleted, userState);
        }
        
        private void OnGetDatabaseListFromServerOperationCompleted(object arg) {
            if ((this.GetDatabaseListFromServerCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetDatabaseListFromServerCompleted(this, new GetDatabaseListFromServerCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://norsavex.com/setup/ISetupServer/StartSave", RequestNamespace="http://norsavex.com/setup", ResponseNamespace="http://norsavex.com/setup", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ServerFeedBack[] StartSave(ServerHeader header, out StartSaveFeedback ReturnHeader) {
            object[] results = this.Invoke("StartSave", new object[] {
                        header});
            ReturnHeader = ((StartSaveFeedback)(results[1]));
            return ((ServerFeedBack[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginStartSave(ServerHeader header, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("StartSave", new object[] {
                        header}, callback, asyncState);
        }
        
        /// <remarks/>
        public ServerFeedBack[] EndStartSave(System.IAsyncResult asyncResult, out StartSaveFeedback ReturnHeader) {
            object[] results = this.EndInvoke(asyncResult);
            ReturnHeader = ((StartSaveFeedback)(results[1]));
            return ((ServerFeedBack[])(results[0]));
        }
        
        /// <remarks/>
        public void StartSaveAsync(ServerHeader header) {
            this.StartSaveAsync(header, null);
        }
        
        /// <remarks/>
        public void StartSaveAsync(ServerHeader header, object userState) {
            if ((this.StartSaveOperationCompleted == null)) {
                this.StartSaveOperationCompleted = new System.Threading.SendOrPostCallback(this.OnStartSaveOperationCompleted);
            }
            this.InvokeAsync("StartSave", new object[] {
                        header}, this.StartSaveOperationCompleted, userState);
        }
        
        private void OnStartSaveOperationCompleted(object arg) {
            if ((this.StartSaveCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.StartSaveCompleted(this, new StartSaveCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://norsavex.com/setup/ISetupServer/EndSave", RequestNamespace="http://norsavex.com/setup", ResponseNamespace="http://norsavex.com/setup", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ServerFeedBack[] EndSave(ServerHeader header) {
            object[] results = this.Invoke("EndSave", new object[] {
                        header});
            return ((ServerFeedBack[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginEndSave(ServerHeader header, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("EndSave", new object[] {
                        header}, callback, asyncState);
        }
        
        /// <remarks/>
        public ServerFeedBack[] EndEndSave(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ServerFeedBack[])(results[0]));
        }
        
        /// <remarks/>
        public void EndSaveAsync(ServerHeader header) {
            this.EndSaveAsync(header, null);
        }
        
        /// <remarks/>
        public void EndSaveAsync(ServerHeader header, object userState) {
            if ((this.EndSaveOperationCompleted == null)) {
                this.EndSaveOperationCompleted = new System.Threading.SendOrPostCallback(this.OnEndSaveOperationCompleted);
            }
            this.InvokeAsync("EndSave", new object[] {
                        header}, this.EndSaveOperationCompleted, userState);
        }
        
        private void OnEndSaveOperationCompleted(object arg) {
            if ((this.EndSaveCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.EndSaveCompleted(this, new EndSaveCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://norsavex.com/setup/ISetupServer/LoadGenericParameters", RequestNamespace="http://norsavex.com/setup", ResponseNamespace="http://norsavex.com/setup", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ServerFeedBack[] LoadGenericParameters(ServerHeader header, string nodeKey, out GenParameter[] parameters) {
            object[] results = this.Invoke("LoadGenericParameters", new object[] {
                        header,
                        nodeKey});
            parameters = ((GenParameter[])(results[1]));
            return ((ServerFeedBack[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginLoadGenericParameters(ServerHeader header, string nodeKey, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("LoadGenericParameters", new object[] {
                        header,
                        nodeKey}, callback, asyncState);
        }
        
        /// <remarks/>
        public ServerFeedBack[] EndLoadGenericParameters(System.IAsyncResult asyncResult, out GenParameter[] parameters) {
            object[] results = this.EndInvoke(asyncResult);
            parameters = ((GenParameter[])(results[1]));
            return ((ServerFeedBack[])(results[0]));
        }
        
        /// <remarks/>
        public void LoadGenericParametersAsync(ServerHeader header, string nodeKey) {
            this.LoadGenericParametersAsync(header, nodeKey, null);
        }
        
        /// <remarks/>
        public void LoadGenericParametersAsync(ServerHeader header, string nodeKey, object userState) {
            if ((this.LoadGenericParametersOperationCompleted == null)) {
                this.LoadGenericParametersOperationCompleted = new System.Threading.SendOrPostCallback(this.OnLoadGenericParametersOperationCompleted);
            }
            this.InvokeAsync("LoadGenericParameters", new object[] {
                        header,
                        nodeKey}, this.LoadGenericParametersOperationCompleted, userState);
        }
        
        private void OnLoadGenericParametersOperationCompleted(object arg) {
            if ((this.LoadGenericParametersCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.LoadGenericParametersCompleted(this, new LoadGenericParametersCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://norsavex.com/setup/ISetupServer/SaveGenericParameters", RequestNamespace="http://norsavex.com/setup", ResponseNamespace="http://norsavex.com/setup", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ServerFeedBack[] SaveGenericParameters(ServerHeader header, GenParameter[] parameters) {
            object[] results = this.Invoke("SaveGenericParameters", new object[] {
                        header,
                        parameters});
            return ((ServerFeedBack[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginSaveGenericParameters(ServerHeader header, GenParameter[] parameters, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SaveGenericParameters", new object[] {
                        header,
                        parameters}, callback, asyncState);
        }
        
        /// <remarks/>
        public ServerFeedBack[] EndSaveGenericParameters(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ServerFeedBack[])(results[0]));
        }
        
        /// <remarks/>
        public void SaveGenericParametersAsync(ServerHeader header, GenParameter[] parameters) {
            this.SaveGenericParametersAsync(header, parameters, null);
        }
        
        /// <remarks/>
        public void SaveGenericParametersAsync(ServerHeader header, GenParameter[] parameters, object userState) {
            if ((this.SaveGenericParametersOperationCompleted == null)) {
                this.SaveGenericParametersOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSaveGenericParametersOperationCompleted);
            }
            this.InvokeAsync("SaveGenericParameters", new object[] {
                        header,
                        parameters}, this.SaveGenericParametersOperationCompleted, userState);
        }
        
        private void OnSaveGenericParametersOperationCompleted(object arg) {
            if ((this.SaveGenericParametersCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SaveGenericParametersCompleted(this, new SaveGenericParametersCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://norsavex.com/setup/ISetupServer/SaveVIMInfo", RequestNamespace="http://norsavex.com/setup", ResponseNamespace="http://norsavex.com/setup", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ServerFeedBack[] SaveVIMInfo(ServerHeader header, string NodeKey, VIMResource VIM) {
            object[] results = this.Invoke("SaveVIMInfo", new object[] {
                        header,
                        NodeKey,
                        VIM});
            return ((ServerFeedBack[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginSaveVIMInfo(ServerHeader header, string NodeKey, VIMResource VIM, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SaveVIMInfo", new object[] {
                        header,
                        NodeKey,
                        VIM}, callback, asyncState);
        }
        
        /// <remarks/>
        public ServerFeedBack[] EndSaveVIMInfo(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ServerFeedBack[])(results[0]));
        }
        
        /// <remarks/>
        public void SaveVIMInfoAsync(ServerHeader header, string NodeKey, VIMResource VIM) {
            this.SaveVIMInfoAsync(header, NodeKey, VIM, null);
        }
        
        /// <remarks/>
        public void SaveVIMInfoAsync(ServerHeader header, string NodeKey, VIMResource VIM, object userState) {
            if ((this.SaveVIMInfoOperationCompleted == null)) {
                this.SaveVIMInfoOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSaveVIMInfoOperationCompleted);
            }
            this.InvokeAsync("SaveVIMInfo", new object[] {
                        header,
                        NodeKey,
                        VIM}, this.SaveVIMInfoOperationCompleted, userState);
        }
        
        private void OnSaveVIMInfoOperationCompleted(object arg) {
            if ((this.SaveVIMInfoCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SaveVIMInfoCompleted(this, new SaveVIMInfoCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://norsavex.com/setup/ISetupServer/LoadVIMInfo", RequestNamespace="http://norsavex.com/setup", ResponseNamespace="http://norsavex.com/setup", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ServerFeedBack[] LoadVIMInfo(ServerHeader header, string NodeKey, out VIMResource VIM) {
            object[] results = this.Invoke("LoadVIMInfo", new object[] {
                        header,
                        NodeKey});
            VIM = ((VIMResource)(results[1]));
            return ((ServerFeedBack[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginLoadVIMInfo(ServerHeader header, string NodeKey, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("LoadVIMInfo", new object[] {
                        header,
                        NodeKey}, callback, asyncState);
        }
        
        /// <remarks/>
        public ServerFeedBack[] EndLoadVIMInfo(System.IAsyncResult asyncResult, out VIMResource VIM) {
            object[] results = this.EndInvoke(asyncResult);
            VIM = ((VIMResource)(results[1]));
            return ((ServerFeedBack[])(results[0]));
        }
        
        /// <remarks/>
        public void LoadVIMInfoAsync(ServerHeader header, string NodeKey) {
            this.LoadVIMInfoAsync(header, NodeKey, null);
        }
        
        /// <remarks/>
        public void LoadVIMInfoAsync(ServerHeader header, string NodeKey, object userState) {
            if ((this.LoadVIMInfoOperationCompleted == null)) {
                this.LoadVIMInfoOperationCompleted = new System.Threading.SendOrPostCallback(this.OnLoadVIMInfoOperationCompleted);
            }
            this.InvokeAsync("LoadVIMInfo", new object[] {
                        header,
                        NodeKey}, this.LoadVIMInfoOperationCompleted, userState);
        }
        
        private void OnLoadVIMInfoOperationCompleted(object arg) {
            if ((this.LoadVIMInfoCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.LoadVIMInfoCompleted(this, new LoadVIMInfoCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://norsavex.com/setup/ISetupServer/SaveImexInfo", RequestNamespace="http://norsavex.com/setup", ResponseNamespace="http://norsavex.com/setup", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ServerFeedBack[] SaveImexInfo(ServerHeader header, string NodeKey, ImexResource imex) {
            object[] results = this.Invoke("SaveImexInfo", new object[] {
                        header,
                        NodeKey,
                        imex});
            return ((ServerFeedBack[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginSaveImexInfo(ServerHeader header, string NodeKey, ImexResource imex, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SaveImexInfo", new object[] {
                        header,
                        NodeKey,
                        imex}, callback, asyncState);
        }
        
        /// <remarks/>
        public ServerFeedBack[] EndSaveImexInfo(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ServerFeedBack[])(results[0]));
        }
        
        /// <remarks/>
        public void SaveImexInfoAsync(ServerHeader header, string NodeKey, ImexResource imex) {
            this.SaveImexInfoAsync(header, NodeKey, imex, null);
        }
        
        /// <remarks/>
        public void SaveImexInfoAsync(ServerHeader header, string NodeKey, ImexResource imex, object userState) {
            if ((this.SaveImexInfoOperationCompleted == null)) {
                this.SaveImexInfoOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSaveImexInfoOperationCompleted);
            }
            this.InvokeAsync("SaveImexInfo", new object[] {
                        header,
                        NodeKey,
                        imex}, this.SaveImexInfoOperationCompleted, userState);
        }
        
        private void OnSaveImexInfoOperationCompleted(object arg) {
            if ((this.SaveImexInfoCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SaveImexInfoCompleted(this, new SaveImexInfoCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://norsavex.com/setup/ISetupServer/LoadImexInfo", RequestNamespace="http://norsavex.com/setup", ResponseNamespace="http://norsavex.com/setup", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ServerFeedBack[] LoadImexInfo(ServerHeader header, string NodeKey, out ImexResource Imex) {
            object[] results = this.Invoke("LoadImexInfo", new object[] {
                        header,
                        NodeKey});
            Imex = ((ImexResource)(results[1]));
            return ((ServerFeedBack[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginLoadImexInfo(ServerHeader header, string NodeKey, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("LoadImexInfo", new object[] {
                        header,
                        NodeKey}, callback, asyncState);
        }
        
        /// <remarks/>
        public ServerFeedBack[] EndLoadImexInfo(System.IAsyncResult asyncResult, out ImexResource Imex) {
            object[] results = this.EndInvoke(asyncResult);
            Imex = ((ImexResource)(results[1]));
            return ((ServerFeedBack[])(results[0]));
        }
        
        /// <remarks/>
        public void LoadImexInfoAsync(ServerHeader header, string NodeKey) {
            this.LoadImexInfoAsync(header, NodeKey, null);
        }
        
        /// <remarks/>
        public void LoadImexInfoAsync(ServerHeader header, string NodeKey, object userState) {
            if ((this.LoadImexInfoOperationCompleted == null)) {
                this.LoadImexInfoOperationCompleted = new System.Threading.SendOrPostCallback(this.OnLoadImexInfoOperationCompleted);
            }
            this.InvokeAsync("LoadImexInfo", new object[] {
                        header,
                        NodeKey}, this.LoadImexInfoOperationCompleted, userState);
        }
        
        private void OnLoadImexInfoOperationCompleted(object arg) {
            if ((this.LoadImexInfoCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.LoadImexInfoCompleted(this, new LoadImexInfoCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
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

#pragma warning restore 1591
