namespace GalmeVel.cteObrarixSwInutilizacao {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="cteObrarixSwInutilizacaoSoap", Namespace="https://cte.servico.example/cteObrarixSwInutilizacao")]
    public class cteObrarixSwInutilizacao : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public cteObrarixSwInutilizacao() {
            this.Url = global::GalmeVel.Properties.Settings.Default.GalmeVel_cteObrarixSwInutilizacao_cteObrarixSwInutilizacao;
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://cte.servico.example/cteObrarixSwInutilizacao/cteInutilizar", RequestNamespace="https://cte.servico.example/cteObrarixSwInutilizacao", ResponseNamespace="https://cte.servico.example/cteObrarixSwInutilizacao", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string cteInutilizar(string strXml) {
            object[] results = this.Invoke("cteInutilizar", new object[] {
                        strXml});
            return ((string)(results[0]));
        }
    }
}
