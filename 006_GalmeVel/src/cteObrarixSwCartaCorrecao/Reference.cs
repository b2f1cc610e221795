namespace GalmeVel.cteObrarixSwCartaCorrecao {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="cteObrarixSwCartaCorrecaoSoap", Namespace="https://cte.servico.example/cteObrarixSwCartaCorrecao")]
    public class cteObrarixSwCartaCorrecao : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public cteObrarixSwCartaCorrecao() {
            this.Url = global::GalmeVel.Properties.Settings.Default.GalmeVel_cteObrarixSwCartaCorrecao_cteObrarixSwCartaCorrecao;
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://cte.servico.example/cteObrarixSwCartaCorrecao/cteCC", RequestNamespace="https://cte.servico.example/cteObrarixSwCartaCorrecao", ResponseNamespace="https://cte.servico.example/cteObrarixSwCartaCorrecao", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string cteCC(string strXml) {
            object[] results = this.Invoke("cteCC", new object[] {
                        strXml});
            return ((string)(results[0]));
        }
    }
}
