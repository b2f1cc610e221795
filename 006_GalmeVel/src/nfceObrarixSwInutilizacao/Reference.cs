namespace GalmeVel.nfceObrarixSwInutilizacao {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="nfceObrarixSwInutilizacaoSoap", Namespace="https://nfce.servico.example/nfceObrarixSwInutilizacao")]
    public class nfceObrarixSwInutilizacao : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public nfceObrarixSwInutilizacao() {
            this.Url = global::GalmeVel.Properties.Settings.Default.GalmeVel_nfceObrarixSwInutilizacao_nfceObrarixSwInutilizacao;
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://nfce.servico.example/nfceObrarixSwInutilizacao/Execute", RequestNamespace="https://nfce.servico.example/nfceObrarixSwInutilizacao", ResponseNamespace="https://nfce.servico.example/nfceObrarixSwInutilizacao", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string Execute(string strXml) {
            object[] results = this.Invoke("Execute", new object[] {
                        strXml});
            return ((string)(results[0]));
        }
    }
}
