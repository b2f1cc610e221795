using System;
using System.Collections;

namespace Modelos
{
    /// <summary>Dados do cliente que a aplicação recebe do web service Geral.</summary>
    [Serializable]
    public class TClienteWeb
    {
        private object webService;

        public Hashtable ListaAplicacoes { get; set; } = new Hashtable();
        public Hashtable ClienteAplicacoes { get { return ListaAplicacoes; } set { ListaAplicacoes = value; } }
        public TProjetoNFe NFe { get; set; }
        public object CTe { get; set; }
        public object MDFe { get; set; }
        public object Empresa { get; set; }
        public object UsuarioCliente { get; set; }

        public object tcwMDFe() { return MDFe; }
        public object tcwWebService() { return webService; }
        public void tcwWebService(object webService) { this.webService = webService; }
    }

    /// <summary>Dados do cliente como chegam serializados (BinaryFormatter) do web service.</summary>
    [Serializable]
    public class TClienteWebR
    {
        /// <summary>Aplicações liberadas ao cliente; uma chave ausente dá null.</summary>
        public Hashtable ListaAplicacoes { get; set; } = new Hashtable();
        public Hashtable ClienteAplicacoes { get { return ListaAplicacoes; } set { ListaAplicacoes = value; } }
        public TProjetoNFe NFe { get; set; }
        public object CTe { get; set; }
        public object MDFe { get; set; }
        public object Empresa { get; set; }
        public object UsuariosCliente { get; set; }
        public string Perfil { get; set; }
        public string TimeOut { get; set; }
        public string RetirarTrecho { get; set; }
        public string TruncarTrechos { get; set; }
        public string Signature { get; set; }
        public string Proxy { get; set; }
    }

    /// <summary>Admite, na leitura dos dados do cliente vindos do web service, só os tipos deste assembly e a Hashtable de ListaAplicacoes.</summary>
    public class TClienteWebRBinder : System.Runtime.Serialization.SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            Type tipo = typeName == typeof(Hashtable).FullName ? typeof(Hashtable) : typeof(TClienteWebR).Assembly.GetType(typeName);
            if (tipo == null)
                throw new System.Runtime.Serialization.SerializationException("Tipo não admitido nos dados do cliente: " + typeName);
            return tipo;
        }
    }

    [Serializable]
    public class TProjetoNFe
    {
        public TSchema Schema { get; set; }
    }

    [Serializable]
    public class TSchema
    {
        public string NomeSchema { get; set; }
    }

    /// <summary>Aplicações (chaves de ListaAplicacoes) que os layouts do DANFE consultam.</summary>
    public enum TAplicacao { danfeBasico, danfeRetRural, danfeEmitentePagaFrete }

    public static class TAplicacaoExtensoes
    {
        /// <summary>Chave de ListaAplicacoes da aplicação.</summary>
        public static string GetStringValue(this EnotaNFe.TAplicacao aplicacao) { return aplicacao.ToString(); }
    }
}
