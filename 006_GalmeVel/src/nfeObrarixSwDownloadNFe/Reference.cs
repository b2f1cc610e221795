namespace GalmeVel.nfeObrarixSwDownloadNFe {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="nfeObrarixSwDownloadNFeSoap", Namespace="https://nfe.servico.example/nfeObrarixSwDownloadNFe")]
    public class nfeObrarixSwDownloadNFe : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public nfeObrarixSwDownloadNFe() {
            this.Url = global::GalmeVel.Properties.Settings.Default.GalmeVel_nfeObrarixSwDownloadNFe_nfeObrarixSwDownloadNFe;
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://nfe.servico.example/nfeObrarixSwDownloadNFe/downloadNfe", RequestNamespace="https://nfe.servico.example/nfeObrarixSwDownloadNFe", ResponseNamespace="https://nfe.servico.example/nfeObrarixSwDownloadNFe", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string downloadNfe(string strXml) {
            object[] results = this.Invoke("downloadNfe", new object[] {
                        strXml});
            return ((string)(results[0]));
        }
    }
}
