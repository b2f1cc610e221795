namespace GalmeVel.nfeObrarixSwConsultaDest {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="nfeObrarixSwConsultaDestSoap", Namespace="https://nfe.servico.example/nfeObrarixSwConsultaDest")]
    public class nfeObrarixSwConsultaDest : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public nfeObrarixSwConsultaDest() {
            this.Url = global::GalmeVel.Properties.Settings.Default.GalmeVel_nfeObrarixSwConsultaDest_nfeObrarixSwConsultaDest;
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://nfe.servico.example/nfeObrarixSwConsultaDest/consultarNotasDestinadas", RequestNamespace="https://nfe.servico.example/nfeObrarixSwConsultaDest", ResponseNamespace="https://nfe.servico.example/nfeObrarixSwConsultaDest", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string consultarNotasDestinadas(string strXml) {
            object[] results = this.Invoke("consultarNotasDestinadas", new object[] {
                        strXml});
            return ((string)(results[0]));
        }
    }
}
