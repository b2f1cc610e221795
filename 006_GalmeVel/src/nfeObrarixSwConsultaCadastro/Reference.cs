namespace GalmeVel.nfeObrarixSwConsultaCadastro {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="nfeObrarixSwConsultaCadastroSoap", Namespace="https://nfe.servico.example/nfeObrarixSwConsultaCadastro")]
    public class nfeObrarixSwConsultaCadastro : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public nfeObrarixSwConsultaCadastro() {
            this.Url = global::GalmeVel.Properties.Settings.Default.GalmeVel_nfeObrarixSwConsultaCadastro_nfeObrarixSwConsultaCadastro;
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://nfe.servico.example/nfeObrarixSwConsultaCadastro/consultarCadastro", RequestNamespace="https://nfe.servico.example/nfeObrarixSwConsultaCadastro", ResponseNamespace="https://nfe.servico.example/nfeObrarixSwConsultaCadastro", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string consultarCadastro(string strXml) {
            object[] results = this.Invoke("consultarCadastro", new object[] {
                        strXml});
            return ((string)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://nfe.servico.example/nfeObrarixSwConsultaCadastro/consultaCadastro", RequestNamespace="https://nfe.servico.example/nfeObrarixSwConsultaCadastro", ResponseNamespace="https://nfe.servico.example/nfeObrarixSwConsultaCadastro", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string consultaCadastro(string strXml) {
            object[] results = this.Invoke("consultaCadastro", new object[] {
                        strXml});
            return ((string)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://nfe.servico.example/nfeObrarixSwConsultaCadastro/SoapConsultaCadastro", RequestNamespace="https://nfe.servico.example/nfeObrarixSwConsultaCadastro", ResponseNamespace="https://nfe.servico.example/nfeObrarixSwConsultaCadastro", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string SoapConsultaCadastro(string strXml) {
            object[] results = this.Invoke("SoapConsultaCadastro", new object[] {
                        strXml});
            return ((string)(results[0]));
        }
    }
}
