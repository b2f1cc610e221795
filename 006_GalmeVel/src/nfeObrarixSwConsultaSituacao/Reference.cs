namespace GalmeVel.nfeObrarixSwConsultaSituacao {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="nfeObrarixSwConsultaSituacaoSoap", Namespace="https://nfe.servico.example/nfeObrarixSwConsultaSituacao")]
    public class nfeObrarixSwConsultaSituacao : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public nfeObrarixSwConsultaSituacao() {
            this.Url = global::GalmeVel.Properties.Settings.Default.GalmeVel_nfeObrarixSwConsultaSituacao_nfeObrarixSwConsultaSituacao;
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://nfe.servico.example/nfeObrarixSwConsultaSituacao/consultarSituacao", RequestNamespace="https://nfe.servico.example/nfeObrarixSwConsultaSituacao", ResponseNamespace="https://nfe.servico.example/nfeObrarixSwConsultaSituacao", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string consultarSituacao(string strXml) {
            object[] results = this.Invoke("consultarSituacao", new object[] {
                        strXml});
            return ((string)(results[0]));
        }
    }
}
