namespace GalmeVel.nfseEnotaSwCancelar {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="nfseEnotaSwCancelarSoap", Namespace="https://nfse.servico.example/nfseEnotaSwCancelar")]
    public class nfseEnotaSwCancelar : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public nfseEnotaSwCancelar() {
            this.Url = global::GalmeVel.Properties.Settings.Default.GalmeVel_nfseEnotaSwCancelar_nfseEnotaSwCancelar;
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://nfse.servico.example/nfseEnotaSwCancelar/CancelarNFSe", RequestNamespace="https://nfse.servico.example/nfseEnotaSwCancelar", ResponseNamespace="https://nfse.servico.example/nfseEnotaSwCancelar", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string CancelarNFSe(string strXml) {
            object[] results = this.Invoke("CancelarNFSe", new object[] {
                        strXml});
            return ((string)(results[0]));
        }
    }
}
