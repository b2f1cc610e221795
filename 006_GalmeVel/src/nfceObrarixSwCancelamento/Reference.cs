namespace GalmeVel.nfceObrarixSwCancelamento {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="nfceObrarixSwCancelamentoSoap", Namespace="https://nfce.servico.example/nfceObrarixSwCancelamento")]
    public class nfceObrarixSwCancelamento : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public nfceObrarixSwCancelamento() {
            this.Url = global::GalmeVel.Properties.Settings.Default.GalmeVel_nfceObrarixSwCancelamento_nfceObrarixSwCancelamento;
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://nfce.servico.example/nfceObrarixSwCancelamento/cancelamentoNotaFiscal", RequestNamespace="https://nfce.servico.example/nfceObrarixSwCancelamento", ResponseNamespace="https://nfce.servico.example/nfceObrarixSwCancelamento", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string cancelamentoNotaFiscal(string strXml) {
            object[] results = this.Invoke("cancelamentoNotaFiscal", new object[] {
                        strXml});
            return ((string)(results[0]));
        }
    }
}
