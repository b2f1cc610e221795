namespace GalmeVel.nfceObrarixSwEmissao {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="nfceObrarixSwEmissaoSoap", Namespace="https://nfce.servico.example/nfceObrarixSwEmissao")]
    public class nfceObrarixSwEmissao : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public nfceObrarixSwEmissao() {
            this.Url = global::GalmeVel.Properties.Settings.Default.GalmeVel_nfceObrarixSwEmissao_nfceObrarixSwEmissao;
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://nfce.servico.example/nfceObrarixSwEmissao/consultaProtocolo", RequestNamespace="https://nfce.servico.example/nfceObrarixSwEmissao", ResponseNamespace="https://nfce.servico.example/nfceObrarixSwEmissao", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string consultaProtocolo(string strXml) {
            object[] results = this.Invoke("consultaProtocolo", new object[] {
                        strXml});
            return ((string)(results[0]));
        }
    }
}
