namespace GalmeVel.nfeObrarixSwEventoCancelamento {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="nfeObrarixSwEventoCancelamentoSoap", Namespace="https://nfe.servico.example/nfeObrarixSwEventoCancelamento")]
    public class nfeObrarixSwEventoCancelamento : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public nfeObrarixSwEventoCancelamento() {
            this.Url = global::GalmeVel.Properties.Settings.Default.GalmeVel_nfeObrarixSwEventoCancelamento_nfeObrarixSwEventoCancelamento;
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://nfe.servico.example/nfeObrarixSwEventoCancelamento/cancelarNFeEvento", RequestNamespace="https://nfe.servico.example/nfeObrarixSwEventoCancelamento", ResponseNamespace="https://nfe.servico.example/nfeObrarixSwEventoCancelamento", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string cancelarNFeEvento(string strXml) {
            object[] results = this.Invoke("cancelarNFeEvento", new object[] {
                        strXml});
            return ((string)(results[0]));
        }
    }
}
