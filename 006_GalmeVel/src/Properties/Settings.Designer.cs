namespace GalmeVel.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.10.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://servidor.example/nfeObrarixSwGeral.asmx")]
        public string GalmeVel_nfeObrarixSwGeral_nfeObrarixSwGeral {
            get {
                return ((string)(this["GalmeVel_nfeObrarixSwGeral_nfeObrarixSwGeral"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://servidor.example/nfeObrarixSwEmissao.asmx")]
        public string GalmeVel_nfeObrarixSwEmissao_nfeObrarixSwEmissao {
            get {
                return ((string)(this["GalmeVel_nfeObrarixSwEmissao_nfeObrarixSwEmissao"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://servidor.example/nfceObrarixSwEmissao.asmx")]
        public string GalmeVel_nfceObrarixSwEmissao_nfceObrarixSwEmissao {
            get {
                return ((string)(this["GalmeVel_nfceObrarixSwEmissao_nfceObrarixSwEmissao"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://servidor.example/nfeObrarixSwCancelamento.asmx")]
        public string GalmeVel_nfeObrarixSwCancelamento_nfeObrarixSwCancelamento {
            get {
                return ((string)(this["GalmeVel_nfeObrarixSwCancelamento_nfeObrarixSwCancelamento"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://servidor.example/nfeObrarixSwEventoCancelamento.asmx")]
        public string GalmeVel_nfeObrarixSwEventoCancelamento_nfeObrarixSwEventoCancelamento {
            get {
                return ((string)(this["GalmeVel_nfeObrarixSwEventoCancelamento_nfeObrarixSwEventoCancelamento"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://servidor.example/nfeObrarixSwInutilizacao.asmx")]
        public string GalmeVel_nfeObrarixSwInutilizacao_nfeObrarixSwInutilizacao {
            get {
                return ((string)(this["GalmeVel_nfeObrarixSwInutilizacao_nfeObrarixSwInutilizacao"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://servidor.example/nfceObrarixSwCancelamento.asmx")]
        public string GalmeVel_nfceObrarixSwCancelamento_nfceObrarixSwCancelamento {
            get {
                return ((string)(this["GalmeVel_nfceObrarixSwCancelamento_nfceObrarixSwCancelamento"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://servidor.example/nfceObrarixSwInutilizacao.asmx")]
        public string GalmeVel_nfceObrarixSwInutilizacao_nfceObrarixSwInutilizacao {
            get {
                return ((string)(this["GalmeVel_nfceObrarixSwInutilizacao_nfceObrarixSwInutilizacao"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://servidor.example/nfeObrarixSwCartaCorrecao.asmx")]
        public string GalmeVel_nfeObrarixSwCartaCorrecao_nfeObrarixSwCartaCorrecao {
            get {
                return ((string)(this["GalmeVel_nfeObrarixSwCartaCorrecao_nfeObrarixSwCartaCorrecao"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://servidor.example/nfeEnotaSwManifestacaoDestinatario.asmx")]
        public string GalmeVel_nfeEnotaSwManifestacaoDestinatario_nfeEnotaSwManifestacaoDestinatario {
            get {
                return ((string)(this["GalmeVel_nfeEnotaSwManifestacaoDestinatario_nfeEnotaSwManifestacaoDestinatario"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://servidor.example/nfeObrarixSwConsultaDest.asmx")]
        public string GalmeVel_nfeObrarixSwConsultaDest_nfeObrarixSwConsultaDest {
            get {
                return ((string)(this["GalmeVel_nfeObrarixSwConsultaDest_nfeObrarixSwConsultaDest"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://servidor.example/nfeObrarixSwDownloadNFe.asmx")]
        public string GalmeVel_nfeObrarixSwDownloadNFe_nfeObrarixSwDownloadNFe {
            get {
                return ((string)(this["GalmeVel_nfeObrarixSwDownloadNFe_nfeObrarixSwDownloadNFe"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://servidor.example/nfeObrarixSwConsultaCadastro.asmx")]
        public string GalmeVel_nfeObrarixSwConsultaCadastro_nfeObrarixSwConsultaCadastro {
            get {
                return ((string)(this["GalmeVel_nfeObrarixSwConsultaCadastro_nfeObrarixSwConsultaCadastro"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://servidor.example/nfeObrarixSwConsultaStatus.asmx")]
        public string GalmeVel_nfeObrarixSwConsultaStatus_nfeObrarixSwConsultaStatus {
            get {
                return ((string)(this["GalmeVel_nfeObrarixSwConsultaStatus_nfeObrarixSwConsultaStatus"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://servidor.example/nfeObrarixSwConsultaSituacao.asmx")]
        public string GalmeVel_nfeObrarixSwConsultaSituacao_nfeObrarixSwConsultaSituacao {
            get {
                return ((string)(this["GalmeVel_nfeObrarixSwConsultaSituacao_nfeObrarixSwConsultaSituacao"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://cte.servidor.example/cteObrarixSwEmissao.asmx")]
        public string GalmeVel_cteObrarixSwEmissao_cteObrarixSwEmissao {
            get {
                return ((string)(this["GalmeVel_cteObrarixSwEmissao_cteObrarixSwEmissao"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://cte.servidor.example/cteObrarixSwCancelamento.asmx")]
        public string GalmeVel_cteObrarixSwCancelamento_cteObrarixSwCancelamento {
            get {
                return ((string)(this["GalmeVel_cteObrarixSwCancelamento_cteObrarixSwCancelamento"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://cte.servidor.example/cteObrarixSwEventoCancelamento.asmx")]
        public string GalmeVel_cteObrarixSwEventoCancelamento_cteObrarixSwEventoCancelamento {
            get {
                return ((string)(this["GalmeVel_cteObrarixSwEventoCancelamento_cteObrarixSwEventoCancelamento"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://cte.servidor.example/cteObrarixSwInutilizacao.asmx")]
        public string GalmeVel_cteObrarixSwInutilizacao_cteObrarixSwInutilizacao {
            get {
                return ((string)(this["GalmeVel_cteObrarixSwInutilizacao_cteObrarixSwInutilizacao"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://cte.servidor.example/cteObrarixSwCartaCorrecao.asmx")]
        public string GalmeVel_cteObrarixSwCartaCorrecao_cteObrarixSwCartaCorrecao {
            get {
                return ((string)(this["GalmeVel_cteObrarixSwCartaCorrecao_cteObrarixSwCartaCorrecao"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://sefaz.example/mdfeEnotaSwEmissao.asmx")]
        public string GalmeVel_mdfeEnotaSwEmissao_mdfeEnotaSwEmissao {
            get {
                return ((string)(this["GalmeVel_mdfeEnotaSwEmissao_mdfeEnotaSwEmissao"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://sefaz.example/mdfeEnotaSwCancelamento.asmx")]
        public string GalmeVel_mdfeEnotaSwCancelamento_mdfeEnotaSwCancelamento {
            get {
                return ((string)(this["GalmeVel_mdfeEnotaSwCancelamento_mdfeEnotaSwCancelamento"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://nfse.servico.example/nfseEnotaSwCancelar.asmx")]
        public string GalmeVel_nfseEnotaSwCancelar_nfseEnotaSwCancelar {
            get {
                return ((string)(this["GalmeVel_nfseEnotaSwCancelar_nfseEnotaSwCancelar"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://nfse.servico.example/nfseEnotaSwConsulta.asmx")]
        public string GalmeVel_nfseEnotaSwConsulta_nfseEnotaSwConsulta {
            get {
                return ((string)(this["GalmeVel_nfseEnotaSwConsulta_nfseEnotaSwConsulta"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://nfse.servico.example/nfseEnotaSwEmissao.asmx")]
        public string GalmeVel_nfseEnotaSwEmissao_nfseEnotaSwEmissao {
            get {
                return ((string)(this["GalmeVel_nfseEnotaSwEmissao_nfseEnotaSwEmissao"]));
            }
        }
    }
}
