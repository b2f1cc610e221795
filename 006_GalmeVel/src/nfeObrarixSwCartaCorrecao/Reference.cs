namespace GalmeVel.nfeObrarixSwCartaCorrecao {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="nfeObrarixSwCartaCorrecaoSoap", Namespace="https://nfe.servico.example/nfeObrarixSwCartaCorrecao")]
    public class nfeObrarixSwCartaCorrecao : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public nfeObrarixSwCartaCorrecao() {
            this.Url = global::GalmeVel.Properties.Settings.Default.GalmeVel_nfeObrarixSwCartaCorrecao_nfeObrarixSwCartaCorrecao;
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://nfe.servico.example/nfeObrarixSwCartaCorrecao/cartaCorrecaoEletronica", RequestNamespace="https://nfe.servico.example/nfeObrarixSwCartaCorrecao", ResponseNamespace="https://nfe.servico.example/nfeObrarixSwCartaCorrecao", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string cartaCorrecaoEletronica(string strXml) {
            object[] results = this.Invoke("cartaCorrecaoEletronica", new object[] {
                        strXml});
            return ((string)(results[0]));
        }
    }
}
