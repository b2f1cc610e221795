namespace GalmeVel.cteObrarixSwCancelamento {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="cteObrarixSwCancelamentoSoap", Namespace="https://cte.servico.example/cteObrarixSwCancelamento")]
    public class cteObrarixSwCancelamento : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public cteObrarixSwCancelamento() {
            this.Url = global::GalmeVel.Properties.Settings.Default.GalmeVel_cteObrarixSwCancelamento_cteObrarixSwCancelamento;
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://cte.servico.example/cteObrarixSwCancelamento/cteCancelar", RequestNamespace="https://cte.servico.example/cteObrarixSwCancelamento", ResponseNamespace="https://cte.servico.example/cteObrarixSwCancelamento", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string cteCancelar(string strXml) {
            object[] results = this.Invoke("cteCancelar", new object[] {
                        strXml});
            return ((string)(results[0]));
        }
    }
}
