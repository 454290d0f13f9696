namespace NorsaVex.Compass.WebServiceDef.PlotServer {
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.34209")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="BasicHttpBinding_IPlotServer", Namespace="http://tempuri.org/")]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(KeyAndKind))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(EventsOnly))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(PlotAllUnion))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(Query))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(rucdspectrum))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(rucd))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(Spectrum))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(Mst))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(Di))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(Dut))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(ProfilePoint))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(Profile))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(CPoint))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(ScalarLimits))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(SpectrumLimits))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(Point))]
    public class PlotServer : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback GetLastMeasurementOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetLastMeasurementSetOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetSpectrumLimitsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetScalarLimitsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetPlotDataOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetEventsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetArrayTimesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetEventsSetOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetEventsOnlySetOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetLastTimeSetOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetLastTimeEventsSetOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        public PlotServer() {
            this.Url = global::NorsaVex.Compass.Properties.Settings.Default.CompassModel_PlotServer_PlotServer;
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
        
        public event GetLastMeasurementCompletedEventHandler GetLastMeasurementCompleted;
        
        public event GetLastMeasurementSetCompletedEventHandler GetLastMeasurementSetCompleted;
        
        public event GetSpectrumLimitsCompletedEventHandler GetSpectrumLimitsCompleted;
        
        public event GetScalarLimitsCompletedEventHandler GetScalarLimitsCompleted;
        
        public event GetPlotDataCompletedEventHandler GetPlotDataCompleted;
        
        public event GetEventsCompletedEventHandler GetEventsCompleted;
        
        public event GetArrayTimesCompletedEventHandler GetArrayTimesCompleted;
        
        public event GetEventsSetCompletedEventHandler GetEventsSetCompleted;
        
        public event GetEventsOnlySetCompletedEventHandler GetEventsOnlySetCompleted;
        
        public event GetLastTimeSetCompletedEventHandler GetLastTimeSetCompleted;
        
        public event GetLastTimeEventsSetCompletedEventHandler GetLastTimeEventsSetCompleted;
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://norsavex.com/plot/IPlotServer/GetLastMeasurement", RequestNamespace="http://norsavex.com/plot", ResponseNamespace="http://norsavex.com/plot")]
        [return: System.Xml.Serialization.SoapElementAttribute("pTime")]
        public double GetLastMeasurement(string key, out float pVal) {
            object[] results = this.Invoke("GetLastMeasurement", new object[] {
                        key});
            pVal = ((float)(results[1]));
            return ((double)(results[0]));
        }
        
        public System.IAsyncResult BeginGetLastMeasurement(string key, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetLastMeasurement", new object[] {
                        key}, callback, asyncState);
        }
        
        public double EndGetLastMeasurement(System.IAsyncResult asyncResult, out float pVal) {
            object[] results = this.EndInvoke(asyncResult);
            pVal = ((float)(results[1]));
            return ((double)(results[0]));
        }
        
        public void GetLastMeasurementAsync(string key) {
            this.GetLastMeasurementAsync(key, null);
        }
        
        public void GetLastMeasurementAsync(string key, object userState) {
            if ((this.GetLastMeasurementOperationCompleted == null)) {
                this.GetLastMeasurementOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetLastMeasurementOperationCompleted);
            }
            this.InvokeAsync("GetLastMeasurement", new object[] {
                        key}, this.GetLastMeasurementOperationCompleted, userState);
        }
        
        private void OnGetLastMeasurementOperationCompleted(object arg) {
            if ((this.GetLastMeasurementCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetLastMeasurementCompleted(this, new GetLastMeasurementCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://norsavex.com/plot/IPlotServer/GetLastMeasurementSet", RequestNamespace="http://norsavex.com/plot", ResponseNamespace="http://norsavex.com/plot")]
        [return: System.Xml.Serialization.SoapElementAttribute("pointList")]
        public Point[] GetLastMeasurementSet(string[] keyList) {
            object[] results = this.Invoke("GetLastMeasurementSet", new object[] {
                        keyList});
            return ((Point[])(results[0]));
        }
        
        public System.IAsyncResult BeginGetLastMeasurementSet(string[] keyList, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetLastMeasurementSet", new object[] {
                        keyList}, callback, asyncState);
        }
        
        public Point[] EndGetLastMeasurementSet(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((Point[])(results[0]));
        }
        
        public void GetLastMeasurementSetAsync(string[] keyList) {
            this.GetLastMeasurementSetAsync(keyList, null);
        }
        
        public void GetLastMeasurementSetAsync(string[] keyList, object userState) {
            if ((this.GetLastMeasurementSetOperationCompleted == null)) {
                this.GetLastMeasurementSetOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetLastMeasurementSetOperationCompleted);
            }
            this.InvokeAsync("GetLastMeasurementSet", new object[] {
                        keyList}, this.GetLastMeasurementSetOperationCompleted, userState);
        }
        
        private void OnGetLastMeasurementSetOperationCompleted(object arg) {
            if ((this.GetLastMeasurementSetCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetLastMeasurementSetCompleted(this, new GetLastMeasurementSetCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://norsavex.com/plot/IPlotServer/GetSpectrumLimits", RequestNamespace="http://norsavex.com/plot", ResponseNamespace="http://norsavex.com/plot")]
        [return: System.Xml.Serialization.SoapElementAttribute("limits")]
        public SpectrumLimits[] GetSpectrumLimits(string[] keyList) {
            object[] results = this.Invoke("GetSpectrumLimits", new object[] {
                        keyList});
            return ((SpectrumLimits[])(results[0]));
        }
        
        public System.IAsyncResult BeginGetSpectrumLimits(string[] keyList, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetSpectrumLimits", new object[] {
                        keyList}, callback, asyncState);
        }
        
        public SpectrumLimits[] EndGetSpectrumLimits(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((SpectrumLimits[])(results[0]));
        }
        
        public void GetSpectrumLimitsAsync(string[] keyList) {
            this.GetSpectrumLimitsAsync(keyList, null);
        }
        
        public void GetSpectrumLimitsAsync(string[] keyList, object userState) {
            if ((this.GetSpectrumLimitsOperationCompleted == null)) {
                this.GetSpectrumLimitsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetSpectrumLimitsOperationCompleted);
            }
            this.InvokeAsync("GetSpectrumLimits", new object[] {
                        keyList}, this.GetSpectrumLimitsOperationCompleted, userState);
        }
        
        private void OnGetSpectrumLimitsOperationCompleted(object arg) {
            if ((this.GetSpectrumLimitsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetSpectrumLimitsCompleted(this, new GetSpectrumLimitsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://norsavex.com/plot/IPlotServer/GetScalarLimits", RequestNamespace="http://norsavex.com/plot", ResponseNamespace="http://norsavex.com/plot")]
        [return: System.Xml.Serialization.SoapElementAttribute("limits")]
        public ScalarLimits[] GetScalarLimits(string[] keyList) {
            object[] results = this.Invoke("GetScalarLimits", new object[] {
                        keyList});
            return ((ScalarLimits[])(results[0]));
        }
        
        public System.IAsyncResult BeginGetScalarLimits(string[] keyList, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetScalarLimits", new object[] {
                        keyList}, callback, asyncState);
        }
        
        public ScalarLimits[] EndGetScalarLimits(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ScalarLimits[])(results[0]));
        }
        
        public void GetScalarLimitsAsync(string[] keyList) {
            this.GetScalarLimitsAsync(keyList, null);
        }
        
        public void GetScalarLimitsAsync(string[] keyList, object userState) {
            if ((this.GetScalarLimitsOperationCompleted == null)) {
                this.GetScalarLimitsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetScalarLimitsOperationCompleted);
            }
            this.InvokeAsync("GetScalarLimits", new object[] {
                        keyList}, this.GetScalarLimitsOperationCompleted, userState);
        }
        
        private void OnGetScalarLimitsOperationCompleted(object arg) {
            if ((this.GetScalarLimitsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetScalarLimitsCompleted(this, new GetScalarLimitsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://norsavex.com/plot/IPlotServer/GetPlotData", RequestNamespace="http://norsavex.com/plot", ResponseNamespace="http://norsavex.com/plot")]
        [return: System.Xml.Serialization.SoapElementAttribute("points")]
        public Point[] GetPlotData(string key, double startTicks, double endTicks, Resolution resolution, int max, BufferAdjust adjustDirection, out CPoint[] cPoints, out Profile[] profList, out Dut[] dutList, out Di[] Dpoints, out Mst[] Mpoints, out SpectrumInfo specInfo, out RuCdInfo RuCdInfo, out SegData[] SegValues) {
            object[] results = this.Invoke("GetPlotData", new object[] {
                        key,
                        startTicks,
                        endTicks,
                        resolution,
                        max,
                        adjustDirection});
            cPoints = ((CPoint[])(results[1]));
            profList = ((Profile[])(results[2]));
            dutList = ((Dut[])(results[3]));
            Dpoints = ((Di[])(results[4]));
            Mpoints = ((Mst[])(results[5]));
            specInfo = ((SpectrumInfo)(results[6]));
            RuCdInfo = ((RuCdInfo)(results[7]));
            SegValues = ((SegData[])(results[8]));
            return ((Point[])(results[0]));
        }
        
        public System.IAsyncResult BeginGetPlotData(string key, double startTicks, double endTicks, Resolution resolution, int max, BufferAdjust adjustDirection, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetPlotData", new object[] {
                        key,
                        startTicks,
                        endTicks,
                        resolution,
                        max,
                        adjustDirection}, callback, asyncState);
        }
        
        public Point[] EndGetPlotData(System.IAsyncResult asyncResult, out CPoint[] cPoints, out Profile[] profList, out Dut[] dutList, out Di[] Dpoints, out Mst[] Mpoints, out SpectrumInfo specInfo, out RuCdInfo RuCdInfo, out SegData[] SegValues) {
            object[] results = this.EndInvoke(asyncResult);
            cPoints = ((CPoint[])(results[1]));
            profList = ((Profile[])(results[2]));
            dutList = ((Dut[])(results[3]));
            Dpoints = ((Di[])(results[4]));
            Mpoints = ((Mst[])(results[5]));
            specInfo = ((SpectrumInfo)(results[6]));
            RuCdInfo = ((RuCdInfo)(results[7]));
            SegValues = ((SegData[])(results[8]));
            return ((Point[])(results[0]));
        }
        
        public void GetPlotDataAsync(string key, double startTicks, double endTicks, Resolution resolution, int max, BufferAdjust adjustDirection) {
            this.GetPlotDataAsync(key, startTicks, endTicks, resolution, max, adjustDirection, null);
        }
        
        public void GetPlotDataAsync(string key, double startTicks, double endTicks, Resolution resolution, int max, BufferAdjust adjustDirection, object userState) {
            if ((this.GetPlotDataOperationCompleted == null)) {
                this.GetPlotDataOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetPlotDataOperationCompleted);
            }
            this.InvokeAsync("GetPlotData", new object[] {
                        key,
                        startTicks,
                        endTicks,
                        resolution,
                        max,
                        adjustDirection}, this.GetPlotDataOperationCompleted, userState);
        }
        
        private void OnGetPlotDataOperationCompleted(object arg) {
            if ((this.GetPlotDataCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetPlotDataCompleted(this, new GetPlotDataCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://norsavex.com/plot/IPlotServer/GetEvents", RequestNamespace="http://norsavex.com/plot", ResponseNamespace="http://norsavex.com/plot")]
        [return: System.Xml.Serialization.SoapElementAttribute("points")]
        public Point[] GetEvents(string key, double startTicks, double endTicks, int numberOfPlotSteps, int max, out CPoint[] cPoints, out Profile[] profList, out Dut[] dutList, out Di[] Dpoints, out Mst[] Mpoints, out SpectrumInfo specInfo, out RuCdInfo RuCdInfo, out SegData[] SegValues) {
            object[] results = this.Invoke("GetEvents", new object[] {
                        key,
                        startTicks,
                        endTicks,
                        numberOfPlotSteps,
                        max});
            cPoints = ((CPoint[])(results[1]));
            profList = ((Profile[])(results[2]));
            dutList = ((Dut[])(results[3]));
            Dpoints = ((Di[])(results[4]));
            Mpoints = ((Mst[])(results[5]));
            specInfo = ((SpectrumInfo)(results[6]));
            RuCdInfo = ((RuCdInfo)(results[7]));
            SegValues = ((SegData[])(results[8]));
            return ((Point[])(results[0]));
        }
        
        public System.IAsyncResult BeginGetEvents(string key, double startTicks, double endTicks, int numberOfPlotSteps, int max, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetEvents", new object[] {
                        key,
                        startTicks,
                        endTicks,
                        numberOfPlotSteps,
                        max}, callback, asyncState);
        }
        
        public Point[] EndGetEvents(System.IAsyncResult asyncResult, out CPoint[] cPoints, out Profile[] profList, out Dut[] dutList, out Di[] Dpoints, out Mst[] Mpoints, out SpectrumInfo specInfo, out RuCdInfo RuCdInfo, out SegData[] SegValues) {
            object[] results = this.EndInvoke(asyncResult);
            cPoints = ((CPoint[])(results[1]));
            profList = ((Profile[])(results[2]));
            dutList = ((Dut[])(results[3]));
            Dpoints = ((Di[])(results[4]));
            Mpoints = ((Mst[])(results[5]));
            specInfo = ((SpectrumInfo)(results[6]));
            RuCdInfo = ((RuCdInfo)(results[7]));
            SegValues = ((SegData[])(results[8]));
            return ((Point[])(results[0]));
        }
        
        public void GetEventsAsync(string key, double startTicks, double endTicks, int numberOfPlotSteps, int max) {
            this.GetEventsAsync(key, startTicks, endTicks, numberOfPlotSteps, max, null);
        }
        
        public void GetEventsAsync(string key, double startTicks, double endTicks, int numberOfPlotSteps, int max, object userState) {
            if ((this.GetEventsOperationCompleted == null)) {
                this.GetEventsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetEventsOperationCompleted);
            }
            this.InvokeAsync("GetEvents", new object[] {
                        key,
                        startTicks,
                        endTicks,
                        numberOfPlotSteps,
                        max}, this.GetEventsOperationCompleted, userState);
        }
        
        private void OnGetEventsOperationCompleted(object arg) {
            if ((this.GetEventsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetEventsCompleted(this, new GetEventsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://norsavex.com/plot/IPlotServer/GetArrayTimes", RequestNamespace="http://norsavex.com/plot", ResponseNamespace="http://norsavex.com/plot")]
        [return: System.Xml.Serialization.SoapElementAttribute("TicksList")]
        public double[] GetArrayTimes(string key, double startTicks, double endTicks, int numberOfPlotSteps, int max) {
            object[] results = this.Invoke("GetArrayTimes", new object[] {
                        key,
                        startTicks,
                        endTicks,
                        numberOfPlotSteps,
                        max});
            return ((double[])(results[0]));
        }
        
        public System.IAsyncResult BeginGetArrayTimes(string key, double startTicks, double endTicks, int numberOfPlotSteps, int max, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetArrayTimes", new object[] {
                        key,
                        startTicks,
                        endTicks,
                        numberOfPlotSteps,
                        max}, callback, asyncState);
        }
        
        public double[] EndGetArrayTimes(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((double[])(results[0]));
        }
        
        public void GetArrayTimesAsync(string key, double startTicks, double endTicks, int numberOfPlotSteps, int max) {
            this.GetArrayTimesAsync(key, startTicks, endTicks, numberOfPlotSteps, max, null);
        }
        
        public void GetArrayTimesAsync(string key, double startTicks, double endTicks, int numberOfPlotSteps, int max, object userState) {
            if ((this.GetArrayTimesOperationCompleted == null)) {
                this.GetArrayTimesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetArrayTimesOperationCompleted);
            }
            this.InvokeAsync("GetArrayTimes", new object[] {
                        key,
                        startTicks,
                        endTicks,
                        numberOfPlotSteps,
                        max}, this.GetArrayTimesOperationCompleted, userState);
        }
        
        private void OnGetArrayTimesOperationCompleted(object arg) {
            if ((this.GetArrayTimesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetArrayTimesCompleted(this, new GetArrayTimesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://norsavex.com/plot/IPlotServer/GetEventsSet", RequestNamespace="http://norsavex.com/plot", ResponseNamespace="http://norsavex.com/plot")]
        [return: System.Xml.Serialization.SoapElementAttribute("PlotArrayList")]
        public PlotAllUnion[] GetEventsSet(Query[] QueryList) {
            object[] results = this.Invoke("GetEventsSet", new object[] {
                        QueryList});
            return ((PlotAllUnion[])(results[0]));
        }
        
        public System.IAsyncResult BeginGetEventsSet(Query[] QueryList, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetEventsSet", new object[] {
                        QueryList}, callback, asyncState);
        }
        
        public PlotAllUnion[] EndGetEventsSet(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((PlotAllUnion[])(results[0]));
        }
        
        public void GetEventsSetAsync(Query[] QueryList) {
            this.GetEventsSetAsync(QueryList, null);
        }
        
        public void GetEventsSetAsync(Query[] QueryList, object userState) {
            if ((this.GetEventsSetOperationCompleted == null)) {
                this.GetEventsSetOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetEventsSetOperationCompleted);
            }
            this.InvokeAsync("GetEventsSet", new object[] {
                        QueryList}, this.GetEventsSetOperationCompleted, userState);
        }
        
        private void OnGetEventsSetOperationCompleted(object arg) {
            if ((this.GetEventsSetCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetEventsSetCompleted(this, new GetEventsSetCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://norsavex.com/plot/IPlotServer/GetEventsOnlySet", RequestNamespace="http://norsavex.com/plot", ResponseNamespace="http://norsavex.com/plot")]
        [return: System.Xml.Serialization.SoapElementAttribute("PlotArrayList")]
        public PlotAllUnion[] GetEventsOnlySet(EventsOnly[] QueryList) {
            object[] results = this.Invoke("GetEventsOnlySet", new object[] {
                        QueryList});
            return ((PlotAllUnion[])(results[0]));
        }
        
        public System.IAsyncResult BeginGetEventsOnlySet(EventsOnly[] QueryList, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetEventsOnlySet", new object[] {
                        QueryList}, callback, asyncState);
        }
        
        public PlotAllUnion[] EndGetEventsOnlySet(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((PlotAllUnion[])(results[0]));
        }
        
        public void GetEventsOnlySetAsync(EventsOnly[] QueryList) {
            this.GetEventsOnlySetAsync(QueryList, null);
        }
        
        public void GetEventsOnlySetAsync(EventsOnly[] QueryList, object userState) {
            if ((this.GetEventsOnlySetOperationCompleted == null)) {
                this.GetEventsOnlySetOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetEventsOnlySetOperationCompleted);
            }
            this.InvokeAsync("GetEventsOnlySet", new object[] {
                        QueryList}, this.GetEventsOnlySetOperationCompleted, userState);
        }
        
        private void OnGetEventsOnlySetOperationCompleted(object arg) {
            if ((this.GetEventsOnlySetCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetEventsOnlySetCompleted(this, new GetEventsOnlySetCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://norsavex.com/plot/IPlotServer/GetLastTimeSet", RequestNamespace="http://norsavex.com/plot", ResponseNamespace="http://norsavex.com/plot")]
        [return: System.Xml.Serialization.SoapElementAttribute("TicksList")]
        public double[] GetLastTimeSet(KeyAndKind[] KkList) {
            object[] results = this.Invoke("GetLastTimeSet", new object[] {
                        KkList});
            return ((double[])(results[0]));
        }
        
        public System.IAsyncResult BeginGetLastTimeSet(KeyAndKind[] KkList, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetLastTimeSet", new object[] {
                        KkList}, callback, asyncState);
        }
        
        public double[] EndGetLastTimeSet(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((double[])(results[0]));
        }
        
        public void GetLastTimeSetAsync(KeyAndKind[] KkList) {
            this.GetLastTimeSetAsync(KkList, null);
        }
        
        public void GetLastTimeSetAsync(KeyAndKind[] KkList, object userState) {
            if ((this.GetLastTimeSetOperationCompleted == null)) {
                this.GetLastTimeSetOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetLastTimeSetOperationCompleted);
            }
            this.InvokeAsync("GetLastTimeSet", new object[] {
                        KkList}, this.GetLastTimeSetOperationCompleted, userState);
        }
        
        private void OnGetLastTimeSetOperationCompleted(object arg) {
            if ((this.GetLastTimeSetCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetLastTimeSetCompleted(this, new GetLastTimeSetCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://norsavex.com/plot/IPlotServer/GetLastTimeEventsSet", RequestNamespace="http://norsavex.com/plot", ResponseNamespace="http://norsavex.com/plot")]
        [return: System.Xml.Serialization.SoapElementAttribute("PlotArrayList")]
        public PlotAllUnion[] GetLastTimeEventsSet(KeyAndKind[] KkList) {
            object[] results = this.Invoke("GetLastTimeEventsSet", new object[] {
                        KkList});
            return ((PlotAllUnion[])(results[0]));
        }
        
        public System.IAsyncResult BeginGetLastTimeEventsSet(KeyAndKind[] KkList, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetLastTimeEventsSet", new object[] {
                        KkList}, callback, asyncState);
        }
        
        public PlotAllUnion[] EndGetLastTimeEventsSet(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((PlotAllUnion[])(results[0]));
        }
        
        public void GetLastTimeEventsSetAsync(KeyAndKind[] KkList) {
            this.GetLastTimeEventsSetAsync(KkList, null);
        }
        
        public void GetLastTimeEventsSetAsync(KeyAndKind[] KkList, object userState) {
            if ((this.GetLastTimeEventsSetOperationCompleted == null)) {
                this.GetLastTimeEventsSetOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetLastTimeEventsSetOperationCompleted);
            }
            this.InvokeAsync("GetLastTimeEventsSet", new object[] {
                        KkList}, this.GetLastTimeEventsSetOperationCompleted, userState);
        }
        
        private void OnGetLastTimeEventsSetOperationCompleted(object arg) {
            if ((this.GetLastTimeEventsSetCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetLastTimeEventsSetCompleted(this, new GetLastTimeEventsSetCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/plot")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class Point {
        
        private double pTimeField;
        
        private float pValField;
        
        public double pTime {
            get {
                return this.pTimeField;
            }
            set {
                this.pTimeField = value;
            }
        }
        
        public float pVal {
            get {
                return this.pValField;
            }
            set {
                this.pValField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/plot")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class KeyAndKind {
        
        private eventkind kindField;
        
        private string keyField;
        
        public eventkind kind {
            get {
                return this.kindField;
            }
            set {
                this.kindField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string key {
            get {
                return this.keyField;
            }
            set {
                this.keyField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/plot")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class EventsOnly {
        
        private string keyField;
        
        private double startTicksField;
        
        private double endTicksField;
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string key {
            get {
                return this.keyField;
            }
            set {
                this.keyField = value;
            }
        }
        
        public double startTicks {
            get {
                return this.startTicksField;
            }
            set {
                this.startTicksField = value;
            }
        }
        
        public double endTicks {
            get {
                return this.endTicksField;
            }
            set {
                this.endTicksField = value;
            }
        }
    }
}
