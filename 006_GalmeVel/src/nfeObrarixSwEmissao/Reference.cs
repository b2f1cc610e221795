namespace GalmeVel.nfeObrarixSwEmissao {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="nfeObrarixSwEmissaoSoap", Namespace="https://nfe.servico.example/nfeObrarixSwEmissao")]
    public class nfeObrarixSwEmissao : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public nfeObrarixSwEmissao() {
            this.Url = global::GalmeVel.Properties.Settings.Default.GalmeVel_nfeObrarixSwEmissao_nfeObrarixSwEmissao;
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://nfe.servico.example/nfeObrarixSwEmissao/consultaProtocolo", RequestNamespace="https://nfe.servico.example/nfeObrarixSwEmissao", ResponseNamespace="https://nfe.servico.example/nfeObrarixSwEmissao", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string consultaProtocolo(string strXml) {
            object[] results = this.Invoke("consultaProtocolo", new object[] {
                        strXml});
            return ((string)(results[0]));
        }
    }
}
