/*
 * Exposes a COM-visible class that calls service clients to query, issue and cancel NFS-e
 * documents, query taxpayer registration and service status, and turn an RPS XML into a PDF that
 * can also be sent to a printer. Each service call follows one path: look up the client
 * certificate by the stored thumbprint, attach it to a new client, optionally rewrite the client
 * URL from host name to IP address, set the process-wide certificate validation callback through
 * SSLCheck, then invoke the operation. Most failures are turned into message strings by
 * Excecoes.AvaliarExcecao and returned instead of thrown. The stored thumbprint is the state the
 * calls share, so definirCertificadoUsuario must run first; imprimeRPS also leaves its last error
 * in ErroDANFE.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;
using System.Net;
using System.Net.Security;
using System.Text.RegularExpressions;
using System.Xml;
using System.Security.Cryptography.X509Certificates;

using ESTR = ZenvoVo.ObrarixRSLibrary.Strings.Strings;

using Modelos;

using ImpressaoRpsSW;

using QuaneVia;
using CriptografiaSW;

namespace GalmeVel
{
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class ObrarixRSLibrary : IObrarixRSLibrary
    {
        #region Constantes

        const string _urlBasePublico = "203.0.113.54";

        #endregion
        #region Variáveis

        /// <summary>
        /// Certificate thumbprint set by definirCertificadoUsuario and read by every service call
        /// to find the client certificate in the current user's personal store.
        /// </summary>
        string _thumbCertificado;
        /// <summary>
        /// Last error message written by imprimeRPS when building the web-service profile or
        /// generating the PDF fails.
        /// </summary>
        string _erroDANFE;

        #endregion
        #region Propriedades

        /// <summary>
        /// Callers that get null back from imprimeRPS read the error text from here.
        /// </summary>
        public string ErroDANFE
        {
            get
            {
                return _erroDANFE;
            }

            set
            {
                _erroDANFE = value;
            }
        }

        #endregion

        #region Métodos

        #region NFE x.00

        /// <summary>
        /// Selects the certificate for all later calls and checks it by calling Dados on the
        /// general service, returning that raw reply or an error message.
        /// </summary>
        public string definirCertificadoUsuario (string thumb, bool UsarIp)
        {
            // The thumbprint is stored before the lookup, so it stays set even when the lookup or
            // the service call fails.
            _thumbCertificado = thumb;
            try
            {
                nfeObrarixSwGeral.nfeObrarixSwGeral nfe = new nfeObrarixSwGeral.nfeObrarixSwGeral();
                X509Certificate2 cert = CspSW.GetCertificateByThumprint2(StoreName.My, StoreLocation.CurrentUser, _thumbCertificado);
                int habilitado;

                habilitado = nfe.ClientCertificates.Add(cert);
                if (UsarIp)
                    nfe.Url = nfe.Url.Replace(ESTR.ENDERECO_HOST, ESTR.ENDERECO_IP);
                // Must run before the request so the validation callback matches the UsarIp choice
                // of this call.
                SSLCheck(UsarIp);
                return nfe.Dados();
            }
            catch (EvbeRen ex) { return Excecoes.AvaliarExcecao(ex); }
            catch (Exception ex) { return Excecoes.AvaliarExcecao(new EvbeRen(ex.Message, ex)); }
        }

        #endregion

        #region NFSE

        #region Consulta

        /// <summary>
        /// Sends a query XML, given either as the XML text itself or as a file path, and returns
        /// the service reply or an error message.
        /// </summary>
        public string nfseConsultar(string Conteudo, string Origem, bool UsarIp)
        {
            // This check sits outside the try, so an empty thumbprint reaches the caller as a
            // thrown EvbeRen rather than a returned message.
            if (Util.StrVazia(_thumbCertificado))
                throw new EvbeRen(ESTR.ERRO_CERTIFICADO_NAO_SELECIONADO);

            string ConteudoXML = null;
            X509Certificate2 cert;
            try
            {
                // Origem picks how Conteudo is read: the file constant makes it a path that is
                // read from disk, the variable constant keeps it as XML text, anything else is
                // rejected. A null Origem throws inside the try and comes back as a message
                // prefixed with ESTR.ARQUIVO_LOTE.
                if (Util.StrVazia(Conteudo))
                    throw new EvbeRen(ESTR.FONTE_SEFAZR_VAZIA);
                else if (Strings.Igual(Origem.ToLower().Trim(),ESTR.FONTE_SEFAZR_ARQUIVO))
                    Conteudo = LerTexto(Conteudo);
                else if (Strings.Igual(Origem.ToLower().Trim(),ESTR.FONTE_SEFAZR_VARIAVEL))
                { }              
                else
                    throw new EvbeRen(ESTR.FONTE_SEFAZR_INVALIDA);

                ConteudoXML = Conteudo;
                cert = CspSW.GetCertificateByThumprint2(StoreName.My, StoreLocation.CurrentUser, _thumbCertificado);
            }
            catch (EvbeRen ex) { return Excecoes.AvaliarExcecao(ex); }
            catch (Exception ex) { return Excecoes.AvaliarExcecao(new EvbeRen(ESTR.ARQUIVO_LOTE + ex.Message, ex)); }

            // The client is built only after the content and certificate are ready, because every
            // failure above has already returned.
            var nfse = new nfseEnotaSwConsulta.nfseEnotaSwConsulta();

            int habilitado = nfse.ClientCertificates.Add(cert);
            string retorno = "";

            try
            {
                if (UsarIp) nfse.Url = nfse.Url.Replace(ESTR.ENDERECO_HOST, ESTR.ENDERECO_IP);
                SSLCheck(UsarIp);

                // The reply string is returned unchanged; a service-side error inside it is not
                // detected here.
                retorno = nfse.ConsultarNFSe(ConteudoXML);
            }
            catch (EvbeRen ex) { return Excecoes.AvaliarExcecao(ex); }
            catch (Exception ex) { return Excecoes.AvaliarExcecao(new EvbeRen(ex.Message, ex)); }
            return retorno;
        }

        #endregion

        #region Emissão

        /// <summary>
        /// Same flow as nfseConsultar but calls EmitirNFSe, and unexpected read errors are prefixed
        /// with ESTR.ARQUIVO_LOTE_EMISSAO.
        /// </summary>
        public string nfseAprovar(string Conteudo, string Origem, bool UsarIp)
        {
            if (Util.StrVazia(_thumbCertificado))
                throw new EvbeRen(ESTR.ERRO_CERTIFICADO_NAO_SELECIONADO);
            string ConteudoXML = null;
            X509Certificate2 cert;
            try
            {
                if (Util.StrVazia(Conteudo))
                    throw new EvbeRen(ESTR.FONTE_SEFAZR_VAZIA);
                else if (Strings.Igual(Origem.ToLower().Trim(),ESTR.FONTE_SEFAZR_ARQUIVO))
                    Conteudo = LerTexto(Conteudo);
                else if (Strings.Igual(Origem.ToLower().Trim(),ESTR.FONTE_SEFAZR_VARIAVEL))
                { }              
                else
                    throw new EvbeRen(ESTR.FONTE_SEFAZR_INVALIDA);
                ConteudoXML = Conteudo;
                cert = CspSW.GetCertificateByThumprint2(StoreName.My, StoreLocation.CurrentUser, _thumbCertificado);
            }
            catch (EvbeRen ex) { return Excecoes.AvaliarExcecao(ex); }
            catch (Exception ex) { return Excecoes.AvaliarExcecao(new EvbeRen(ESTR.ARQUIVO_LOTE_EMISSAO + ex.Message, ex)); }

            nfseEnotaSwEmissao.nfseEnotaSwEmissao nfse = new nfseEnotaSwEmissao.nfseEnotaSwEmissao();

            int habilitado = nfse.ClientCertificates.Add(cert);
            string retorno = "";

            try
            {
                if (UsarIp) nfse.Url = nfse.Url.Replace(ESTR.ENDERECO_HOST, ESTR.ENDERECO_IP);
                SSLCheck(UsarIp);

                retorno = nfse.EmitirNFSe(ConteudoXML);
            }
            catch (EvbeRen ex) { return Excecoes.AvaliarExcecao(ex); }
            catch (Exception ex) { return Excecoes.AvaliarExcecao(new EvbeRen(ex.Message, ex)); }
            return retorno;
        }

        #endregion

        #region Cancelamento

        /// <summary>
        /// Unlike the query and issue methods, the thumbprint check is inside the try, so a missing
        /// certificate comes back as a message, and the content is read only after the client
        /// exists.
        /// </summary>
        public string nfseCancelar(string Conteudo, string Origem, bool UsarIp)
        {
            X509Certificate2 cert;
            try
            {
                if (Util.StrVazia(_thumbCertificado))
                    throw new EvbeRen(ESTR.ERRO_CERTIFICADO_NAO_SELECIONADO);

                cert = CspSW.GetCertificateByThumprint2(StoreName.My, StoreLocation.CurrentUser, _thumbCertificado);
            }
            catch (EvbeRen ex) { return Excecoes.AvaliarExcecao(ex); }
            catch (Exception ex) { return Excecoes.AvaliarExcecao(new EvbeRen(ex.Message, ex)); }

            var nfse = new nfseEnotaSwCancelar.nfseEnotaSwCancelar();
            int habilitado = nfse.ClientCertificates.Add(cert);
            string retorno = "";

            try
            {
                // An unreadable file or an invalid Origem lands in the generic catch below,
                // without a batch-file prefix.
                if (Util.StrVazia(Conteudo))
                    throw new EvbeRen(ESTR.FONTE_SEFAZR_VAZIA);
                else if (Strings.Igual(Origem.ToLower().Trim(), ESTR.FONTE_SEFAZR_ARQUIVO))
                    Conteudo = LerTexto(Conteudo);
                else if (Strings.Igual(Origem.ToLower().Trim(), ESTR.FONTE_SEFAZR_VARIAVEL))
                { }
                else
                    throw new EvbeRen(ESTR.FONTE_SEFAZR_INVALIDA);

                if (UsarIp) nfse.Url = nfse.Url.Replace(ESTR.ENDERECO_HOST, ESTR.ENDERECO_IP); 
                SSLCheck(UsarIp);

                retorno = nfse.CancelarNFSe(Conteudo);
            }
            catch (EvbeRen ex) { return Excecoes.AvaliarExcecao(ex); }
            catch (Exception ex) { return Excecoes.AvaliarExcecao(new EvbeRen(ex.Message, ex)); }
            return retorno;
        }

        #endregion

        #endregion

        #region NFE 5.02 e NFe 5.00

        #region Consulta Cadastro

        /// <summary>
        /// Passes the XML text straight to the service; there is no file option, and the thumbprint
        /// is not checked before the lookup.
        /// </summary>
        public string consultaCadastro(string XMLConsCad, bool UsarIp)
        {
            X509Certificate2 cert;
            try
            {
                cert = CspSW.GetCertificateByThumprint2(StoreName.My, StoreLocation.CurrentUser, _thumbCertificado);
            }
            catch (EvbeRen ex) { return Excecoes.AvaliarExcecao(ex); }
            catch (Exception ex) { return Excecoes.AvaliarExcecao(new EvbeRen(ex.Message, ex)); }

            nfeObrarixSwConsultaCadastro.nfeObrarixSwConsultaCadastro consulta = new nfeObrarixSwConsultaCadastro.nfeObrarixSwConsultaCadastro();

            int habilitado = consulta.ClientCertificates.Add(cert);
            string retorno = "";

            try
            {
                if (UsarIp)
                    consulta.Url = consulta.Url.Replace(ESTR.ENDERECO_HOST, ESTR.ENDERECO_IP);
                SSLCheck(UsarIp);
                retorno = consulta.SoapConsultaCadastro(XMLConsCad);
            }
            catch (EvbeRen ex) { return Excecoes.AvaliarExcecao(ex); }
            catch (Exception ex) { return Excecoes.AvaliarExcecao(new EvbeRen(ex.Message, ex)); }
            return retorno;
        }

        #endregion        
        #region Consulta Status Servido

        /// <summary>
        /// Same shape as consultaCadastro, calling SoapStatus with the status-request XML.
        /// </summary>
        public string consultaStatusServico(string XMLConsStat, bool UsarIp)
        {
            X509Certificate2 cert;
            try
            {
                cert = CspSW.GetCertificateByThumprint2(StoreName.My, StoreLocation.CurrentUser, _thumbCertificado);
            }
            catch (EvbeRen ex) { return Excecoes.AvaliarExcecao(ex); }
            catch (Exception ex) { return Excecoes.AvaliarExcecao(new EvbeRen(ex.Message, ex)); }

            nfeObrarixSwConsultaStatus.nfeObrarixSwConsultaStatus consulta = new nfeObrarixSwConsultaStatus.nfeObrarixSwConsultaStatus();        
            int habilitado = consulta.ClientCertificates.Add(cert);
            string retorno = "";

            try
            {
                if (UsarIp)
                    consulta.Url = consulta.Url.Replace(ESTR.ENDERECO_HOST, ESTR.ENDERECO_IP);
                SSLCheck(UsarIp);
                retorno = consulta.SoapStatus(XMLConsStat);
            }
            catch (EvbeRen ex) { return Excecoes.AvaliarExcecao(ex); }
            catch (Exception ex) { return Excecoes.AvaliarExcecao(new EvbeRen(ex.Message, ex)); }
            return retorno;
        }

        #endregion
      
        #endregion        

        #region Impressoes

        #region RPS

        /// <summary>
        /// Loads the logo file into bytes first; LerLogo throws EvbeRen and this call has no try,
        /// so a bad logo file reaches the caller as an exception.
        /// </summary>
        public string imprimeRPS(string xmlRPS, string Path, bool Imprimir, bool UsarIp, string pathLogo = null, int NumCopias = 1, string PathAcrobat = "", string cwSer = "", string printer = "")
        {
            return imprimeRPS(xmlRPS, Path, Imprimir, UsarIp, LerLogo(pathLogo), NumCopias, PathAcrobat, cwSer, printer);
        }

        /// <summary>
        /// Returns "" on success, an error string on most failures, and null when the service
        /// profile cannot be built, in which case the message is in ErroDANFE.
        /// </summary>
        public string imprimeRPS(string xmlRPS, string Path, bool Imprimir, bool UsarIp, byte[] logo, int NumCopias = 1, string PathAcrobat = "", string cwSer = "", string printer = "")
        {
            try
            {
                string dir = "";
                string conteudoXML = "";

                #region Verificações de Diretório e XML

                try
                {
                    if (Util.StrVazia(xmlRPS))
                        return Excecoes.AvaliarExcecao(new EvbeRen(ESTR.ERRO_RPS_CAMINHO_ARQUIVO_VAZIO));

                    // An input ending with either XML file suffix is read from disk; any other
                    // value is treated as the XML text itself.
                    if (xmlRPS.ToLower().EndsWith(ESTR.NFSE_XML_ARQUIVO) || xmlRPS.ToLower().EndsWith(ESTR.NFSE_XML_ARQUIVO2))
                    {
                        try
                        {
                            xmlRPS = LerTexto(xmlRPS);
                        }
                        catch (EvbeRen ex) { throw ex; }
                    }
                    conteudoXML = xmlRPS;
                }
                catch (EvbeRen ex) { return Excecoes.AvaliarExcecao(ex); }
                catch (Exception ex) { return Excecoes.AvaliarExcecao(new EvbeRen(ESTR.ERRO_IMPRIMIR_DANFE_STREAM, ex, String.Concat(ESTR.ERRO_CONSULTA_STATUS_LOG2, Environment.NewLine, xmlRPS), ESTR.SOLUCAO_PADRAO_RPS, ESTR.SOLUCAO_LER_XML_RPS)); }

                XmlDocument documento = new XmlDocument();
                // A parse failure here is caught only by the outermost handler, which returns
                // ESTR.ERRO_RPS_GERAR plus the exception message.
                documento.LoadXml(conteudoXML);

                // An empty Path is rejected; a path ending in ".pdf" (any case) is the output
                // file; any other value is a folder and the file name is built from it.
                if (Util.StrVazia(Path))
                    return Excecoes.AvaliarExcecao(new EvbeRen(ESTR.ERRO_PDF_GERAR_CAMINHO_VAZIO, null, ESTR.PARAM_CAMINHO_PDF_EXEMPLO, ESTR.MENSAGEM_CAMINHO_PDF_VAZIO, ESTR.SOLUCAO_CAMINHO_PDF_VAZIO));
                else if (Path.ToLower().EndsWith(".pdf"))
                    dir = Path;
                else
                {
                    // Either separator suffix is accepted; if neither is present the first one is
                    // added.
                    if (!(Path.EndsWith(ESTR.SUFIXO_BARRA) || Path.EndsWith(ESTR.SUFIXO_BARRA_02)))
                        Path += ESTR.SUFIXO_BARRA;

                    // The PDF name joins the folder, the ESTR.PATH_RPS prefix, the text of the
                    // first RPS-number element and ".pdf". If that element is absent, the
                    // resulting exception goes to the outermost handler.
                    dir = String.Concat(Path, ESTR.PATH_RPS, documento.GetElementsByTagName(ESTR.TAG_NUMERO_RPS)[0].InnerText, ".pdf");
                }

                #endregion

                // Only the built path and the XML text are needed from here on, so the parsed
                // document is released and a collection forced.
                documento = null;
                GC.Collect();

                TClienteWebR cliente;

                try
                {
                    #region Criação do WS

                    // A failure while building the profile stores the message in ErroDANFE and
                    // returns null instead of a string.
                    try
                    {   
                        // Profile deserialized from the general service's Dados reply, using the
                        // stored certificate.
                        cliente = (TClienteWebR)this.criarWebService(UsarIp);

                        // cwSer is an optional Base64 binary-serialized client whose settings
                        // override the service profile.
                        if (!Util.StrVazia(cwSer))
                        {
                            byte[] dadosCliente = Convert.FromBase64String(cwSer);
                            var retorno = (TClienteWebR)SerializacaoBinario.Deserializa(dadosCliente);
                            if (retorno != null)
                            {
                                // String settings are copied only when non-empty, so blank values
                                // keep the service's defaults.
                                if (!Util.StrVazia(retorno.Perfil))
                                    cliente.Perfil = retorno.Perfil;
                                if (!Util.StrVazia(retorno.TimeOut))
                                    cliente.TimeOut = retorno.TimeOut;
                                if (!Util.StrVazia(retorno.RetirarTrecho))
                                    cliente.RetirarTrecho = retorno.RetirarTrecho;
                                // TruncarTrechos and Proxy are copied unconditionally, so a null
                                // Proxy in cwSer replaces the profile's.
                                cliente.TruncarTrechos = retorno.TruncarTrechos;
                                if (!Util.StrVazia(retorno.Signature))
                                    cliente.Signature = retorno.Signature;
                                cliente.Proxy = retorno.Proxy;
                            }
                        }
                    }
                    catch (Exception ex) { ErroDANFE = Excecoes.AvaliarExcecao(new EvbeRen(ESTR.ERRO_CONSULTAR_WEBSERVICE, ex, "", ESTR.SOLUCAO_PADRAO_RPS, ESTR.SOLUCAO_CONSULTAR_WEBSERVICE)); return null; }

                    #endregion

                    byte[] f;
                    try
                    {
                        // The empty third argument and the profile go to the PDF generator along
                        // with the XML and the optional logo bytes.
                        f = new ImpressaoRps().GerarDANFSE(conteudoXML, logo, "", cliente);
                    }
                    catch (EvbeRen ex) { ErroDANFE = Excecoes.AvaliarExcecao(ex); f = null; }
                    catch (Exception ex) { ErroDANFE = Excecoes.AvaliarExcecao(new EvbeRen(ESTR.ERRO_IMPRIMIR_DANFE_STREAM, ex, ESTR.MENSAGEM_GERAR_PDF_RPS, ESTR.SOLUCAO_PADRAO_RPS, ESTR.SOLUCAO_GERAR_PDF_RPS)); f = null; }

                    // Both catches above set f to null, so this returns the message they stored.
                    if (f == null)
                        return ErroDANFE;

                    try
                    {
                        // Deletion errors are swallowed; if the file is still locked, File.Create
                        // below throws and the matching catch reports it with the path.
                        if (File.Exists(dir)) 
                            File.Delete(dir);
                    }
                    catch { }

                    FileStream fs = System.IO.File.Create(dir);
                    fs.Write(f, 0, f.Length);
                    fs.Close();

                    // The viewer defaults to ESTR.PROG_ADOBE_READER and is replaced by PathAcrobat
                    // when that is non-empty.
                    if (Imprimir)
                    {
                        Process imprime = new Process();

                        imprime.StartInfo.FileName = ESTR.PROG_ADOBE_READER;
                        if (PathAcrobat != "")
                            imprime.StartInfo.FileName = PathAcrobat;
                        // Quotes are stripped from the path and printer name because the argument
                        // template places them inside its own quoted segments; a null printer
                        // becomes empty in String.Concat.
                        imprime.StartInfo.Arguments = String.Concat(ESTR.PARAM_PRINT_TO, SemAspas(dir), ESTR.PARAM_PRINT_TO2, SemAspas(printer), ESTR.PARAM_PRINT_TO3);

                        // Starts the viewer once per copy; a NumCopias of zero or less prints
                        // nothing.
                        for (int i = 0; i < NumCopias; i++)
                            imprime.Start();
                    }
                    // An empty string signals success to the caller.
                    return "";
                }
                catch (DirectoryNotFoundException ex) { return Excecoes.AvaliarExcecao(new EvbeRen(String.Concat(ESTR.DIRETORIO_PDF_NAO_ENCONTRADO, dir, ESTR.SUFIXO_CAMINHO), ex, String.Concat(ESTR.LENDO_ARQUIVO, dir, ESTR.SOLUCAO_PERGUNTAR_ADMINISTRADOR_02), String.Concat(ESTR.MENSAGEM_NAO_ENCONTRADO, dir, ESTR.SUFIXO_CAMINHO), ESTR.SOLUCAO_DIRETORIO_PDF)); }
                catch (UnauthorizedAccessException ex) { return Excecoes.AvaliarExcecao(new EvbeRen(String.Concat(ESTR.ERRO_ACESSO_PDF, dir, ESTR.SOLUCAO_ACESSO_PDF), ex, String.Concat(ESTR.MENSAGEM_ACESSO_PDF, dir, ESTR.SUFIXO_CAMINHO), String.Concat(ESTR.MENSAGEM_ACESSO_PDF_02, dir, ESTR.SUFIXO_CAMINHO), ESTR.SOLUCAO_ACESSO_PDF_02)); }
                catch (EvbeRen ex) { return Excecoes.AvaliarExcecao(ex); }
                catch (Exception ex) { return Excecoes.AvaliarExcecao(new EvbeRen(String.Concat(ESTR.ERRO_GRAVAR_PDF, dir, ESTR.SUFIXO_CAMINHO), ex, String.Concat(ESTR.MENSAGEM_GRAVAR_PDF, dir, ESTR.SUFIXO_CAMINHO), ESTR.SOLUCAO_PADRAO_RPS, ESTR.SOLUCAO_GERAR_PDF_RPS)); }
            }
            catch (Exception ex) { return String.Concat(ESTR.ERRO_RPS_GERAR, ex.Message); }
        }

        #endregion

        #endregion

        #region Metodos Auxiliares

        /// <summary>
        /// Builds the client profile used for PDF generation: calls Dados on the general service
        /// with the stored certificate and deserializes the Base64 reply.
        /// </summary>
        private object criarWebService(bool usarIP)
        {
            try
            {
                if (Util.StrVazia(_thumbCertificado))
                    throw new EvbeRen(ESTR.ERRO_CERTIFICADO_NAO_SELECIONADO);

                nfeObrarixSwGeral.nfeObrarixSwGeral perfilWS = new nfeObrarixSwGeral.nfeObrarixSwGeral();

                X509Certificate2 cert = CspSW.GetCertificateByThumprint2(StoreName.My, StoreLocation.CurrentUser, _thumbCertificado);
                int habilitado = perfilWS.ClientCertificates.Add(cert);

                if (usarIP)
                    perfilWS.Url = perfilWS.Url.Replace(ESTR.ENDERECO_HOST, ESTR.ENDERECO_IP);

                SSLCheck(usarIP);

                string WDados = perfilWS.Dados();
                // A reply matching the error pattern is service error text, not Base64, so it is
                // raised before decoding would fail on it.
                if (Regex.Match(WDados, ESTR.PADRAO_ERRO_RETORNO).Success)
                    throw new Exception(WDados);

                byte[] dados = Convert.FromBase64String(WDados);
                // The TClienteWebRBinder is passed to control which type the binary payload is
                // mapped to during deserialization.
                return SerializacaoBinario.Deserializa(dados, new TClienteWebRBinder());
            }
            catch (EvbeRen ex) { throw ex; }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// Reads a whole text file and turns each I/O failure into an EvbeRen that carries the
        /// path, so callers only need to catch EvbeRen.
        /// </summary>
        private string LerTexto (string arq)
        {
            try
            {
                StreamReader txt = File.OpenText(arq);
                string Texto = txt.ReadToEnd();
                txt.Close();
                return Texto;
            }
            #region Excecoes
            catch (DirectoryNotFoundException ex1) { throw new EvbeRen(String.Concat(ESTR.DIRETORIO_NAO_ENCONTRADO, arq, ESTR.SUFIXO_CAMINHO), ex1, String.Concat(ESTR.LENDO_ARQUIVO, arq, ESTR.SOLUCAO_PERGUNTAR_ADMINISTRADOR_02), String.Concat(ESTR.MENSAGEM_NAO_ENCONTRADO, arq, ESTR.SUFIXO_CAMINHO), ESTR.SOLUCAO_DIRETORIO_NAO_ENCONTRADO); }
            catch (FileNotFoundException ex1) { throw new EvbeRen(String.Concat(ESTR.ARQUIVO_NAO_ENCONTRADO, arq, ESTR.SUFIXO_CAMINHO), ex1, String.Concat(ESTR.MENSAGEM_NAO_ACHADO_02, arq, ESTR.SOLUCAO_INSTALAR_V2008_2), String.Concat(ESTR.LENDO_ARQUIVO_02, arq, ESTR.SUFIXO_CAMINHO), ESTR.SOLUCAO_ARQUIVO_NAO_ENCONTRADO); }
            catch (UnauthorizedAccessException ex1) { throw new EvbeRen(String.Concat(ESTR.MENSAGEM_ERRO_ARQUIVO_PREFIXO, arq, ESTR.SUFIXO_CAMINHO), ex1, String.Concat(ESTR.ARQUIVO_NAO_ENCONTRADO_02, arq, ESTR.SUFIXO_CAMINHO), String.Concat(ESTR.MENSAGEM_ERRO_LENDO_ARQUIVO_04, arq, ESTR.SUFIXO_CAMINHO), ESTR.SOLUCAO_ACESSO_NEGADO); }
            catch (Exception ex) { throw new EvbeRen(String.Concat(ESTR.MENSAGEM_FALHA_CARREGAR_ARQUIVO_PREFIXO, arq, ESTR.SOLUCAO_INSTALAR_V2008_3), ex, String.Concat(ESTR.MENSAGEM_ERRO_INDETERMINADO_LENDO_ARQUIVO_PREFIXO, arq, ESTR.ARQUIVO_SEGUINTE, ex.Message), String.Concat(ESTR.MENSAGEM_ERRO_LEITURA_ARQUIVO, arq, ESTR.SUFIXO_ERRO_LEITURA), ESTR.MENSAGEM_ERRO_PERMITIR_02); }
            #endregion
        }

        /// <summary>
        /// Re-encodes the logo file into bytes in the format named by its extension; an empty path
        /// returns null, meaning no logo.
        /// </summary>
        private byte[] LerLogo(string pathImagem)
        {
            try
            {
                if (Util.StrVazia(pathImagem))
                    return null;

                Image Imagem = Image.FromFile(pathImagem);
                MemoryStream MS = new MemoryStream();
         
                // The extension is everything after the last dot, trimmed and lower-cased. With no
                // dot, LastIndexOf gives -1, so the index becomes 0 and the whole path is
                // compared, which normally falls to the default case.
                string ext = pathImagem.Substring(pathImagem.LastIndexOf('.') + 1).Trim().ToLower();
       
                switch (ext)
                {
                    case ESTR.FORMATO_BMP:
                    case ESTR.FORMATO_BMP_02:
                        Imagem.Save(MS, ImageFormat.Bmp);
                        break;
                    case ESTR.FORMATO_PNG:
                        Imagem.Save(MS, ImageFormat.Png);
                        break;
                    case ESTR.FORMATO_JPEG:
                        Imagem.Save(MS, ImageFormat.Jpeg);
                        break;
                    case ESTR.FORMATO_GIF:
                        Imagem.Save(MS, ImageFormat.Gif);
                        break;
                    case ESTR.FORMATO_ICONE:
                        Imagem.Save(MS, ImageFormat.Icon);
                        break;
                    // An unrecognised extension throws, and the catch below wraps that into an
                    // EvbeRen naming the image path.
                    default:
                        MS = null;
                        throw new NullReferenceException(ESTR.ERRO_CONVERTER_LOGO_FORMATO_INVALIDO);
                }

                // Bytes are taken before the stream is closed, since ToArray is the only output.
                byte[] mc = MS.ToArray();

                Imagem.Dispose();
                MS.Close();
                MS.Dispose();

                return mc;
            }
            catch (Exception ex) { throw new EvbeRen(String.Concat(ESTR.ARQUIVO_IMAGEM, Environment.NewLine, ex.Message), ex, ESTR.LENDO_IMAGEM, String.Concat(ESTR.ARQUIVO_IMAGEM_ERRO_LENDO, pathImagem), ESTR.DEFAULT_SOLUCAO_EXCEPTION); }
        }

        /// <summary>
        /// Removes double quotes; null stays null.
        /// </summary>
        private static string SemAspas(string valor)
        {
            return valor == null ? null : valor.Replace("\"", "");
        }
        
        /// <summary>
        /// ServicePointManager's callback is static and shared by the whole process, so this
        /// setting affects every HTTPS request made after it, not only the current client.
        /// </summary>
        private void SSLCheck (bool usarIP = false)
        {
            // Removing first keeps the handler registered at most once; removing a handler that is
            // not attached has no effect.
            ServicePointManager.ServerCertificateValidationCallback -= SSLCheckBypass;
            if (usarIP) 
                ServicePointManager.ServerCertificateValidationCallback += SSLCheckBypass;
        }

        /// <summary>
        /// Accepts a server certificate with no policy errors, or one whose only error is a name
        /// mismatch when the request addresses the server by IP literal.
        /// </summary>
        private static bool SSLCheckBypass(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            HttpWebRequest req = sender as HttpWebRequest;
            // Only HttpWebRequest senders are checked; any other sender counts as not addressed by
            // IP.
            bool porIp = req != null && (req.RequestUri.HostNameType == UriHostNameType.IPv4 || req.RequestUri.HostNameType == UriHostNameType.IPv6);
            // The flags are compared for equality, so a name mismatch combined with a chain error
            // is refused. Example: a request to an IPv4 address whose certificate was issued for
            // the host name reports only RemoteCertificateNameMismatch and is accepted.
            bool result = sslPolicyErrors == SslPolicyErrors.None || (porIp && sslPolicyErrors == SslPolicyErrors.RemoteCertificateNameMismatch);
            return result;
        }
        #endregion

        #endregion
    }
}
