namespace GalmeVel.nfeObrarixSwGeral {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="nfeObrarixSwGeralSoap", Namespace="https://nfe.servico.example/nfeObrarixSwGeral")]
    public class nfeObrarixSwGeral : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public nfeObrarixSwGeral() {
            this.Url = global::GalmeVel.Properties.Settings.Default.GalmeVel_nfeObrarixSwGeral_nfeObrarixSwGeral;
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://nfe.servico.example/nfeObrarixSwGeral/definirOpcoes", RequestNamespace="https://nfe.servico.example/nfeObrarixSwGeral", ResponseNamespace="https://nfe.servico.example/nfeObrarixSwGeral", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string definirOpcoes() {
            object[] results = this.Invoke("definirOpcoes", new object[0]);
            return ((string)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://nfe.servico.example/nfeObrarixSwGeral/obterClienteWeb", RequestNamespace="https://nfe.servico.example/nfeObrarixSwGeral", ResponseNamespace="https://nfe.servico.example/nfeObrarixSwGeral", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string obterClienteWeb() {
            object[] results = this.Invoke("obterClienteWeb", new object[0]);
            return ((string)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://nfe.servico.example/nfeObrarixSwGeral/Dados", RequestNamespace="https://nfe.servico.example/nfeObrarixSwGeral", ResponseNamespace="https://nfe.servico.example/nfeObrarixSwGeral", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string Dados() {
            object[] results = this.Invoke("Dados", new object[0]);
            return ((string)(results[0]));
        }
    }
}
