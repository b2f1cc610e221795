namespace GalmeVel.cteObrarixSwEmissao {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="cteObrarixSwEmissaoSoap", Namespace="https://cte.servico.example/cteObrarixSwEmissao")]
    public class cteObrarixSwEmissao : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public cteObrarixSwEmissao() {
            this.Url = global::GalmeVel.Properties.Settings.Default.GalmeVel_cteObrarixSwEmissao_cteObrarixSwEmissao;
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://cte.servico.example/cteObrarixSwEmissao/cteAprovar", RequestNamespace="https://cte.servico.example/cteObrarixSwEmissao", ResponseNamespace="https://cte.servico.example/cteObrarixSwEmissao", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string cteAprovar(string strXml) {
            object[] results = this.Invoke("cteAprovar", new object[] {
                        strXml});
            return ((string)(results[0]));
        }
    }
}
