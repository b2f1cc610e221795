namespace GalmeVel.nfeObrarixSwCancelamento {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="nfeObrarixSwCancelamentoSoap", Namespace="https://nfe.servico.example/nfeObrarixSwCancelamento")]
    public class nfeObrarixSwCancelamento : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public nfeObrarixSwCancelamento() {
            this.Url = global::GalmeVel.Properties.Settings.Default.GalmeVel_nfeObrarixSwCancelamento_nfeObrarixSwCancelamento;
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://nfe.servico.example/nfeObrarixSwCancelamento/cancelarNFe", RequestNamespace="https://nfe.servico.example/nfeObrarixSwCancelamento", ResponseNamespace="https://nfe.servico.example/nfeObrarixSwCancelamento", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string cancelarNFe(string strXml) {
            object[] results = this.Invoke("cancelarNFe", new object[] {
                        strXml});
            return ((string)(results[0]));
        }
    }
}
