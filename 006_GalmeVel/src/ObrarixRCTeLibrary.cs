/*
 * Exposes, to COM, a client for the CT-e web services. Each public operation finds a client
 * certificate in the current user's personal store, using the thumbprint saved by
 * definirCertificadoUsuario. It attaches that certificate to a generated service proxy and may
 * swap the configured host name in the proxy URL for a fixed IP. It then returns the service's
 * text reply. Inputs are given as file paths or as inline content, and the choice is read from an
 * Origem string or from the file suffix. Most failures come back as error XML rather than as
 * exceptions, so callers must check the returned string. When the IP is used, a process-wide
 * validation callback accepts a server certificate whose only problem is a name mismatch, provided
 * the certificate names the configured host.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using QuaneVia;
using ObrarixCTe;
using ObrarixCTe.Auxiliares;
using ObrarixCTe.Modelos.MSW;
using CriptografiaSW;

namespace GalmeVel
{
    /// <summary>
    /// ClassInterfaceType.None means no class interface is generated for COM, so COM clients reach
    /// members through the implemented IEnotaRCTeLibrary interface.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class ObrarixRCTeLibrary : IEnotaRCTeLibrary
    {

        /*****************************Síncronos******************************************************************/
        #region Propriedades

        private const string HOST_SERVIDOR = "cte.servidor.example";
        /// <summary>
        /// Each proxy URL gets the host constant replaced by this address when UsarIp is true. The
        /// validation callback relaxes the name check only for requests whose URI host equals
        /// exactly this value.
        /// </summary>
        private const string IP_SERVIDOR = "203.0.113.54";
        /// <summary>
        /// Created once, on first use, and kept static. The same delegate instance is then combined
        /// into ServicePointManager's process-wide callback on every call that needs it.
        /// </summary>
        private static System.Net.Security.RemoteCertificateValidationCallback MyRemoteCertificateValidationCallback = null;

        /// <summary>
        /// Set only by definirCertificadoUsuario, and read by every operation to find the client
        /// certificate, so that method has to be called first. The operations that check it reject
        /// a null or whitespace value.
        /// </summary>
        private string m_Thumbprint = null;
        /// <summary>
        /// Holds the error text of the last failed call to the byte-array cteGerarDacte. Nothing
        /// clears it on success, so it only has meaning right after that method returns null.
        /// </summary>
        private string m_ErroDACTE = null;

        /// <summary>
        /// The path-based cteGerarDacte overload returns this value as its result when PDF
        /// generation yields null.
        /// </summary>
        public string ErroDACTE
        {
            get { return m_ErroDACTE; }
            set { m_ErroDACTE = value; }
        }

        #endregion Propriedades

        #region Métodos Públicos

        /// <summary>
        /// Stores the thumbprint before the try, so it stays set even if the certificate lookup
        /// below fails. It then attaches the certificate to the general proxy and returns that
        /// proxy's obterClienteWeb reply. Exceptions come back as error XML.
        /// </summary>
        public string definirCertificadoUsuario(string thumb, bool UsarIp)
        {
            m_Thumbprint = thumb;
            try
            {
                var config = new nfeObrarixSwGeral.nfeObrarixSwGeral();
                var certificado = CspSW.GetCertificateByThumprint2(StoreName.My, StoreLocation.CurrentUser, m_Thumbprint);
                int intRetorno = config.ClientCertificates.Add(certificado);

                if (UsarIp)
                {
                    // String.Replace swaps every occurrence of the host name in the proxy URL for
                    // the IP. A URL that does not contain the host is left unchanged.
                    config.Url = config.Url.Replace(HOST_SERVIDOR, IP_SERVIDOR);
                }

                // Has to run before the request is made, so the relaxed name check is in place
                // when the TLS handshake goes to the IP.
                habilitarProtocoloSegurancaSSL3_TLS(UsarIp);

                // Returns the raw reply. Unlike cteGeral, this path does not check for an error
                // reply or decode it.
                return config.obterClienteWeb();
            }
            catch (QuaneVia.EvbeRen erroSW)
            {
                return QuaneVia.RespostaPadraoErro.obterXmlErroSW(erroSW);
            }
            catch (System.Exception erro)
            {
                return QuaneVia.RespostaPadraoErro.obterXmlErroSW(RespostaPadraoErro.criarRspErroSWPorMsg(EvbeRen.obterMsgExceptions(erro), erro));
            }
        }

        /// <summary>
        /// The thumbprint check sits outside the try block, so a missing thumbprint reaches the
        /// caller as an exception rather than as error XML. Origem is compared after lowercasing
        /// and trimming. "arquivo" treats Conteudo as a file path, "conteudo" treats it as inline
        /// text, and any other value is rejected.
        /// </summary>
        public string cteConsultar(string Conteudo, string Origem, bool UsarIp)
        {
            if (String.IsNullOrWhiteSpace(m_Thumbprint)) throw EvbeRen.criarExceptionC("Thumbprint não pode estar vazio.");

            string v_ArquivoParaEnviar = null;
            System.Security.Cryptography.X509Certificates.X509Certificate2 l_Certificado;

            try
            {

                if (String.IsNullOrWhiteSpace(Conteudo)) throw EvbeRen.criarExceptionC("Caminho do arquivo ou conteúdo não pode estar vazio");

                // A null Origem makes ToLower throw here. The generic catch below turns that into
                // error XML that starts with the invalid path or content prefix.
                if (Origem.ToLower().Trim() == "arquivo")
                {
                    Conteudo = lerArquivoBufferedReader(Conteudo);//retorna um conteudo
                }
                else if (Origem.ToLower().Trim() != "conteudo")
                {
                    throw EvbeRen.criarExceptionC("Origem inválida. Informe arquivo ou conteudo.");
                }
                
                v_ArquivoParaEnviar = Conteudo;// retorna conteúdo
                l_Certificado = CspSW.GetCertificateByThumprint2(StoreName.My, StoreLocation.CurrentUser, m_Thumbprint);

            }
            catch (QuaneVia.EvbeRen erroSW)
            {
                return RespostaPadraoErro.obterXmlErroSW(erroSW);
            }
            catch (System.Exception erro)
            {
                // Any failure in this block that is not an EvbeRen is reported with a prefix
                // saying the path or content is invalid, whatever its real cause.
                return RespostaPadraoErro.obterXmlErroSW(RespostaPadraoErro.criarRspErroSWPorMsg("Caminho do arquivo ou conteúdo inválido. " + EvbeRen.obterMsgExceptions(erro), erro));
            }

            string resposta = "";

            return resposta;
        }

        /// <summary>
        /// Checks the thumbprint and handles Origem the same way as cteConsultar, then classifies
        /// the content. A lot goes through enviarArquivoLote, and a single CT-e is passed on
        /// unchanged. The certificate is loaded inside the first try so lookup failures become
        /// error XML. Only after that is the emission proxy built and called.
        /// </summary>
        public string cteAprovar(string Conteudo, string Origem, bool UsarIp)
        {
            if (String.IsNullOrWhiteSpace(m_Thumbprint)) throw EvbeRen.criarExceptionC("Thumbprint não pode estar vazio.");

            string conteudoCTe = null;
            System.Security.Cryptography.X509Certificates.X509Certificate2 l_Certificado;

            try
            {

                if (String.IsNullOrWhiteSpace(Conteudo)) throw EvbeRen.criarExceptionC("Caminho do arquivo ou conteúdo não pode estar vazio");

                //Converte arquivo em conteúdo string
                if (Origem.ToLower().Trim() == "arquivo")
                {
                    Conteudo = lerArquivoBufferedReader(Conteudo);//retorna um conteudo
                }
                else if (Origem.ToLower().Trim() != "conteudo")
                {
                    throw EvbeRen.criarExceptionC("Origem inválida. Informe arquivo ou conteudo.");
                }

                // Classification looks only at the first non-blank line of the content; see
                // identificarEnvioXmlLoteOuXmlDfe.
                switch (identificarEnvioXmlLoteOuXmlDfe(Conteudo))//identifica o XML, se é lote ou cte
                {
                    case Core.ModeSwitch.ArquivoLoteCTe:
                        // The second argument is either "1" or an empty string, read from the
                        // second line of the content by obterElementoCompactarEnvioArquivo.
                        conteudoCTe = enviarArquivoLote(Conteudo, obterElementoCompactarEnvioArquivo(Conteudo));
                        break;
                    case Core.ModeSwitch.ArquivoCTe:
                        conteudoCTe = Conteudo;
                        break;
                    default:
                        throw EvbeRen.criarExceptionC("Conteudo do XML é inválido");
                }

                // The lookup happens after classification, so a content error is reported even
                // when the certificate would also fail.
                l_Certificado = CspSW.GetCertificateByThumprint2(StoreName.My, StoreLocation.CurrentUser, m_Thumbprint);
            }
            catch (QuaneVia.EvbeRen erroSW)
            {
                return RespostaPadraoErro.obterXmlErroSW(erroSW);
            }
            catch (System.Exception erro)
            {
                return RespostaPadraoErro.obterXmlErroSW(RespostaPadraoErro.criarRspErroSWPorMsg("Caminho do arquivo ou conteúdo inválido. " + EvbeRen.obterMsgExceptions(erro), erro));
            }

            // Created outside any try block, so an exception from the proxy constructor or from
            // adding the certificate goes to the caller as an exception.
            var config = new cteObrarixSwEmissao.cteObrarixSwEmissao();
            int intRetorno = config.ClientCertificates.Add(l_Certificado);

            string resposta = "";
            try
            {

                if (UsarIp)
                {
                    config.Url = config.Url.Replace(HOST_SERVIDOR, IP_SERVIDOR);
                }

                habilitarProtocoloSegurancaSSL3_TLS(UsarIp);
                // The reply is returned exactly as the service sends it, with no check for error
                // content.
                resposta = config.cteAprovar(conteudoCTe);
            }
            catch (QuaneVia.EvbeRen erroSW)
            {
                return RespostaPadraoErro.obterXmlErroSW(erroSW);
            }
            catch (System.Exception erro)
            {
                return RespostaPadraoErro.obterXmlErroSW(RespostaPadraoErro.criarRspErroSWPorMsg(EvbeRen.obterMsgExceptions(erro), erro));
            }
            return resposta;
        }

        /// <summary>
        /// Unlike cteAprovar, the thumbprint check is inside the try, so a missing thumbprint
        /// becomes error XML. The content is then sent to one of two cancellation proxies, chosen
        /// by its text.
        /// </summary>
        public string cteCancelar(string Conteudo, string Origem, bool UsarIp)
        {
            System.Security.Cryptography.X509Certificates.X509Certificate2 l_Certificado;

            try
            {
                if (String.IsNullOrWhiteSpace(m_Thumbprint)) throw EvbeRen.criarExceptionC("Thumbprint não pode estar vazio.");
                l_Certificado = CspSW.GetCertificateByThumprint2(StoreName.My, StoreLocation.CurrentUser, m_Thumbprint);
            }
            catch (QuaneVia.EvbeRen erroSW)
            {
                return RespostaPadraoErro.obterXmlErroSW(erroSW);
            }
            catch (System.Exception erro)
            {
                return RespostaPadraoErro.obterXmlErroSW(RespostaPadraoErro.criarRspErroSWPorMsg(EvbeRen.obterMsgExceptions(erro), erro));
            }


            // Declared dynamic because the two factory methods can return different proxy types.
            // ClientCertificates, Url and cteCancelar are bound at run time, so a missing member
            // fails only when the call is reached, and that failure lands in the generic catch.
            dynamic config = null;
            string resposta = "";
            try
            {
                if (String.IsNullOrWhiteSpace(Conteudo)) throw EvbeRen.criarExceptionC("Caminho do arquivo ou conteúdo não pode estar vazio");
                //Converte arquivo em conteúdo string
                if (Origem.ToLower().Trim() == "arquivo")
                {
                    Conteudo = lerArquivoBufferedReader(Conteudo);//retorna um conteudo
                }
                else if (Origem.ToLower().Trim() != "conteudo")
                {
                    throw EvbeRen.criarExceptionC("Origem inválida. Informe arquivo ou conteudo.");
                }


                // The content is lowercased before the search, so only a tag value written in
                // lowercase can match. A match uses the CT-e cancel request, and anything else
                // uses the event-based cancel request.
                if (Conteudo.ToLower().Contains(system.dados.cteEnvio.TagC))
                {
                    config = ObrarixCTe.Auxiliares.AuxiliarCte.criarRequisicaoCteCancelar();
                }
                else
                {
                    config = ObrarixCTe.Auxiliares.AuxiliarCte.criarRequisicaoCancelEventoCte();
                }

                // The certificate is added only after the proxy type is chosen, because the proxy
                // does not exist before that.
                config.ClientCertificates.Add(l_Certificado);

                if (UsarIp)
                {
                    config.Url = config.Url.Replace(HOST_SERVIDOR, IP_SERVIDOR);
                }

                habilitarProtocoloSegurancaSSL3_TLS(UsarIp);

                // Sends the content after file resolution, so for Origem "arquivo" the service
                // receives the file's text, not its path.
                resposta = config.cteCancelar(Conteudo);
            }
            catch (QuaneVia.EvbeRen erroSW)
            {
                return RespostaPadraoErro.obterXmlErroSW(erroSW);
            }
            catch (System.Exception erro)
            {
                return RespostaPadraoErro.obterXmlErroSW(RespostaPadraoErro.criarRspErroSWPorMsg(EvbeRen.obterMsgExceptions(erro), erro));
            }

            return resposta;
        }

        /// <summary>
        /// Built in two phases. Certificate errors return before the inutilization proxy is
        /// created. Content errors and service faults are caught in the second block.
        /// </summary>
        public string cteInutilizar(string Conteudo, string Origem, bool UsarIp)
        {
            System.Security.Cryptography.X509Certificates.X509Certificate2 l_Certificado;

            try
            {
                if (String.IsNullOrWhiteSpace(m_Thumbprint)) throw EvbeRen.criarExceptionC("Thumbprint não pode estar vazio.");
                l_Certificado = CspSW.GetCertificateByThumprint2(StoreName.My, StoreLocation.CurrentUser, m_Thumbprint);
            }
            catch (QuaneVia.EvbeRen erroSW)
            {
                return RespostaPadraoErro.obterXmlErroSW(erroSW);
            }
            catch (System.Exception erro)
            {
                return RespostaPadraoErro.obterXmlErroSW(RespostaPadraoErro.criarRspErroSWPorMsg(EvbeRen.obterMsgExceptions(erro), erro));
            }

            // Built outside a try block, so a constructor failure goes to the caller as an
            // exception instead of error XML.
            var config = new cteObrarixSwInutilizacao.cteObrarixSwInutilizacao();
            int intRetorno = config.ClientCertificates.Add(l_Certificado);
            string resposta = "";

            try
            {
                if (String.IsNullOrWhiteSpace(Conteudo)) throw EvbeRen.criarExceptionC("Caminho do arquivo ou conteúdo não pode estar vazio");

                //Converte arquivo em conteúdo string
                if (Origem.ToLower().Trim() == "arquivo")
                {
                    Conteudo = lerArquivoBufferedReader(Conteudo);// retorna conteudo
                }
                else if (Origem.ToLower().Trim() != "conteudo")
                {
                    throw EvbeRen.criarExceptionC("Origem inválida. Informe arquivo ou conteudo.");
                }

                if (UsarIp)
                {
                    config.Url = config.Url.Replace(HOST_SERVIDOR, IP_SERVIDOR);
                }

                habilitarProtocoloSegurancaSSL3_TLS(UsarIp);
                resposta = config.cteInutilizar(Conteudo);

                // Returns from inside the try. Both catch blocks also return, so every path ends
                // with either the service reply or error XML.
                return resposta;
            }
            catch (QuaneVia.EvbeRen erroSW)
            {
                return RespostaPadraoErro.obterXmlErroSW(erroSW);
            }
            catch (System.Exception erro)
            {
                return RespostaPadraoErro.obterXmlErroSW(RespostaPadraoErro.criarRspErroSWPorMsg(EvbeRen.obterMsgExceptions(erro), erro));
            }
        }

        /// <summary>
        /// Sends a correction letter. It loads the certificate, builds the correction proxy,
        /// resolves Origem as the other operations do, and returns the service reply or error XML.
        /// </summary>
        public string cteCC(string Conteudo, string Origem, bool UsarIp)
        {
            System.Security.Cryptography.X509Certificates.X509Certificate2 l_Certificado;

            try
            {
                if (String.IsNullOrWhiteSpace(m_Thumbprint)) throw EvbeRen.criarExceptionC("Thumbprint não pode estar vazio.");
                l_Certificado = CspSW.GetCertificateByThumprint2(StoreName.My, StoreLocation.CurrentUser, m_Thumbprint);
            }
            catch (QuaneVia.EvbeRen erroSW)
            {
                return RespostaPadraoErro.obterXmlErroSW(erroSW);
            }
            catch (System.Exception erro)
            {
                return RespostaPadraoErro.obterXmlErroSW(RespostaPadraoErro.criarRspErroSWPorMsg(EvbeRen.obterMsgExceptions(erro), erro));
            }

            // Like the inutilization proxy, it is created between the two try blocks, so its
            // construction is not converted into error XML.
            var config = new cteObrarixSwCartaCorrecao.cteObrarixSwCartaCorrecao();
            int intRetorno = config.ClientCertificates.Add(l_Certificado);
            string resposta = "";

            try
            {
                if (String.IsNullOrWhiteSpace(Conteudo)) throw EvbeRen.criarExceptionC("Caminho do arquivo ou conteúdo não pode estar vazio");

                //Converte arquivo em conteúdo string
                if (Origem.ToLower().Trim() == "arquivo")
                {
                    Conteudo = lerArquivoBufferedReader(Conteudo);// retorna o conteúdo
                }
                else if (Origem.ToLower().Trim() != "conteudo")
                {
                    throw EvbeRen.criarExceptionC("Origem inválida. Informe arquivo ou conteudo.");
                }

                if (UsarIp)
                {
                    config.Url = config.Url.Replace(HOST_SERVIDOR, IP_SERVIDOR);
                }

                habilitarProtocoloSegurancaSSL3_TLS(UsarIp);
                resposta = config.cteCC(Conteudo);
            }
            catch (QuaneVia.EvbeRen erroSW)
            {
                return RespostaPadraoErro.obterXmlErroSW(erroSW);
            }
            catch (System.Exception erro)
            {
                return RespostaPadraoErro.obterXmlErroSW(RespostaPadraoErro.criarRspErroSWPorMsg(EvbeRen.obterMsgExceptions(erro), erro));
            }

            return resposta;
        }

        /// <summary>
        /// Takes the query XML as text only, with no Origem handling and no thumbprint check.
        /// Whatever m_Thumbprint holds is passed to the certificate lookup, and a failure there
        /// becomes error XML.
        /// </summary>
        public string consultaCadastro(string XMLConsCad, bool UsarIp)
        {
            System.Security.Cryptography.X509Certificates.X509Certificate2 l_Certificado;

            try
            {
                l_Certificado = CspSW.GetCertificateByThumprint2(StoreName.My, StoreLocation.CurrentUser, m_Thumbprint);
            }
            catch (QuaneVia.EvbeRen erroSW)
            {
                return RespostaPadraoErro.obterXmlErroSW(erroSW);
            }
            catch (System.Exception erro)
            {
                return RespostaPadraoErro.obterXmlErroSW(RespostaPadraoErro.criarRspErroSWPorMsg(EvbeRen.obterMsgExceptions(erro), erro));
            }

            // The proxy comes from a different generated namespace than the CT-e operations, but
            // it gets the same certificate, URL substitution and validation callback.
            var config = new nfeObrarixSwConsultaCadastro.nfeObrarixSwConsultaCadastro();
            int intRetorno = config.ClientCertificates.Add(l_Certificado);

            string resposta = "";

            try
            {
                if (UsarIp)
                {
                    config.Url = config.Url.Replace(HOST_SERVIDOR, IP_SERVIDOR);
                }

                habilitarProtocoloSegurancaSSL3_TLS(UsarIp);
                resposta = config.consultaCadastro(XMLConsCad);
            }
            catch (QuaneVia.EvbeRen erroSW)
            {
                return RespostaPadraoErro.obterXmlErroSW(erroSW);
            }
            catch (System.Exception erro)
            {
                return RespostaPadraoErro.obterXmlErroSW(RespostaPadraoErro.criarRspErroSWPorMsg(EvbeRen.obterMsgExceptions(erro), erro));
            }

            return resposta;
        }

        /// <summary>
        /// Same flow as consultaCadastro, using the status proxy. The XML is sent as given and the
        /// raw reply is returned.
        /// </summary>
        public string consultaStatusServico(string XMLConsStat, bool UsarIp)
        {
            System.Security.Cryptography.X509Certificates.X509Certificate2 l_Certificado;

            try
            {
                l_Certificado = CspSW.GetCertificateByThumprint2(StoreName.My, StoreLocation.CurrentUser, m_Thumbprint);
            }
            catch (QuaneVia.EvbeRen erroSW)
            {
                return RespostaPadraoErro.obterXmlErroSW(erroSW);
            }
            catch (System.Exception erro)
            {
                return RespostaPadraoErro.obterXmlErroSW(RespostaPadraoErro.criarRspErroSWPorMsg(EvbeRen.obterMsgExceptions(erro), erro));
            }

            var config = new nfeObrarixSwConsultaStatus.nfeObrarixSwConsultaStatus();
            int intRetorno = config.ClientCertificates.Add(l_Certificado);
            string resposta = "";

            try
            {
                if (UsarIp)
                {
                    config.Url = config.Url.Replace(HOST_SERVIDOR, IP_SERVIDOR);
                }

                habilitarProtocoloSegurancaSSL3_TLS(UsarIp);
                resposta = config.consultaStatusServico(XMLConsStat);
            }
            catch (QuaneVia.EvbeRen erroSW)
            {
                return RespostaPadraoErro.obterXmlErroSW(erroSW);
            }
            catch (System.Exception erro)
            {
                return RespostaPadraoErro.obterXmlErroSW(RespostaPadraoErro.criarRspErroSWPorMsg(EvbeRen.obterMsgExceptions(erro), erro));
            }

            return resposta;
        }

        #endregion Métodos Públicos

        /*****************************Utilidades******************************************************************/
        #region Métodos Sobrecarregados com path do arquivo

        public string cteGerarDacte(string XMLProcCTe, string Path, bool PreImpresso, bool Imprimir, byte[] Logo, bool UsarIp, int NumCopias = 1, string PathAcrobat = "", bool logoInteiro = false, string printer = "")
        {
            // Writes a DACTE PDF to disk and can also print it. Returns an empty string on success
            // and error XML for most failures. Returns plain text starting with the DACTE error
            // message when an exception reaches the outermost catch, for example malformed XML in
            // LoadXml or a missing CNPJ or nCT element.
            try
            {
                string Arquivo = "";
                string conteudoXMLProcCTe = "";

                try
                {
                    if (String.IsNullOrWhiteSpace(XMLProcCTe))
                    {
                        return RespostaPadraoErro.obterXmlErroSW(EvbeRen.criarExceptionC("XML do CT-e não pode estar vazio"));
                    }

                    // The file-or-content choice here is made by suffix, not by an Origem
                    // argument. Text ending in .xml or .txt, in any letter case, is read as a
                    // file, and anything else is treated as XML.
                    if (XMLProcCTe.ToLower().EndsWith(".xml") || XMLProcCTe.ToLower().EndsWith(".txt"))
                    {
                        XMLProcCTe = lerArquivoBufferedReader(XMLProcCTe);
                    }

                    switch (identificarEnvioXmlLoteOuXmlDfe(XMLProcCTe))//identifica o XML, se é lote ou cte
                    {
                        case Core.ModeSwitch.ArquivoLoteCTe:
                            conteudoXMLProcCTe = enviarArquivoLote(XMLProcCTe, obterElementoCompactarEnvioArquivo(XMLProcCTe));
                            break;
                        case Core.ModeSwitch.ArquivoCTe:
                            conteudoXMLProcCTe = XMLProcCTe;
                            break;
                        default:
                            // Returning from inside the try leaves the method at once. The error
                            // XML wraps the EvbeRen without throwing it.
                            return RespostaPadraoErro.obterXmlErroSW(EvbeRen.criarExceptionC("Conteudo do XML é inválido"));
                    }
                }
                catch (QuaneVia.EvbeRen erroSW)
                {
                    return RespostaPadraoErro.obterXmlErroSW(erroSW);
                }
                catch (System.Exception erro)
                {
                    return RespostaPadraoErro.obterXmlErroSW(EvbeRen.montarRspErroSWComInnerExceptions(
                        "Erro genérico: ",
                        erro,
                        "Erro ao ler o conteúdo do XML." + Environment.NewLine + "Conteúdo recebido:" + Environment.NewLine + XMLProcCTe,
                        "",
                        ""
                    ));
                }

                // This document is used only to read CNPJ and nCT for the default file name. With
                // XmlResolver set to null, external resources referenced by the XML are not
                // resolved.
                var xml = new System.Xml.XmlDocument();
                xml.XmlResolver = null;
                xml.LoadXml(conteudoXMLProcCTe);

                if (!String.IsNullOrWhiteSpace(Path))
                {
                    // A Path containing ".pdf" anywhere, in any case, is taken as the full file
                    // name; otherwise Path is a directory. Example: "C:\saida" becomes
                    // "C:\saida\", and the file is named DACTE_ followed by the first CNPJ text,
                    // then the first nCT text, then .pdf.
                    if (Path.ToLower().Contains(".pdf"))
                    {
                        Arquivo = Path;
                    }
                    else
                    {
                        if (!(Path.EndsWith("\\") || Path.EndsWith("/")))//possibilidade de receber apenas o path do diretorio onde será salvo os arquivos pdf
                        {
                            Path = Path + "\\";
                        }

                        // GetElementsByTagName returns elements in document order, so the first
                        // CNPJ anywhere in the XML is used. If either tag is absent, the indexer
                        // returns null, and the resulting NullReferenceException reaches the
                        // outermost catch.
                        Arquivo = Path + "DACTE_" + xml.GetElementsByTagName("CNPJ")[0].InnerText + xml.GetElementsByTagName("nCT")[0].InnerText + ".pdf";
                    }
                }
                else
                {
                    // An empty Path is rejected only after the XML has been read and parsed, so
                    // content errors are reported first.
                    return RespostaPadraoErro.obterXmlErroSW(EvbeRen.montarRspErroSWComInnerExceptions("Campo Path não pode estar vazio", null, "Campo Path não pode estar vazio", "Informe o caminho onde o PDF será salvo.", ""));
                }

                xml = null;
                QuaneVia.Extensoes.InternoSW.FinalizadorProcessoExecutado.finalizar();

                try
                {
                    // Generates the PDF through the byte-array overload. On null, the text that
                    // overload stored in ErroDACTE is returned, and no file is touched.
                    Byte[] arquivoBuffer = cteGerarDacte(conteudoXMLProcCTe, PreImpresso, Logo, UsarIp, logoInteiro);
                    if (arquivoBuffer == null)
                    {
                        return ErroDACTE;
                    }

                    //Limpa Arquivo de PDF antes de gerar
                    try
                    {
                        // Deletion failures are ignored. If the file is still locked, File.Create
                        // below fails and the matching catch reports it.
                        if (System.IO.File.Exists(Arquivo))
                        {
                            System.IO.File.Delete(Arquivo);
                        }
                    }
                    catch
                    {
                    }

                    //Salvar arquivo no caminho predefinido pelo usuario
                    System.IO.FileStream arqFile = System.IO.File.Create(Arquivo);
                    arqFile.Write(arquivoBuffer, 0, arquivoBuffer.Length);
                    arqFile.Close();

                    if (Imprimir)
                    {
                        System.Diagnostics.Process processoPdf = new System.Diagnostics.Process();
                        // Default name of the viewer executable; a non-empty PathAcrobat replaces
                        // it.
                        processoPdf.StartInfo.FileName = "AcroRd32.exe";

                        //Verifica se o caminho do Adobe não está vazio.
                        if (PathAcrobat != "") processoPdf.StartInfo.FileName = PathAcrobat;

                        // Double quotes are removed from the file path and the printer name before
                        // each is wrapped in quotes, so neither value can close its quoted
                        // argument early. A null printer gives an empty quoted argument.
                        processoPdf.StartInfo.Arguments = "/t \"" + Arquivo.Replace("\"", "") + "\" \"" + (printer ?? "").Replace("\"", "") + "\" /s";

                        // The same Process object is started once per copy. With NumCopias of 3
                        // the viewer is launched three times with identical arguments. A value of
                        // 0 or less launches nothing, and the method still returns success.
                        for (int i = 0; i < NumCopias; i++)
                        {
                            processoPdf.Start();
                        }
                    }

                    return "";

                }
                catch (System.IO.DirectoryNotFoundException erroSW)
                {
                    // Reached when File.Create cannot find the target directory. Directories are
                    // never created here.
                    return RespostaPadraoErro.obterXmlErroSW(EvbeRen.montarRspErroSWComInnerExceptions(
                        "Diretório não encontrado: " + Arquivo + " ",
                        erroSW,
                        "Diretório não encontrado: " + Arquivo + ". ",
                        "Diretório não encontrado: " + Arquivo + ". Verifique se o diretório realmente existe!<br />Esta rotina por segurança não cria os diretórios, por favor reveja!<br />",
                        "Erro: 269256<br />Nome da Rotina: carregarPDFNFe_1.0_Full_OpenSource_Path<br />Valor: Detalhes"
                    ));
                }
                catch (System.UnauthorizedAccessException erroSW)
                {
                    // Reached when File.Create or Write is denied access. Failures of the earlier
                    // delete never get this far, because they are swallowed.
                    return RespostaPadraoErro.obterXmlErroSW(EvbeRen.montarRspErroSWComInnerExceptions(
                        "Permissão de acesso não permitido: " + Arquivo + " ",
                        erroSW,
                        "Permissão de acesso não permitido: " + Arquivo + ". ",
                        "Permissão de acesso não permitido: " + Arquivo + ". Verifique as permissões do diretório ou realize manualmente a gravação para verificar o erro!<br />Esta rotina por segurança não cria os diretórios, por favor reveja!<br />",
                        "Erro: 269256<br />Nome da Rotina: carregarPDFNFe_1.0_Full_OpenSource_Path<br />Valor: Detalhes"
                    ));
                }
                catch (QuaneVia.EvbeRen erroSW)
                {
                    return RespostaPadraoErro.obterXmlErroSW(erroSW);
                }
                catch (System.Exception erro)
                {
                    return RespostaPadraoErro.obterXmlErroSW(EvbeRen.montarRspErroSWComInnerExceptions(
                        "Erro genérico: " + Arquivo + ". ",
                        erro,
                        "Erro genérico: " + Arquivo + ". ",
                        "",
                        "Erro: 269256<br />Nome da Rotina: carregarPDFNFe_1.0_Full_OpenSource_Path<br />Valor: Detalhes"
                    ));
                }
            }
            catch (System.Exception erro)
            {
                // The only catch in this method that returns plain text rather than error XML.
                return "Erro ao gerar o DACTE: " + EvbeRen.obterMsgExceptions(erro);
            }
        }

        #endregion Métodos Sobrecarregados com path do arquivo

        #region Métodos Sobrecarregados sem path

        /// <summary>
        /// Turns a logo given as an image path into bytes, then delegates to the byte-array
        /// overload that takes a path. An empty or whitespace path gives a null logo.
        /// </summary>
        public string cteGerarDacte(string XMLProcCTe, string Path, bool PreImpresso, bool Imprimir, string Logo, bool UsarIp, int NumCopias = 1, string PathAcrobat = "", bool logoInteiro = false, string printer = "")
        {
            try
            {
                try
                {
                    // Errors from retornarConteudoOuPathLogo arrive as exceptions at the catches
                    // below, which return them as error XML.
                    return cteGerarDacte(XMLProcCTe, Path, PreImpresso, Imprimir, retornarConteudoOuPathLogo(Logo), UsarIp, NumCopias, PathAcrobat, logoInteiro, printer);
                }
                catch (QuaneVia.EvbeRen erroSW)
                {
                    return RespostaPadraoErro.obterXmlErroSW(erroSW);
                }
                catch (System.Exception erro)
                {
                    return RespostaPadraoErro.obterXmlErroSW(RespostaPadraoErro.criarRspErroSWPorMsg(EvbeRen.obterMsgExceptions(erro), erro));
                }
            }
            catch (System.Exception erro)
            {
                return "Erro ao gerar o DACTE: " + EvbeRen.obterMsgExceptions(erro);
            }
        }

        /// <summary>
        /// Returns the PDF bytes, or null after storing the failure text in ErroDACTE. The steps
        /// run in order: validate and classify the XML, fetch client data from the service through
        /// cteGeral, render it with DacteIF, and decode the Base64 output.
        /// </summary>
        public byte[] cteGerarDacte(string XMLProcCTe, bool PreImpresso, byte[] Logo, bool UsarIp, bool logoInteiro = false)
        {
            try
            {
                // A null XMLProcCTe throws on Trim. The outermost catch then stores the plain-text
                // message in ErroDACTE.
                if (String.IsNullOrWhiteSpace(XMLProcCTe.Trim()))
                {
                    ErroDACTE = RespostaPadraoErro.obterXmlErroSW(EvbeRen.montarRspErroSWComInnerExceptions("Erro generico: ", null, "", "Nome do arquivo ou conteúdo é inválido!", ""));
                    return null;
                }

                string ConteudoXml = "";
                try
                {
                    // Unlike the path overload, this method never reads a file, so XMLProcCTe has
                    // to be the XML itself.
                    switch (identificarEnvioXmlLoteOuXmlDfe(XMLProcCTe))//identifica o XML, se é lote ou cte
                    {
                        case Core.ModeSwitch.ArquivoLoteCTe:
                            ConteudoXml = enviarArquivoLote(XMLProcCTe, obterElementoCompactarEnvioArquivo(XMLProcCTe));
                            break;
                        case Core.ModeSwitch.ArquivoCTe:
                            ConteudoXml = XMLProcCTe;
                            break;
                        default:
                            // The error is stored instead of thrown, keeping the rule that this
                            // method reports failures only through ErroDACTE and a null return.
                            ErroDACTE = RespostaPadraoErro.obterXmlErroSW(EvbeRen.criarExceptionC("Conteudo do XML é inválido"));
                            return null;
                    }
                }
                catch (QuaneVia.EvbeRen erroSW)
                {
                    ErroDACTE = RespostaPadraoErro.obterXmlErroSW(erroSW);
                    return null;
                }
                catch (System.Exception erro)
                {
                    ErroDACTE = RespostaPadraoErro.obterXmlErroSW(EvbeRen.montarRspErroSWComInnerExceptions(
                        "Erro genérico: ",
                        erro,
                        "Erro ao ler o conteúdo do XML." + Environment.NewLine + "Conteúdo recebido:" + Environment.NewLine + XMLProcCTe,
                        "",
                        ""
                    ));
                    return null;
                }

                Modelos.TClienteWebR l_ClienteWeb = null;

                try
                {
                    // Needs the stored thumbprint and a round trip to the service. Any failure
                    // here is reported as a failure to obtain client data, including an error
                    // reply or an InvalidCastException from the cast.
                    l_ClienteWeb = (Modelos.TClienteWebR)cteGeral(UsarIp);
                }
                catch (System.Exception erro)
                {
                    ErroDACTE = RespostaPadraoErro.obterXmlErroSW(EvbeRen.montarRspErroSWComInnerExceptions("Erro generico: ", erro, "Não foi possível obter os dados do cliente.", "", ""));
                    return null;
                }

                try
                {
                    ZentaLio.CIF.DacteIF l_Dacte = new ZentaLio.CIF.DacteIF();

                    string xmlProtocolo = null;

                    string l_PdfBase64 = l_Dacte.GeraDACTE(ConteudoXml, Logo, xmlProtocolo, l_ClienteWeb);

                    // DacteIF returns the PDF as Base64. Text that is not valid Base64 throws
                    // FormatException, which the catch below reports as a PDF generation error.
                    return Convert.FromBase64String(l_PdfBase64);
                }
                catch (QuaneVia.EvbeRen erroSW)
                {
                    ErroDACTE = RespostaPadraoErro.obterXmlErroSW(erroSW);
                    return null;
                }
                catch (System.Exception erro)
                {
                    ErroDACTE = RespostaPadraoErro.obterXmlErroSW(EvbeRen.montarRspErroSWComInnerExceptions("Erro genérico: ", erro, "Erro ao gerar o PDF do DACTE.", "", ""));
                    return null;
                }
            }
            catch (System.Exception erro)
            {
                // Reached by failures outside the inner blocks, such as a null XMLProcCTe. The
                // stored text is plain, not XML.
                ErroDACTE = "Erro ao gerar o DACTE: " + EvbeRen.obterMsgExceptions(erro);
                return null;
            }
        }

        #endregion

        #region Métodos Reservados
        /// <summary>
        /// Loads the image at path and re-encodes it into a byte buffer, chosen by file extension;
        /// an empty path returns null. Example: "logo.Tiff" gives "tiff" and TIFF encoding, while
        /// bmp is encoded as JPEG like jpg and jpeg. A path with no dot makes LastIndexOf return
        /// -1, so the whole lowercased path is compared and the unsupported-extension error is
        /// thrown.
        /// </summary>
        private byte[] retornarConteudoOuPathLogo(string path)
        {
            try
            {
                if (String.IsNullOrWhiteSpace(path)) return null;

                var l_img = QuaneVia.Extensoes.ExtensoesSW.Utilidades.Imagem.obterImageByPath(path);
                var ms = QuaneVia.Extensoes.ExtensoesSW.Utilidades.Streaming.criarMemoryStream();

                // The image is already loaded before the extension is checked, so an unreadable
                // file fails before an unsupported extension is noticed.
                var extensao = path.Substring(path.LastIndexOf('.') + 1).Trim().ToLower();

                if (QuaneVia.Extensoes.Extensoes.Comparar(extensao, "bmp")
                    || QuaneVia.Extensoes.Extensoes.Comparar(extensao, "jpg")
                )
                {
                    QuaneVia.Extensoes.InternoSW.ImagemUtilitarios.criarImagemImageFormatJpeg(l_img, ms);
                }
                else if (QuaneVia.Extensoes.Extensoes.Comparar(extensao, "gif"))
                {
                    QuaneVia.Extensoes.InternoSW.ImagemUtilitarios.criarImagemImageFormatGif(l_img, ms);
                }
                else if (QuaneVia.Extensoes.Extensoes.Comparar(extensao, "png"))
                {
                    QuaneVia.Extensoes.InternoSW.ImagemUtilitarios.criarImagemImageFormatPng(l_img, ms);
                }
                else if (QuaneVia.Extensoes.Extensoes.Comparar(extensao, "tiff"))
                {
                    QuaneVia.Extensoes.InternoSW.ImagemUtilitarios.criarImagemImageFormatTiff(l_img, ms);
                }
                else if (QuaneVia.Extensoes.Extensoes.Comparar(extensao, "jpeg"))
                {
                    QuaneVia.Extensoes.InternoSW.ImagemUtilitarios.criarImagemImageFormatJpeg(l_img, ms);
                }
                else
                {
                    ms = null;
                    throw EvbeRen.criarExceptionC("A extensão da imagem não é uma extensão que pode estar sendo carregada!");
                }

                // The buffer is taken from the stream before it is closed, because closing would
                // discard its contents.
                var arquivoBuffer = QuaneVia.Extensoes.ExtensoesSW.Utilidades.Streaming.converterMsParaBuffer(ms);
                l_img.Dispose();
                QuaneVia.Extensoes.ExtensoesSW.Utilidades.Streaming.fecharDisposeStream(ms);
                return arquivoBuffer;
            }
            catch (System.Exception erro)
            {
                // Every failure, including the unsupported-extension error, is rethrown wrapped,
                // with the image path in its detail text.
                throw EvbeRen.montarRspErroSWComInnerExceptions(
                    "Erro ao carregar a imagem do logo." + Environment.NewLine + EvbeRen.obterMsgExceptions(erro),
                    erro,
                    "Erro ao carregar a imagem do logo.",
                    "Verifique a imagem informada: " + path,
                    ""
                );
            }

        }

        /// <summary>
        /// Fetches the client data used by the DACTE. It puts the certificate from m_Thumbprint on
        /// the general proxy, applies the same URL substitution and validation callback, and calls
        /// obterClienteWeb. An error reply becomes an exception. Any other reply is read as Base64,
        /// decoded and binary-deserialized with TClienteWebRBinder, and the caller casts the
        /// result.
        /// </summary>
        private object cteGeral(bool UsarIp)
        {
            try
            {
                System.Security.Cryptography.X509Certificates.X509Certificate2 l_Certificado;

                if (String.IsNullOrWhiteSpace(m_Thumbprint)) throw EvbeRen.criarExceptionC("Thumbprint não pode estar vazio.");

                var l_Geral = new nfeObrarixSwGeral.nfeObrarixSwGeral();

                l_Certificado = CspSW.GetCertificateByThumprint2(StoreName.My, StoreLocation.CurrentUser, m_Thumbprint);
                int intRetorno = l_Geral.ClientCertificates.Add(l_Certificado);

                if (UsarIp)
                {
                    l_Geral.Url = l_Geral.Url.Replace(HOST_SERVIDOR, IP_SERVIDOR);
                }

                // Registers the callback before obterClienteWeb so a request sent to the IP passes
                // the name check.
                habilitarProtocoloSegurancaSSL3_TLS(UsarIp);

                string resposta = l_Geral.obterClienteWeb();

                // This is a plain substring search, so any reply containing "<erro" anywhere is
                // treated as an error.
                if (resposta.Contains("<erro"))
                {
                    throw EvbeRen.criarExceptionPorXmlErro(resposta);
                }

                // Base64 text that fails to decode throws FormatException, which the caller
                // reports as a failure to obtain client data.
                byte[] l_Bytes = Convert.FromBase64String(resposta);
                return QuaneVia.SerializacaoBinario.Deserializa(l_Bytes, new Modelos.TClienteWebRBinder());
            }
            catch (QuaneVia.EvbeRen erroSW)
            {
                throw erroSW;
            }
            catch (System.Exception erro)
            {
                throw erro;
            }
        }

        #endregion

        #region Métodos Auxiliares

        /// <summary>
        /// Lê o arquivo informado e retorna o seu conteúdo
        /// </summary>
        private string lerArquivoBufferedReader(string arquivoDistDfeInt)
        {
            try
            {
                // Reads the file through the shared streaming helpers. Each I/O exception type is
                // rethrown as an EvbeRen with the path in its messages.
                System.IO.StreamReader l_strm = QuaneVia.Extensoes.ExtensoesSW.Utilidades.Streaming.criarStreamReader(arquivoDistDfeInt);
                // The whole file is returned as one string by the shared streaming helper, and
                // callers treat it as XML or lot text.
                string v_ConteudoXml = QuaneVia.Extensoes.ExtensoesSW.Utilidades.Streaming.fazerLeituraLinha(l_strm);
                QuaneVia.Extensoes.ExtensoesSW.Utilidades.Streaming.desalocarRefDisposeStreamReader(l_strm);
                return v_ConteudoXml;
            }
            catch (System.IO.DirectoryNotFoundException erroSW)
            {
                throw EvbeRen.montarRspErroSWComInnerExceptions(
                    "Diretório não encontrado: " + arquivoDistDfeInt + " ",
                    erroSW,
                    "Diretório não encontrado: " + arquivoDistDfeInt + ". ",
                    "Diretório não encontrado: " + arquivoDistDfeInt + ". Verifique se o diretório realmente existe!<br />Esta rotina por segurança não cria os diretórios, por favor reveja!<br />",
                    "Erro: 269256<br />Nome da Rotina: carregarPDFNFe_1.0_Full_OpenSource_Path<br />Valor: Detalhes"
                );
            }
            catch (System.IO.FileNotFoundException erroSW)
            {
                throw EvbeRen.montarRspErroSWComInnerExceptions(
                    "Arquivo não encontrado: " + arquivoDistDfeInt + " ",
                    erroSW,
                    "Arquivo não encontrado: " + arquivoDistDfeInt + " Verifique se o diretório e o arquivo realmente existe!<br />Esta rotina por segurança não cria os diretórios, por favor reveja!<br />",
                    "Arquivo não encontrado: " + arquivoDistDfeInt + ". Verifique se o diretório e o arquivo realmente existe!<br />Esta rotina por segurança não cria os diretórios, por favor reveja!<br />",
                    ""
                );
            }
            catch (System.UnauthorizedAccessException erroSW)
            {
                // An access-denied error is reported with the same directory-not-found messages
                // and codes as the first case, so the text alone does not tell the two apart.
                throw EvbeRen.montarRspErroSWComInnerExceptions(
                    "Diretório não encontrado: " + arquivoDistDfeInt + " ",
                    erroSW,
                    "Diretório não encontrado: " + arquivoDistDfeInt + ". ",
                    "Diretório não encontrado: " + arquivoDistDfeInt + ". Verifique se o diretório realmente existe!<br />Esta rotina por segurança não cria os diretórios, por favor reveja!<br />",
                    "Erro: 269256<br />Nome da Rotina: carregarPDFNFe_1.0_Full_OpenSource_Path<br />Valor: Detalhes"
                );
            }
            catch (System.Exception erro)
            {
                // Anything else is wrapped with the original message appended, including
                // exceptions raised inside the streaming helpers.
                throw EvbeRen.montarRspErroSWComInnerExceptions(
                    "Erro ao carregar do arquivo: " + arquivoDistDfeInt + " ",
                    erro,
                    "Erro ao carregar do arquivo: " + arquivoDistDfeInt + ". " + EvbeRen.obterMsgExceptions(erro),
                    "Erro ao carregar do arquivo: " + arquivoDistDfeInt + " Verifique se o diretório e o arquivo realmente existe.",
                    "Erro: 269257<br />Nome da Rotina: carregarPDFNFe_1.0_Full_OpenSource_Path<br />Valor: Detalhes"
                );
            }
        }

        /// <summary>
        /// Identifica se o conteúdo recebido é um lote ou um CT-e
        /// </summary>
        private Core.ModeSwitch identificarEnvioXmlLoteOuXmlDfe(string Conteudo)
        {

            // Reads line by line, skipping whitespace-only lines, and decides from the first
            // non-blank line only. If that line contains either casing of the lot root tag, the
            // content is a lot. Otherwise it is a single CT-e, and that includes content whose
            // lines are all blank. So a line placed before the root tag on its own line decides
            // the result by itself.
            System.IO.StringReader v_strm = null;

            v_strm = QuaneVia.Extensoes.ExtensoesSW.Utilidades.Streaming.drtParaStringReader(Conteudo);
            string v_ConteudoXml = QuaneVia.Extensoes.ExtensoesSW.Utilidades.Streaming.fazerLeituraLinhaEDoStringReader(v_strm);//faz a leitura das linhas do XML

            while (v_ConteudoXml != null && String.IsNullOrWhiteSpace(v_ConteudoXml))
            {
                v_ConteudoXml = QuaneVia.Extensoes.ExtensoesSW.Utilidades.Streaming.fazerLeituraLinhaEDoStringReader(v_strm);//faz a leitura das linhas do XML
            }

            if (v_ConteudoXml != null && (v_ConteudoXml.Contains(system.dados.cteEnvio.TagRaizEnvioDistLote) || v_ConteudoXml.Contains(system.dados.cteEnvio.TagRaizEnvioDistLoteMinusculo)))
            {//identifica lote
                // Both release calls run on either branch before returning.
                QuaneVia.Extensoes.ExtensoesSW.Utilidades.Streaming.fecharDisposeStringReader(v_strm);
                QuaneVia.Extensoes.ExtensoesSW.Utilidades.Streaming.desalocarRefStringReader(v_strm);
                return Core.ModeSwitch.ArquivoLoteCTe;
            }
            else
            {//identifica cte
                QuaneVia.Extensoes.ExtensoesSW.Utilidades.Streaming.fecharDisposeStringReader(v_strm);
                QuaneVia.Extensoes.ExtensoesSW.Utilidades.Streaming.desalocarRefStringReader(v_strm);
                return Core.ModeSwitch.ArquivoCTe;
            }
        }

        /// <summary>
        /// Verifica a versão do schema informada para o lote
        /// </summary>
        private string enviarArquivoLote(string arquivoDistDfeInt, string compactar)
        {
            try
            {
                // compactar is "1" or empty, as produced by obterElementoCompactarEnvioArquivo.
                // The same value is shown in the message after converterVersaoLayout.
                versaoCTeSefazSchema versaoSchema = ObrarixCTe.Auxiliares.AuxiliarCte.selecionarVersaoWebServer(compactar);

                throw EvbeRen.criarExceptionC("Versão do webService do Conteúdo selecionado é inválida :" + QuaneVia.Extensoes.Extensoes.converterVersaoLayout(compactar) + ". Por favor selecione uma versão válida (ex.: 1.0, 1.1, 2.0, 3.0, 3.2).");
            }
            catch (QuaneVia.EvbeRen erroSW)
            {
                // The EvbeRen is rethrown to the caller, whose catch turns it into error XML or
                // stores it in ErroDACTE.
                throw erroSW;
            }
        }

        /// <summary>
        /// Lê o segundo campo da segunda linha do conteúdo
        /// </summary>
        private string obterElementoCompactarEnvioArquivo(string arquivoDistDfeInt)
        {
            // Reads the first line and discards it, then splits the second line on '|'. Example: a
            // second line "X|1|Y" gives the fields X, 1 and Y and returns "1". " 1 " in that field
            // also returns "1" after Trim. "X|2", or a line with no '|', returns an empty string.
            System.IO.StringReader l_strm = QuaneVia.Extensoes.ExtensoesSW.Utilidades.Streaming.drtParaStringReader(arquivoDistDfeInt);
            string v_ConteudoXml = QuaneVia.Extensoes.ExtensoesSW.Utilidades.Streaming.fazerLeituraLinhaEDoStringReader(l_strm);
            v_ConteudoXml = QuaneVia.Extensoes.ExtensoesSW.Utilidades.Streaming.fazerLeituraLinhaEDoStringReader(l_strm);

            string[] campos = v_ConteudoXml.Split('|');

            if (campos.Length >= 2)
            {
                if (campos[1].Trim() == "1") return "1";
            }

            return "";
        }

        /// <summary>
        /// Acts only when UsarIp is true. It appends this class's callback to ServicePointManager's
        /// current one, which is shared by the whole process and stays in place for later requests,
        /// including those made without the IP.
        /// </summary>
        private void habilitarProtocoloSegurancaSSL3_TLS(bool UsarIp = false)
        {
            if (UsarIp)
            {
                System.Net.Security.RemoteCertificateValidationCallback remoteCertificate = System.Net.ServicePointManager.ServerCertificateValidationCallback;
                // Each call combines again, so the callback can appear several times in the
                // invocation list. For a multicast delegate that returns a value, the result of
                // the last delegate invoked is used, and that is this class's callback.
                if (MyRemoteCertificateValidationCallback == null) MyRemoteCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(retornarCertificadoValido_v4);
                System.Net.ServicePointManager.ServerCertificateValidationCallback =
                    (System.Net.Security.RemoteCertificateValidationCallback)System.Delegate.Combine(
                        remoteCertificate,
                        MyRemoteCertificateValidationCallback
                    );
            }
        }

        /// <summary>
        /// Accepts a certificate with no policy errors. The only error tolerated is a name mismatch
        /// on its own, so any flag combined with it, such as chain errors, fails.
        /// </summary>
        private static bool retornarCertificadoValido_v4(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors errors)
        {
            if (errors == System.Net.Security.SslPolicyErrors.None) return true;
            if (errors != System.Net.Security.SslPolicyErrors.RemoteCertificateNameMismatch) return false;

            var requisicao = sender as System.Net.HttpWebRequest;
            // Even for a name mismatch, the request must be an HttpWebRequest whose URI host
            // equals the configured IP, ignoring case, and the certificate must name the
            // configured host.
            if (requisicao == null || !String.Equals(requisicao.RequestUri.Host, IP_SERVIDOR, StringComparison.OrdinalIgnoreCase)) return false;

            return certificadoEmitidoParaHost(certificate, HOST_SERVIDOR);
        }

        private static bool certificadoEmitidoParaHost(System.Security.Cryptography.X509Certificates.X509Certificate certificate, string host)
        {
            if (certificate == null) return false;
            var cert2 = new X509Certificate2(certificate);
            var nomes = new System.Collections.Generic.List<string>();
            nomes.Add(cert2.GetNameInfo(X509NameType.DnsName, false));
            foreach (X509Extension extensao in cert2.Extensions)
            {
                if (extensao.Oid == null || extensao.Oid.Value != "2.5.29.17") continue;
                // Format(true) puts one entry per line, and lines without '=' are skipped.
                foreach (string linha in extensao.Format(true).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int igual = linha.IndexOf('=');
                    if (igual >= 0) nomes.Add(linha.Substring(igual + 1).Trim());
                }
            }
            foreach (string nome in nomes)
            {
                if (String.IsNullOrEmpty(nome)) continue;
                if (String.Equals(nome, host, StringComparison.OrdinalIgnoreCase)) return true;
                // Example: for host "a.b.c" the first dot is at index 1, so "*.b.c" matches
                // because ".b.c" equals ".b.c", while "*.c" does not. A host with no dot, or one
                // starting with a dot, gives ponto of -1 or 0, so only exact matches count.
                int ponto = host.IndexOf('.');
                if (nome.StartsWith("*.") && ponto > 0 && String.Equals(nome.Substring(1), host.Substring(ponto), StringComparison.OrdinalIgnoreCase)) return true;
            }
            return false;
        }

        #endregion Métodos Auxiliares
    }
}
