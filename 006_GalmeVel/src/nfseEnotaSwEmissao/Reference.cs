namespace GalmeVel.nfseEnotaSwEmissao {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="nfseEnotaSwEmissaoSoap", Namespace="https://nfse.servico.example/nfseEnotaSwEmissao")]
    public class nfseEnotaSwEmissao : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback emitirNFSeGenericoOperationCompleted;
        
        private System.Threading.SendOrPostCallback emitirNFSeOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        private EmitirNFSeGenericoCompletedEventHandler emitirNFSeGenericoCompleted;
        
        private EmitirNFSeCompletedEventHandler emitirNFSeCompleted;
        
        public nfseEnotaSwEmissao() {
    Core.Marker305.gkh(this, Core.EmissaoUrlSetting.dsn(Core.DefaultUrlSource.hrt()));
            if ((this.IsLocalFileSystemWebService(Core.Marker245.gff(this)) == true)) {
    Core.EmissaoCredentialsSetter.doz(this, true);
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
        
        public event EmitirNFSeGenericoCompletedEventHandler EmitirNFSeGenericoCompleted {
            add {
                EmitirNFSeGenericoCompletedEventHandler current = this.emitirNFSeGenericoCompleted;
                EmitirNFSeGenericoCompletedEventHandler previous;
                do {
                    previous = current;
                    EmitirNFSeGenericoCompletedEventHandler combined = ((EmitirNFSeGenericoCompletedEventHandler)(Core.DelegateCombiner.efr(previous, value)));
                    current = ((EmitirNFSeGenericoCompletedEventHandler)(System.Threading.Interlocked.CompareExchange(ref this.emitirNFSeGenericoCompleted, combined, previous)));
                }
                while (((object)current != (object)previous));
            }
            remove {
                EmitirNFSeGenericoCompletedEventHandler current = this.emitirNFSeGenericoCompleted;
                EmitirNFSeGenericoCompletedEventHandler previous;
                do {
                    previous = current;
                    EmitirNFSeGenericoCompletedEventHandler combined = ((EmitirNFSeGenericoCompletedEventHandler)(Core.DelegateRemover.hsn(previous, value)));
                    current = ((EmitirNFSeGenericoCompletedEventHandler)(System.Threading.Interlocked.CompareExchange(ref this.emitirNFSeGenericoCompleted, combined, previous)));
                }
                while (((object)current != (object)previous));
            }
        }
        
        public event EmitirNFSeCompletedEventHandler EmitirNFSeCompleted {
            add {
                EmitirNFSeCompletedEventHandler current = this.emitirNFSeCompleted;
                EmitirNFSeCompletedEventHandler previous;
                do {
                    previous = current;
                    EmitirNFSeCompletedEventHandler combined = ((EmitirNFSeCompletedEventHandler)(Core.DelegateCombiner.efr(previous, value)));
                    current = ((EmitirNFSeCompletedEventHandler)(System.Threading.Interlocked.CompareExchange(ref this.emitirNFSeCompleted, combined, previous)));
                }
                while (((object)current != (object)previous));
            }
            remove {
                EmitirNFSeCompletedEventHandler current = this.emitirNFSeCompleted;
                EmitirNFSeCompletedEventHandler previous;
                do {
                    previous = current;
                    EmitirNFSeCompletedEventHandler combined = ((EmitirNFSeCompletedEventHandler)(Core.DelegateRemover.hsn(previous, value)));
                    current = ((EmitirNFSeCompletedEventHandler)(System.Threading.Interlocked.CompareExchange(ref this.emitirNFSeCompleted, combined, previous)));
                }
                while (((object)current != (object)previous));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://nfse.servico.example/nfseEnotaSwEmissao/EmitirNFSeGenerico", RequestNamespace="https://nfse.servico.example/nfseEnotaSwEmissao", ResponseNamespace="https://nfse.servico.example/nfseEnotaSwEmissao", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string EmitirNFSeGenerico(string strXmlEnviNfe) {
    nfseEnotaSwEmissao client = this;
    string methodName = Core.EmbeddedResourceLoader.cbx(18353);
    object[] results;
            object[] parameters = new object[1];
    parameters[0] = strXmlEnviNfe;
results = Core.SoapInvoker.hsr(client, methodName, parameters);
            return ((string)(results[0]));
        }
        
        public void EmitirNFSeGenericoAsync(string strXmlEnviNfe) {
    Core.EmissaoGenericoAsyncInvoker.dvz(this, strXmlEnviNfe, null);
        }
        
        public void EmitirNFSeGenericoAsync(string strXmlEnviNfe, object userState) {
            if ((this.emitirNFSeGenericoOperationCompleted == null)) {
                this.emitirNFSeGenericoOperationCompleted = new System.Threading.SendOrPostCallback(this.OnEmitirNFSeGenericoOperationCompleted);
            }
    nfseEnotaSwEmissao client = this;
    string methodName = Core.EmbeddedResourceLoader.cbx(18353);
    object[] parameters = new object[1];
    parameters[0] = strXmlEnviNfe;
Core.SoapCallbackInvoker.hsz(client, methodName, parameters, this.emitirNFSeGenericoOperationCompleted, userState);
        }
        
        private void OnEmitirNFSeGenericoOperationCompleted(object arg) {
            if ((this.emitirNFSeGenericoCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
    Core.EmissaoGenericoCompletedRaiser.dzl(this.emitirNFSeGenericoCompleted, this, Core.EmissaoGenericoEventArgsFactory.ecx(Core.Clover.cqb(invokeArgs), Core.Parcel.cmn(invokeArgs), Core.Marker253.gfx(invokeArgs), Core.ResultGetter.htl(invokeArgs)));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://nfse.servico.example/nfseEnotaSwEmissao/EmitirNFSe", RequestNamespace="https://nfse.servico.example/nfseEnotaSwEmissao", ResponseNamespace="https://nfse.servico.example/nfseEnotaSwEmissao", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string EmitirNFSe(string strXmlEnviNfe) {
    nfseEnotaSwEmissao client = this;
    string methodName = Core.EmbeddedResourceLoader.cbx(18390);
    object[] results;
            object[] parameters = new object[1];
    parameters[0] = strXmlEnviNfe;
results = Core.SoapInvoker.hsr(client, methodName, parameters);
            return ((string)(results[0]));
        }
        
        public void EmitirNFSeAsync(string strXmlEnviNfe) {
    Core.EmissaoAsyncInvoker.egl(this, strXmlEnviNfe, null);
        }
        
        public void EmitirNFSeAsync(string strXmlEnviNfe, object userState) {
            if ((this.emitirNFSeOperationCompleted == null)) {
                this.emitirNFSeOperationCompleted = new System.Threading.SendOrPostCallback(this.OnEmitirNFSeOperationCompleted);
            }
    nfseEnotaSwEmissao client = this;
    string methodName = Core.EmbeddedResourceLoader.cbx(18390);
    object[] parameters = new object[1];
    parameters[0] = strXmlEnviNfe;
Core.SoapCallbackInvoker.hsz(client, methodName, parameters, this.emitirNFSeOperationCompleted, userState);
        }
        
        private void OnEmitirNFSeOperationCompleted(object arg) {
            if ((this.emitirNFSeCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
    Core.EmissaoCompletedRaiser.ejz(this.emitirNFSeCompleted, this, Core.EmissaoEventArgsFactory.enl(Core.Clover.cqb(invokeArgs), Core.Parcel.cmn(invokeArgs), Core.Marker253.gfx(invokeArgs), Core.ResultGetter.htl(invokeArgs)));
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
    public delegate void EmitirNFSeGenericoCompletedEventHandler(object sender, EmitirNFSeGenericoCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class EmitirNFSeGenericoCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        
        internal EmitirNFSeGenericoCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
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
    public delegate void EmitirNFSeCompletedEventHandler(object sender, EmitirNFSeCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class EmitirNFSeCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        
        internal EmitirNFSeCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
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
