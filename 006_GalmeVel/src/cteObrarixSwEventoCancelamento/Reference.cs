namespace GalmeVel.cteObrarixSwEventoCancelamento {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="cteObrarixSwEventoCancelamentoSoap", Namespace="https://cte.servico.example/cteObrarixSwEventoCancelamento")]
    public class cteObrarixSwEventoCancelamento : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public cteObrarixSwEventoCancelamento() {
            this.Url = global::GalmeVel.Properties.Settings.Default.GalmeVel_cteObrarixSwEventoCancelamento_cteObrarixSwEventoCancelamento;
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://cte.servico.example/cteObrarixSwEventoCancelamento/cteCancelar", RequestNamespace="https://cte.servico.example/cteObrarixSwEventoCancelamento", ResponseNamespace="https://cte.servico.example/cteObrarixSwEventoCancelamento", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string cteCancelar(string strXml) {
            object[] results = this.Invoke("cteCancelar", new object[] {
                        strXml});
            return ((string)(results[0]));
        }
    }
}
