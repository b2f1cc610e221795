namespace GalmeVel.mdfeEnotaSwCancelamento {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="mdfeEnotaSwCancelamentoSoap", Namespace="https://mdfe.servico.example/mdfeEnotaSwCancelamento")]
    public class mdfeEnotaSwCancelamento : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public mdfeEnotaSwCancelamento() {
            this.Url = global::GalmeVel.Properties.Settings.Default.GalmeVel_mdfeEnotaSwCancelamento_mdfeEnotaSwCancelamento;
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://mdfe.servico.example/mdfeEnotaSwCancelamento/CancelarMdfe", RequestNamespace="https://mdfe.servico.example/mdfeEnotaSwCancelamento", ResponseNamespace="https://mdfe.servico.example/mdfeEnotaSwCancelamento", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string CancelarMdfe(string strXml) {
            object[] results = this.Invoke("CancelarMdfe", new object[] {
                        strXml});
            return ((string)(results[0]));
        }
    }
}
