namespace GalmeVel.nfeEnotaSwManifestacaoDestinatario {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="nfeEnotaSwManifestacaoDestinatarioSoap", Namespace="https://nfe.servico.example/nfeEnotaSwManifestacaoDestinatario")]
    public class nfeEnotaSwManifestacaoDestinatario : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public nfeEnotaSwManifestacaoDestinatario() {
            this.Url = global::GalmeVel.Properties.Settings.Default.GalmeVel_nfeEnotaSwManifestacaoDestinatario_nfeEnotaSwManifestacaoDestinatario;
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://nfe.servico.example/nfeEnotaSwManifestacaoDestinatario/ManifestacaoDestinatario", RequestNamespace="https://nfe.servico.example/nfeEnotaSwManifestacaoDestinatario", ResponseNamespace="https://nfe.servico.example/nfeEnotaSwManifestacaoDestinatario", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string ManifestacaoDestinatario(string strXml) {
            object[] results = this.Invoke("ManifestacaoDestinatario", new object[] {
                        strXml});
            return ((string)(results[0]));
        }
    }
}
