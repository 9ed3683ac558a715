namespace BRAVEDORMailMerger.localhost {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.17929")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="ServiceSoap", Namespace="http://tempuri.org/")]
    public partial class Service : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback WriteHistory2OperationCompleted;
        
        /// <remarks/>
        public Service() {
            this.Url = "http://localhost/APFWOutlookSrvc/Service.asmx";
        }
        
        /// <remarks/>
        public event WriteHistory2CompletedEventHandler WriteHistory2Completed;
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/WriteHistory2", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string WriteHistory2(string database, string user, string password, string[] contactIds, string regarding, string details, string historyType, string attachmentName, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] attachment) {
            object[] results = this.Invoke("WriteHistory2", new object[] {
                        database,
                        user,
                        password,
                        contactIds,
                        regarding,
                        details,
                        historyType,
                        attachmentName,
                        attachment});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void WriteHistory2Async(string database, string user, string password, string[] contactIds, string regarding, string details, string historyType, string attachmentName, byte[] attachment) {
            this.WriteHistory2Async(database, user, password, contactIds, regarding, details, historyType, attachmentName, attachment, null);
        }
        
        /// <remarks/>
        public void WriteHistory2Async(string database, string user, string password, string[] contactIds, string regarding, string details, string historyType, string attachmentName, byte[] attachment, object userState) {
            if ((this.WriteHistory2OperationCompleted == null)) {
                this.WriteHistory2OperationCompleted = new System.Threading.SendOrPostCallback(this.OnWriteHistory2OperationCompleted);
            }
            this.InvokeAsync("WriteHistory2", new object[] {
                        database,
                        user,
                        password,
                        contactIds,
                        regarding,
                        details,
                        historyType,
                        attachmentName,
                        attachment}, this.WriteHistory2OperationCompleted, userState);
        }
        
        private void OnWriteHistory2OperationCompleted(object arg) {
            if ((this.WriteHistory2Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.WriteHistory2Completed(this, new WriteHistory2CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.17929")]
    public delegate void WriteHistory2CompletedEventHandler(object sender, WriteHistory2CompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.17929")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class WriteHistory2CompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal WriteHistory2CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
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
    }
}
