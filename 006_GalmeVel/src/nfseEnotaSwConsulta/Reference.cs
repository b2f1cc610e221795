namespace GalmeVel.nfseEnotaSwConsulta {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="nfseEnotaSwConsultaSoap", Namespace="https://nfse.servico.example/nfseEnotaSwConsulta")]
    public class nfseEnotaSwConsulta : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback consultarNFSeAntigoOperationCompleted;
        
        private System.Threading.SendOrPostCallback consultarNFSeOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        private ConsultarNFSeAntigoCompletedEventHandler consultarNFSeAntigoCompleted;
        
        private ConsultarNFSeCompletedEventHandler consultarNFSeCompleted;
        
        public nfseEnotaSwConsulta() {
    Core.Marker297.gjn(this, Core.ConsultaUrlSetting.dhz(Core.DefaultUrlSource.hrt()));
            if ((this.IsLocalFileSystemWebService(Core.Marker299.gjt(this)) == true)) {
    Core.ConsultaCredentialsSetter.den(this, true);
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public string Url {
            get {
                return ((string)(Core.ServiceUrlGetter.hrx(this)));
            }
            set {
                if ((((this.IsLocalFileSystemWebService(Core.ServiceUrlGetter.hrx(this)) == true) 
                            && (this.useDefaultCredentialsSetExplicitly == false)) 
                            && (this.IsLocalFileSystemWebService(value) == false))) {
    Core.CredentialsSetter.hsf(this, false);
                }
    Core.ServiceUrlSetter.hsb(this, value);
            }
        }
        
        public bool UseDefaultCredentials {
            get {
                return ((bool)(Core.CredentialsGetter.hsj(this)));
            }
            set {
    Core.CredentialsSetter.hsf(this, value);
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public event ConsultarNFSeAntigoCompletedEventHandler ConsultarNFSeAntigoCompleted {
            add {
                ConsultarNFSeAntigoCompletedEventHandler current = this.consultarNFSeAntigoCompleted;
                ConsultarNFSeAntigoCompletedEventHandler previous;
                do {
                    previous = current;
                    ConsultarNFSeAntigoCompletedEventHandler combined = ((ConsultarNFSeAntigoCompletedEventHandler)(Core.DelegateCombiner.efr(previous, value)));
                    current = ((ConsultarNFSeAntigoCompletedEventHandler)(System.Threading.Interlocked.CompareExchange(ref this.consultarNFSeAntigoCompleted, combined, previous)));
                }
                while (((object)current != (object)previous));
            }
            remove {
                ConsultarNFSeAntigoCompletedEventHandler current = this.consultarNFSeAntigoCompleted;
                ConsultarNFSeAntigoCompletedEventHandler previous;
                do {
                    previous = current;
                    ConsultarNFSeAntigoCompletedEventHandler combined = ((ConsultarNFSeAntigoCompletedEventHandler)(Core.DelegateRemover.hsn(previous, value)));
                    current = ((ConsultarNFSeAntigoCompletedEventHandler)(System.Threading.Interlocked.CompareExchange(ref this.consultarNFSeAntigoCompleted, combined, previous)));
                }
                while (((object)current != (object)previous));
            }
        }
        
        public event ConsultarNFSeCompletedEventHandler ConsultarNFSeCompleted {
            add {
                ConsultarNFSeCompletedEventHandler current = this.consultarNFSeCompleted;
                ConsultarNFSeCompletedEventHandler previous;
                do {
                    previous = current;
                    ConsultarNFSeCompletedEventHandler combined = ((ConsultarNFSeCompletedEventHandler)(Core.DelegateCombiner.efr(previous, value)));
                    current = ((ConsultarNFSeCompletedEventHandler)(System.Threading.Interlocked.CompareExchange(ref this.consultarNFSeCompleted, combined, previous)));
                }
                while (((object)current != (object)previous));
            }
            remove {
                ConsultarNFSeCompletedEventHandler current = this.consultarNFSeCompleted;
                ConsultarNFSeCompletedEventHandler previous;
                do {
                    previous = current;
                    ConsultarNFSeCompletedEventHandler combined = ((ConsultarNFSeCompletedEventHandler)(Core.DelegateRemover.hsn(previous, value)));
                    current = ((ConsultarNFSeCompletedEventHandler)(System.Threading.Interlocked.CompareExchange(ref this.consultarNFSeCompleted, combined, previous)));
                }
                while (((object)current != (object)previous));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://nfse.servico.example/nfseEnotaSwConsulta/ConsultarNFSeAntigo", RequestNamespace="https://nfse.servico.example/nfseEnotaSwConsulta", ResponseNamespace="https://nfse.servico.example/nfseEnotaSwConsulta", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string ConsultarNFSeAntigo(string strConsultaNfe) {
    nfseEnotaSwConsulta client = this;
    string methodName = Core.EmbeddedResourceLoader.cbx(18287);
    object[] results;
            object[] parameters = new object[1];
    parameters[0] = strConsultaNfe;
results = Core.SoapInvoker.hsr(client, methodName, parameters);
            return ((string)(results[0]));
        }
        
        public void ConsultarNFSeAntigoAsync(string strConsultaNfe) {
    Core.ConsultaAntigoAsyncInvoker.dll(this, strConsultaNfe, null);
        }
        
        public void ConsultarNFSeAntigoAsync(string strConsultaNfe, object userState) {
            if ((this.consultarNFSeAntigoOperationCompleted == null)) {
                this.consultarNFSeAntigoOperationCompleted = new System.Threading.SendOrPostCallback(this.OnConsultarNFSeAntigoOperationCompleted);
            }
    nfseEnotaSwConsulta client = this;
    string methodName = Core.EmbeddedResourceLoader.cbx(18287);
    object[] parameters = new object[1];
    parameters[0] = strConsultaNfe;
Core.SoapCallbackInvoker.hsz(client, methodName, parameters, this.consultarNFSeAntigoOperationCompleted, userState);
        }
        
        private void OnConsultarNFSeAntigoOperationCompleted(object arg) {
            if ((this.consultarNFSeAntigoCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
    Core.Marker331.gmh(this.consultarNFSeAntigoCompleted, this, Core.Marker440.gvb(Core.Clover.cqb(invokeArgs), Core.Parcel.cmn(invokeArgs), Core.Marker253.gfx(invokeArgs), Core.ResultGetter.htl(invokeArgs)));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://nfse.servico.example/nfseEnotaSwConsulta/ConsultarNFSe", RequestNamespace="https://nfse.servico.example/nfseEnotaSwConsulta", ResponseNamespace="https://nfse.servico.example/nfseEnotaSwConsulta", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string ConsultarNFSe(string strConsultaNfe) {
    nfseEnotaSwConsulta client = this;
    string methodName = Core.EmbeddedResourceLoader.cbx(18326);
    object[] results;
            object[] parameters = new object[1];
    parameters[0] = strConsultaNfe;
results = Core.SoapInvoker.hsr(client, methodName, parameters);
            return ((string)(results[0]));
        }
        
        public void ConsultarNFSeAsync(string strConsultaNfe) {
    Core.ConsultaAsyncInvoker.heb(this, strConsultaNfe, null);
        }
        
        public void ConsultarNFSeAsync(string strConsultaNfe, object userState) {
            if ((this.consultarNFSeOperationCompleted == null)) {
                this.consultarNFSeOperationCompleted = new System.Threading.SendOrPostCallback(this.OnConsultarNFSeOperationCompleted);
            }
    nfseEnotaSwConsulta client = this;
    string methodName = Core.EmbeddedResourceLoader.cbx(18326);
    object[] parameters = new object[1];
    parameters[0] = strConsultaNfe;
Core.SoapCallbackInvoker.hsz(client, methodName, parameters, this.consultarNFSeOperationCompleted, userState);
        }
        
        private void OnConsultarNFSeOperationCompleted(object arg) {
            if ((this.consultarNFSeCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
    Core.ConsultaCompletedRaiser.hmv(this.consultarNFSeCompleted, this, Core.ConsultaEventArgsFactory.hvl(Core.Clover.cqb(invokeArgs), Core.Parcel.cmn(invokeArgs), Core.Marker253.gfx(invokeArgs), Core.ResultGetter.htl(invokeArgs)));
            }
        }
        
        public new void CancelAsync(object userState) {
    Core.AsyncCanceller.ctn(this, userState);
        }
        
        private bool IsLocalFileSystemWebService(string url) {
            System.Uri uri;
            bool result = (!(url == null) 
                        && !(Core.Zenith.cnx(url, string.Empty)));
            if ((result == false)) {
                return false;
            }
uri = Core.UriFactory.dhj(url);
result = ((Core.UriPortGetter.ddx(uri) < 1024) 
                        || Core.StringCompareHelper.cwz(Core.UriHostGetter.dal(uri), Core.EmbeddedResourceLoader.cbx(17749), System.StringComparison.OrdinalIgnoreCase) != 0);
            if ((result == false)) {
                return true;
            }
            return false;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void ConsultarNFSeAntigoCompletedEventHandler(object sender, ConsultarNFSeAntigoCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class ConsultarNFSeAntigoCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        
        internal ConsultarNFSeAntigoCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public string Result {
            get {
    Core.CompletionWaiter.dkv(this);
                return ((string)(this.results[0]));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void ConsultarNFSeCompletedEventHandler(object sender, ConsultarNFSeCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class ConsultarNFSeCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        
        internal ConsultarNFSeCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public string Result {
            get {
    Core.CompletionWaiter.dkv(this);
                return ((string)(this.results[0]));
            }
        }
    }
}
