namespace GalmeVel.nfeObrarixSwInutilizacao {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="nfeObrarixSwInutilizacaoSoap", Namespace="https://nfe.servico.example/nfeObrarixSwInutilizacao")]
    public class nfeObrarixSwInutilizacao : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public nfeObrarixSwInutilizacao() {
            this.Url = global::GalmeVel.Properties.Settings.Default.GalmeVel_nfeObrarixSwInutilizacao_nfeObrarixSwInutilizacao;
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://nfe.servico.example/nfeObrarixSwInutilizacao/Execute", RequestNamespace="https://nfe.servico.example/nfeObrarixSwInutilizacao", ResponseNamespace="https://nfe.servico.example/nfeObrarixSwInutilizacao", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string Execute(string strXml) {
            object[] results = this.Invoke("Execute", new object[] {
                        strXml});
            return ((string)(results[0]));
        }
    }
}
