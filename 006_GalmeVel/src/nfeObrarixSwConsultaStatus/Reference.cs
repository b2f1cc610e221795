namespace GalmeVel.nfeObrarixSwConsultaStatus {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="nfeObrarixSwConsultaStatusSoap", Namespace="https://nfe.servico.example/nfeObrarixSwConsultaStatus")]
    public class nfeObrarixSwConsultaStatus : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public nfeObrarixSwConsultaStatus() {
            this.Url = global::GalmeVel.Properties.Settings.Default.GalmeVel_nfeObrarixSwConsultaStatus_nfeObrarixSwConsultaStatus;
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://nfe.servico.example/nfeObrarixSwConsultaStatus/consultarStatus", RequestNamespace="https://nfe.servico.example/nfeObrarixSwConsultaStatus", ResponseNamespace="https://nfe.servico.example/nfeObrarixSwConsultaStatus", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string consultarStatus(string strXml) {
            object[] results = this.Invoke("consultarStatus", new object[] {
                        strXml});
            return ((string)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://nfe.servico.example/nfeObrarixSwConsultaStatus/consultaStatusServico", RequestNamespace="https://nfe.servico.example/nfeObrarixSwConsultaStatus", ResponseNamespace="https://nfe.servico.example/nfeObrarixSwConsultaStatus", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string consultaStatusServico(string strXml) {
            object[] results = this.Invoke("consultaStatusServico", new object[] {
                        strXml});
            return ((string)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://nfe.servico.example/nfeObrarixSwConsultaStatus/SoapStatus", RequestNamespace="https://nfe.servico.example/nfeObrarixSwConsultaStatus", ResponseNamespace="https://nfe.servico.example/nfeObrarixSwConsultaStatus", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string SoapStatus(string strXml) {
            object[] results = this.Invoke("SoapStatus", new object[] {
                        strXml});
            return ((string)(results[0]));
        }
    }
}
