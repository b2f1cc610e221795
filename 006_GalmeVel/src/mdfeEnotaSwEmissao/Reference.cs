namespace GalmeVel.mdfeEnotaSwEmissao {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="mdfeEnotaSwEmissaoSoap", Namespace="https://mdfe.servico.example/mdfeEnotaSwEmissao")]
    public class mdfeEnotaSwEmissao : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public mdfeEnotaSwEmissao() {
            this.Url = global::GalmeVel.Properties.Settings.Default.GalmeVel_mdfeEnotaSwEmissao_mdfeEnotaSwEmissao;
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://mdfe.servico.example/mdfeEnotaSwEmissao/LoteEnviar", RequestNamespace="https://mdfe.servico.example/mdfeEnotaSwEmissao", ResponseNamespace="https://mdfe.servico.example/mdfeEnotaSwEmissao", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string LoteEnviar(string strXml) {
            object[] results = this.Invoke("LoteEnviar", new object[] {
                        strXml});
            return ((string)(results[0]));
        }
    }
}
