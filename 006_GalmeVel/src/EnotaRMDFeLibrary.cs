/*
 * Exposes MDF-e operations to COM clients: sending a manifest, cancelling it, querying cadastral
 * data and service status through generated web-service clients, and rendering the DAMDFE as a
 * PDF. A certificate thumbprint stored by definirCertificadoUsuario is state shared by every later
 * call, so that method has to run first. The send, cancel and query methods look the certificate
 * up in the CurrentUser My store and attach it to a client. They can point that client at the IP
 * constant and add a server-certificate callback, then pass the payload to a Sefaz helper. Content
 * given as a file path is read by LerArquivo, and in the send and DAMDFE paths content whose first
 * filled line carries a <conteudo> marker goes to DefinirVersãoXML, which rejects it. Most
 * failures come back as error strings built by Erro; the byte[] DAMDFE overload instead returns
 * null and leaves the message in ErroDAMDFE.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Text.RegularExpressions;
using System.Xml;
using Core;
using QuaneVia;
using Modelos;
using SWEnotaClasses;
using CriptografiaSW;

namespace GalmeVel
{
    /// <summary>
    /// With ClassInterfaceType.None and ComVisible, COM clients get no generated class interface
    /// and reach these members only through IEnotaRMDFeLibrary, so any new public method must also
    /// be declared there to be callable from COM.
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class EnotaRMDFeLibrary : IEnotaRMDFeLibrary
    {

        /// <summary>
        /// Used in two places that must stay in step: it replaces the host name in each client URL
        /// when UsarIp is true, and RemoteCertificate compares the request host against it before
        /// tolerating a name mismatch.
        /// </summary>
        private const string IP = "203.0.113.54";
        /// <summary>
        /// Thumbprint set by definirCertificadoUsuario and read by every service call and by
        /// prcDefinirTClienteWebR; until it is set, most calls fail.
        /// </summary>
        private string _thumbAssinatura;
        /// <summary>
        /// Holds the last DAMDFE rendering error; written only by the byte[] overload of
        /// MDFeGerarDaMDFe and read back by the path overload when rendering yields null.
        /// </summary>
        private string DAMDFEErro;
        /// <summary>
        /// Static, so one delegate instance is created lazily and reused by every instance of the
        /// class when the server-certificate callback is widened.
        /// </summary>
        private static RemoteCertificateValidationCallback _MyRemoteCertificateValidationCallback = null;

        /// <summary>
        /// A public parameterless constructor lets COM create the object; no state is set here, so
        /// the thumbprint stays empty until definirCertificadoUsuario is called.
        /// </summary>
        public EnotaRMDFeLibrary()
        {
        }

        /// <summary>
        /// A successful render does not clear this value, so it is only meaningful right after the
        /// byte[] overload has returned null.
        /// </summary>
        public string ErroDAMDFE
        {
            get { return DAMDFEErro; }
            set { DAMDFEErro = value; }
        }

        /// <summary>
        /// Stores the thumbprint and then checks it by building a general client with the
        /// certificate and asking Texto for its result, which is returned as the string the caller
        /// sees.
        /// </summary>
        public string definirCertificadoUsuario(string thumb, bool UsarIp)
        {
            // Assigned before the try, so the thumbprint is kept for later calls even when the
            // certificate lookup or the check below fails.
            _thumbAssinatura = thumb;

            try
            {
                // The client is used only for this check; it is not kept, and later calls build
                // their own clients.
                nfeObrarixSwGeral.nfeObrarixSwGeral Envio = new nfeObrarixSwGeral.nfeObrarixSwGeral();
                // recupera o certificado digital
                System.Security.Cryptography.X509Certificates.X509Certificate2 oX509 = CspSW.GetCertificateByThumprint2(System.Security.Cryptography.X509Certificates.StoreName.My, System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser, _thumbAssinatura);
                // Adiciona o certificado digital ao cliente do serviço
                int intId = Envio.ClientCertificates.Add(oX509);

                // Direciona o endereço do serviço para o IP
                if (UsarIp == true)
                {
                    // Only the host text is swapped for the IP constant; the scheme and path of
                    // the generated URL stay as they were, and the later certificate check depends
                    // on the request host then equaling IP.
                    Envio.Url = Envio.Url.Replace("sefaz.example", IP);
                }

                // Called before any request is made, because the callback installed here is
                // consulted when the TLS connection to the IP is set up.
                definirValidacaoCertificadoParaAberto(UsarIp);

                // Whatever Texto returns, success text or an error report, is passed through
                // unchanged to the caller.
                string retorno = Texto.Novo().RetornoComFalhasAlertas(Envio);

                return retorno;
            }
            catch (EvbeRen exsw)
            {
                // EvbeRen carries its own message and hints, so it is formatted as is; any other
                // exception gets its message plus the exception object.
                return Erro.Novo().ApresentarRetornoERRO(exsw);
            }
            catch (Exception ex)
            {
                return Erro.Novo().ApresentarRetornoERRO(ex.Message, ex);
            }
        }

        /// <summary>
        /// Checks the thumbprint, reads the content and looks up the certificate, mapping failures
        /// in those steps to error strings; the string it returns otherwise is the empty one
        /// assigned below.
        /// </summary>
        public string MDFeConsultar(string Conteudo, string Origem, bool UsarIp)
        {
            System.Security.Cryptography.X509Certificates.X509Certificate2 oX509;

            // This check sits outside the try, so an empty thumbprint surfaces to the caller as an
            // EvbeRen exception rather than as an error string.
            if (string.IsNullOrWhiteSpace(_thumbAssinatura))
                throw new EvbeRen("");

            try
            {
                // Null, empty or whitespace-only content is rejected before Origem is examined.
                if (string.IsNullOrWhiteSpace(Conteudo))
                    throw new EvbeRen("Nao foi possivel realizar o cancelamento. Conteudo de envio nao preenchido.");

                // Origem is matched case-insensitively after trimming: "Arquivo " and "arquivo"
                // both select file reading; a null Origem throws here and lands in the generic
                // catch below.
                if (Origem.ToLower().Trim().Equals("arquivo"))
                {
                    // In file mode Conteudo holds a path and is replaced by the file text;
                    // LerArquivo turns I/O failures into EvbeRen, which the catch below formats.
                    Conteudo = LerArquivo(Conteudo);
                }
                else if (Origem.ToLower().Trim().Equals("conteudo"))
                {
                    // nada a fazer;
                }
                else
                    throw new EvbeRen("Nao foi possivel realizar o cancelamento. Origem de envio indicado nao suportado.");

                // recupera o certificado digital
                oX509 = CspSW.GetCertificateByThumprint2(System.Security.Cryptography.X509Certificates.StoreName.My, System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser, _thumbAssinatura);
            }
            catch (EvbeRen exsw)
            {
                return Erro.Novo().ApresentarRetornoERRO(exsw);
            }
            catch (Exception ex)
            {
                return Erro.Novo().ApresentarRetornoERRO("Não foi possível realizar a consulta do MDF-e. " + ex.Message, ex);
            }

            string retorno = "";

            return retorno;
        }

        /// <summary>
        /// Sends a manifest: validates and reads the content, selects what to send, looks up the
        /// certificate, then posts through the emission client and returns the Sefaz reply or an
        /// error string.
        /// </summary>
        public string MDFeAprovar(string Conteudo, string Origem, bool UsarIp)
        {
            System.Security.Cryptography.X509Certificates.X509Certificate2 oX509;

            // As in MDFeConsultar, a missing thumbprint escapes as an EvbeRen instead of an error
            // string, since this check precedes the try.
            if (string.IsNullOrWhiteSpace(_thumbAssinatura))
                throw new EvbeRen("");

            // Stays null unless the switch below picks the content, and it is only used after the
            // try has completed without returning.
            string conteudoEnvio = null;

            try
            {
                if (string.IsNullOrWhiteSpace(Conteudo))
                    throw new EvbeRen("Nao foi possivel realizar o cancelamento. Conteudo de envio nao preenchido.");

                if (Origem.ToLower().Trim().Equals("arquivo"))
                {
                    Conteudo = LerArquivo(Conteudo);
                }
                else if (Origem.ToLower().Trim().Equals("conteudo"))
                {
                    // nada a fazer;
                }
                else
                    throw new EvbeRen("Nao foi possivel realizar o cancelamento. Origem de envio indicado nao suportado.");

                // Content errors are detected before the certificate is looked up, so a bad
                // payload is reported even when the certificate is also missing.
                switch (DetectarTipoConteudoXML(Conteudo))
                {
                    case ModeSwitch.MDFeCompacto:
                        // DefinirVersãoXML ends in an EvbeRen for every compact input, so this
                        // branch produces an error string through the catch rather than a payload.
                        conteudoEnvio = DefinirVersãoXML(Conteudo, DefinirVersaoXML(Conteudo));
                        break;
                    case ModeSwitch.MDFeExtenso:
                        // Ordinary XML is sent exactly as received, with no parsing or validation
                        // here.
                        conteudoEnvio = Conteudo;
                        break;
                    default:
                        throw new EvbeRen("Origem de envio <Conteudo> com falha no preenchimento");
                }

                // recupera o certificado digital
                oX509 = CspSW.GetCertificateByThumprint2(System.Security.Cryptography.X509Certificates.StoreName.My, System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser, _thumbAssinatura);
            }
            catch (EvbeRen exsw)
            {
                return Erro.Novo().ApresentarRetornoERRO(exsw);
            }
            catch (Exception ex)
            {
                // Any non-EvbeRen failure in the try, including a null Origem, is reported with
                // this certificate-oriented prefix followed by the exception message.
                return Erro.Novo().ApresentarRetornoERRO("Não foi possível recuperar o certificado digital indicado. Verifique a propriedade ThumbPrint. " + ex.Message, ex);
            }

            // Created only after the certificate is in hand, so each call builds a fresh client
            // carrying that certificate.
            var envioMDFe = new mdfeEnotaSwEmissao.mdfeEnotaSwEmissao();

            // Adiciona o certificado digital ao cliente do serviço
            int intId = envioMDFe.ClientCertificates.Add(oX509);

            string retornoSefaz = "";

            try
            {
                // URL rewrite and callback setup happen inside the try so that failures there are
                // also returned as error strings.
                if (UsarIp == true)
                    envioMDFe.Url = envioMDFe.Url.Replace("sefaz.example", IP);

                // Must precede LoteEnviar; when UsarIp is false nothing is changed and the default
                // certificate checks apply.
                definirValidacaoCertificadoParaAberto(UsarIp);

                // The Sefaz helper receives the configured client and the chosen content; its
                // reply is returned verbatim.
                retornoSefaz = Sefaz.Novo().LoteEnviar(envioMDFe, conteudoEnvio);
            }
            catch (EvbeRen exsw)
            {
                return Erro.Novo().ApresentarRetornoERRO(exsw);
            }
            catch (Exception ex)
            {
                return Erro.Novo().ApresentarRetornoERRO(ex.Message, ex);
            }

            return retornoSefaz;
        }

        /// <summary>
        /// Cancels through the cancellation client; unlike the two methods above, the thumbprint
        /// check and certificate lookup come first and all failures, including a missing
        /// thumbprint, come back as error strings.
        /// </summary>
        public string MDFeCancelar(string Conteudo, string Origem, bool UsarIp)
        {
            System.Security.Cryptography.X509Certificates.X509Certificate2 oX509;
            try
            {
                // Inside the try here, so an empty thumbprint is formatted by the EvbeRen catch
                // instead of propagating.
                if (string.IsNullOrWhiteSpace(_thumbAssinatura))
                {
                    throw new EvbeRen("");
                }
                // recupera o certificado digital
                oX509 = CspSW.GetCertificateByThumprint2(System.Security.Cryptography.X509Certificates.StoreName.My, System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser, _thumbAssinatura);
            }
            catch (EvbeRen exsw)
            {
                return Erro.Novo().ApresentarRetornoERRO(exsw);
            }
            catch (Exception ex)
            {
                return Erro.Novo().ApresentarRetornoERRO(ex.Message, ex);
            }

            // The client and certificate are set up before the content is validated, so a missing
            // certificate is reported ahead of a missing or unreadable content.
            var cancelar = new mdfeEnotaSwCancelamento.mdfeEnotaSwCancelamento();

            int intId = cancelar.ClientCertificates.Add(oX509);

            string retorno = "";

            try
            {
                // Same content and Origem rules as the other methods: non-blank content, and
                // Origem "arquivo" or "conteudo" after trimming and lowering.
                if (string.IsNullOrWhiteSpace(Conteudo))
                    throw new EvbeRen("Nao foi possivel realizar o cancelamento. Conteudo de envio nao preenchido.");

                if (Origem.ToLower().Trim().Equals("arquivo"))
                {
                    Conteudo = LerArquivo(Conteudo);
                }
                else if (Origem.ToLower().Trim().Equals("conteudo"))
                {
                    // nada a fazer;
                }
                else
                    throw new EvbeRen("Nao foi possivel realizar o cancelamento. Origem de envio indicado nao suportado.");

                if (UsarIp)
                    cancelar.Url = cancelar.Url.Replace("sefaz.example", IP);

                definirValidacaoCertificadoParaAberto(UsarIp);

                // The content goes to Sefaz as read, with no compact-format detection, unlike
                // MDFeAprovar.
                retorno = Sefaz.Novo().CancelarMdfe(cancelar, Conteudo);
            }
            catch (EvbeRen exsw)
            {
                return Erro.Novo().ApresentarRetornoERRO(exsw);
            }
            catch (Exception ex)
            {
                return Erro.Novo().ApresentarRetornoERRO(ex.Message, ex);
            }

            return retorno;
        }

        /// <summary>
        /// Throws NotSupportedException directly instead of returning an error string, so COM
        /// callers see a failure result rather than text.
        /// </summary>
        public string MDFeInutilizar(string Conteudo, string Origem, bool UsarIp) { throw new NotSupportedException("Funcionalidade não existe para MDF-e"); }

        /// <summary>
        /// Método para para consultar os dados cadastrais de um 
        /// contribuinte na SEFAZ.
        /// </summary>
        /// <param name="XMLConsCad">XML de consulta de cadastro</param>
        /// <returns>XML com o resultado da consulta</returns>        
        public string consultaCadastro(string XMLConsCad, bool UsarIp)
        {
            // No thumbprint check is made here; an empty value goes straight to the CspSW lookup,
            // and whatever that throws is formatted below.
            System.Security.Cryptography.X509Certificates.X509Certificate2 oX509;
            try
            {
                // recupera o certificado digital
                oX509 = CspSW.GetCertificateByThumprint2(System.Security.Cryptography.X509Certificates.StoreName.My, System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser, _thumbAssinatura);
            }
            catch (EvbeRen exsw)
            {
                return Erro.Novo().ApresentarRetornoERRO(exsw);
            }
            catch (Exception ex)
            {
                return Erro.Novo().ApresentarRetornoERRO(ex.Message, ex);
            }

            // A dedicated cadastral-query client is built per call and given the certificate found
            // above.
            var consultaCadastro = new nfeObrarixSwConsultaCadastro.nfeObrarixSwConsultaCadastro();

            int intId = consultaCadastro.ClientCertificates.Add(oX509);

            string retorno = "";
            try
            {
                if (UsarIp == true)
                {
                    consultaCadastro.Url = consultaCadastro.Url.Replace("sefaz.example", IP);
                }

                definirValidacaoCertificadoParaAberto(UsarIp);

                // The query XML is forwarded unchanged; Sefaz returns the response text that
                // becomes the result.
                retorno = Sefaz.Novo().ConsultaCadastro(consultaCadastro, XMLConsCad);
            }
            catch (EvbeRen exsw)
            {
                return Erro.Novo().ApresentarRetornoERRO(exsw);
            }
            catch (Exception ex)
            {
                return Erro.Novo().ApresentarRetornoERRO(ex.Message, ex);
            }

            return retorno;
        }

        /// <summary>
        /// Método de solicitação de Status do Serviço da SEFAZ
        /// </summary>
        /// <param name="XMLConsStat">XML com a solicitação de Status de Serviço</param>
        /// <returns>Solicitação aceita ou rejeitada</returns>
        public string consultaStatusServico(string XMLConsStat, bool UsarIp)
        {
            // Same structure as consultaCadastro: certificate lookup, fresh client, optional IP
            // rewrite and callback, then a single Sefaz call whose reply is returned.
            System.Security.Cryptography.X509Certificates.X509Certificate2 oX509;
            try
            {
                // recupera o certificado digital
                oX509 = CspSW.GetCertificateByThumprint2(System.Security.Cryptography.X509Certificates.StoreName.My, System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser, _thumbAssinatura);
            }
            catch (EvbeRen exsw)
            {
                return Erro.Novo().ApresentarRetornoERRO(exsw);
            }
            catch (Exception ex)
            {
                return Erro.Novo().ApresentarRetornoERRO(ex.Message, ex);
            }

            var consultaStatus = new nfeObrarixSwConsultaStatus.nfeObrarixSwConsultaStatus();

            int intId = consultaStatus.ClientCertificates.Add(oX509);

            string retorno = "";
            try
            {
                if (UsarIp == true)
                {
                    consultaStatus.Url = consultaStatus.Url.Replace("sefaz.example", IP);
                }

                definirValidacaoCertificadoParaAberto(UsarIp);

                // The status request XML is passed unchanged to Sefaz.StatusServico.
                retorno = Sefaz.Novo().StatusServico(consultaStatus, XMLConsStat);
            }
            catch (EvbeRen exsw)
            {
                return Erro.Novo().ApresentarRetornoERRO(exsw);
            }
            catch (Exception ex)
            {
                return Erro.Novo().ApresentarRetornoERRO(ex.Message, ex);
            }

            return retorno;
        }

        /// <summary>
        /// Writes the DAMDFE to disk and optionally prints it: resolves the XML, derives the output
        /// file, renders bytes through the byte[] overload, writes them and launches the reader
        /// once per copy. Returns an empty string on success and error text otherwise.
        /// </summary>
        public string MDFeGerarDaMDFe(string XMLProcMDFe, string Path, bool PreImpresso, bool Imprimir, byte[] Logo, bool UsarIp, int NumCopias = 1, string PathAcrobat = "", bool logoInteiro = false, string printer = "")
        {
            try
            {
                string cminhoarquivo = "";
                string XMLConteudo = "";
                XmlDocument xmlDoc;

                #region Recuperar XML

                try
                {
                    // Valida o parametro do conteudo a ser gravado no PDF
                    if (string.IsNullOrWhiteSpace(XMLProcMDFe))
                        return Erro.Novo().ApresentarRetornoERRO("Conteudo de envio há imprimir não preenchido.");

                    // Quando o parâmetro indica um arquivo, o conteúdo é lido do disco
                    if (XMLProcMDFe.ToLower().EndsWith(".xml") || XMLProcMDFe.ToLower().EndsWith(".txt"))
                    {
                        try
                        {
                            // A parameter ending in .xml or .txt, in any letter case, is treated
                            // as a path and replaced by the file text; anything else is taken as
                            // XML content.
                            XMLProcMDFe = LerArquivo(XMLProcMDFe);
                        }
                        catch (EvbeRen xsw)
                        {
                            return Erro.Novo().ApresentarRetornoERRO(xsw);
                        }
                    }

                    // Detection runs on the resolved text, so a file holding compact content takes
                    // the same rejecting branch as compact content passed directly.
                    switch (DetectarTipoConteudoXML(XMLProcMDFe))
                    {
                        case ModeSwitch.MDFeCompacto:
                            XMLConteudo = DefinirVersãoXML(XMLProcMDFe, DefinirVersaoXML(XMLProcMDFe));
                            break;
                        case ModeSwitch.MDFeExtenso:
                            XMLConteudo = XMLProcMDFe;
                            break;
                        default:
                            return Erro.Novo().ApresentarRetornoERRO("Origem de envio <Conteudo> com falha no preenchimento");
                    }
                }
                catch (EvbeRen exsw)
                {
                    return Erro.Novo().ApresentarRetornoERRO(exsw);
                }
                catch (Exception ex)
                {
                    // The raw received content is embedded in the report so the caller can see
                    // what could not be classified.
                    return Erro.Novo().ApresentarRetornoERRO("Erro Interno DLL", ex, "Não foi possível identificar o conteúdo do XML informado." + Environment.NewLine + "Conteúdo recebido:" + Environment.NewLine + XMLProcMDFe, "", "");
                }

                // The document is parsed only to build the output file name; with XmlResolver set
                // to null no external DTDs or entities are fetched while loading.
                xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(XMLConteudo);
                #endregion

                #region Caminho de saida

                // Path is mandatory; without it the method returns before any rendering is
                // attempted.
                if (!string.IsNullOrWhiteSpace(Path))
                {
                    // Any path containing ".pdf", in any letter case and anywhere in the text, is
                    // used verbatim as the target file.
                    if (Path.ToLower().Contains(@".pdf"))
                    {
                        cminhoarquivo = Path;
                    }
                    else
                    {
                        // A trailing separator is added when missing, so "C:\saida" becomes
                        // "C:\saida\" before the file name is appended.
                        if (!(Path.EndsWith(@"\") || Path.EndsWith("/")))
                            Path = Path + @"\";

                        // The name joins serie and nMDF with no separator, found by local-name so
                        // XML namespaces do not matter: serie 1 and nMDF 123 in "C:\saida\" give
                        // "C:\saida\Def-1123.pdf". A missing node leads to an exception caught by
                        // the outermost handler.
                        cminhoarquivo = Path + "Def-" + xmlDoc.SelectNodes("//*[local-name()='ide']/*[local-name()='serie']")[0].InnerText + xmlDoc.SelectNodes("//*[local-name()='ide']/*[local-name()='nMDF']")[0].InnerText + ".pdf";
                    }
                }
                else
                    return Erro.Novo().ApresentarRetornoERRO("Parâmetro Path nâo preenchido.", null, "Informe no parâmetro <Path> o caminho onde o DAMDFe será gerado.", "", "");
                #endregion

                // The parsed document is not needed after the name is built, so it is dropped and
                // a collection is forced before the PDF is rendered.
                xmlDoc = null;
                GC.Collect();

                // Variavel auxiliar na varredura de numcópias
                int varredura;
                byte[] Byte_PDF = null;

                try
                {

                    // The same XML content and options go to the byte[] overload; the path-related
                    // parameters are used only here.
                    Byte_PDF = MDFeGerarDaMDFe(XMLConteudo, PreImpresso, Logo, UsarIp, logoInteiro);

                    // A null result means the overload stored its error in ErroDAMDFE, which
                    // becomes this method's return value.
                    if (Byte_PDF == null)
                        return ErroDAMDFE;

                    // Failures while deleting are ignored; File.Create below truncates an existing
                    // file anyway, and a real access problem surfaces there.
                    try
                    {
                        // Garantir que removerá o arquivo do caminho indicado para geração do PDF (apenas remove se o arquivo exitir no caminho..)
                        if (File.Exists(cminhoarquivo))
                            File.Delete(cminhoarquivo);
                    }
                    catch
                    {
                    }

                    // instancia um FileStream que salvará o PDF no caminho indicado
                    FileStream fs = File.Create(cminhoarquivo);

                    // Escreve o byte em formato PDF no Stream já criado
                    fs.Write(Byte_PDF, 0, Byte_PDF.Length);

                    // Fecha o Stream
                    fs.Close();

                    // The PDF is always written first; printing is optional and uses the file just
                    // created.
                    if (Imprimir == true)
                    {
                        // Instanciando o processo que fará a impressão
                        System.Diagnostics.Process proc = new System.Diagnostics.Process();

                        // Defaults to the reader executable being resolvable by name; a non-empty
                        // PathAcrobat replaces it.
                        proc.StartInfo.FileName = "AcroRd32.exe";
                        if (PathAcrobat != "")
                            proc.StartInfo.FileName = PathAcrobat;
                        // Quotes are removed from the file path and printer name so each stays
                        // inside its own quoted argument; a null printer becomes an empty quoted
                        // argument.
                        proc.StartInfo.Arguments = "/h \"" + cminhoarquivo.Replace("\"", "") + "\" /t \"" + (printer ?? "").Replace("\"", "") + "\"";

                        // Impressão de copias
                        for (varredura = 0; varredura < NumCopias; varredura++)
                        {
                            // Executa o comando
                            proc.Start();
                        }
                    }
                    // An empty string is the success signal for this overload; any non-empty
                    // return is error text.
                    return "";
                }
                catch (DirectoryNotFoundException dns)
                {
                    // Each file-system failure is mapped to a message naming the resolved target
                    // path plus guidance on how to correct it.
                    return Erro.Novo().ApresentarRetornoERRO("O caminho indicado para salvar o DAMDFe no parâmetro <Path> não existe \"" + cminhoarquivo + "\".", dns, "Verifique se a origem indicado no parâmetro <Path> \"" + cminhoarquivo + "\", não contém erros de digitação, pois o mesmo deve ser da forma \"drive:\\pasta\\subpasta\\myfile.pdf\".", "Verifique se o caminho indicado existe, caso não exista, faça a sua criação \"" + cminhoarquivo + "\".", "");
                }
                catch (System.UnauthorizedAccessException a)
                {
                    return Erro.Novo().ApresentarRetornoERRO("Sem permissão para criar o arquivo no diretorio indicado \"" + cminhoarquivo + "\", parâmetro <Path> .", a, "O caminho indicado pode não existir, verifique e crie caso necessário \"" + cminhoarquivo + "\".", "Verifique se o seu usuário possui permissao para criar arquivo no diretorio indicado \"" + cminhoarquivo + "\".", "");
                }
                catch (EvbeRen exsw)
                {
                    return Erro.Novo().ApresentarRetornoERRO(exsw);
                }
                catch (Exception ex)
                {
                    return Erro.Novo().ApresentarRetornoERRO("Falha ao criar o arquivo, o caminho indicado pode não existir ou não possui as permissoes necessárias \"" + cminhoarquivo + "\".", ex, "Verifique o caminho indicado \"" + cminhoarquivo + "\".", "", "");
                }
            }
            catch (Exception ex)
            {
                // Catches anything escaping the inner handlers, such as a malformed XML or a
                // missing serie or nMDF node, and returns a plain prefixed message.
                return "Erro ao gerar o MDFe: " + ex.Message;
            }
        }

        // Gerar DAMDFe em path usando Base64 como Logo
        public string MDFeGerarDaMDFe(string XMLProcMDFe, string Path, bool PreImpresso, bool Imprimir, string Logo, bool UsarIp, int NumCopias = 1, string PathAcrobat = "", bool logoInteiro = false, string printer = "")
        {
            // Converts the Base64 logo to bytes and delegates to the byte[] path overload; a blank
            // logo converts to null, so the DAMDFE is requested without a logo.
            try
            {
                try
                {
                    // prcConverterBase64 runs as an argument, so its EvbeRen for an unsupported
                    // image is caught here before any file work starts.
                    return MDFeGerarDaMDFe(XMLProcMDFe,
                                           Path,
                                           PreImpresso,
                                           Imprimir,
                                           prcConverterBase64(Logo),
                                           UsarIp,
                                           NumCopias,
                                           PathAcrobat,
                                           logoInteiro,
                                           printer);
                }
                catch (EvbeRen exsw)
                {
                    return Erro.Novo().ApresentarRetornoERRO(exsw);
                }
                catch (Exception ex)
                {
                    return Erro.Novo().ApresentarRetornoERRO(ex.Message, ex);
                }
            }
            catch (Exception ex)
            {
                return "Erro ao gerar o DAMDFe: " + ex.Message;
            }
        }

        /// <summary>
        /// Returns the rendered PDF bytes or null; on null the reason is stored in ErroDAMDFE,
        /// which callers must read since no exception escapes.
        /// </summary>
        public byte[] MDFeGerarDaMDFe(string XMLProcMDFe, bool PreImpresso, byte[] Logo, bool UsarIp, bool logoInteiro = false)
        {
            string XMLConteudo;
            try
            {
                TClienteWebR clienteWebR;
                int versao;
                XmlDocument xmldoc;
                DamdfeSW.CIF.DamdfeIF damdfe;
                string Caminho, retorno;

                // Verifica se o parametro XML MDFe foi preenchido
                if (string.IsNullOrWhiteSpace(XMLProcMDFe))
                {
                    // Blank XML is rejected before detection, so the StringReader in
                    // DetectarTipoConteudoXML never receives null from this path.
                    ErroDAMDFE = Erro.Novo().ApresentarRetornoERRO("Parâmetro do XML DA NFCE", null, "Parametro do protocolo MDFe não foi preenchido", "", "");
                    return null;
                }

                XMLConteudo = "";
                try
                {
                    // Compact content ends in an EvbeRen from DefinirVersãoXML, stored as the
                    // error; other XML passes through unchanged.
                    switch (DetectarTipoConteudoXML(XMLProcMDFe))
                    {
                        case ModeSwitch.MDFeCompacto:
                            XMLConteudo = DefinirVersãoXML(XMLProcMDFe, DefinirVersaoXML(XMLProcMDFe));
                            break;
                        case ModeSwitch.MDFeExtenso:
                            XMLConteudo = XMLProcMDFe;
                            break;
                        default:
                            ErroDAMDFE = Erro.Novo().ApresentarRetornoERRO("Origem de envio <Conteudo> com falha no preenchimento");
                            return null;
                    }
                }
                catch (EvbeRen exsw)
                {
                    ErroDAMDFE = Erro.Novo().ApresentarRetornoERRO(exsw);
                    return null;
                }
                catch (Exception ex)
                {
                    ErroDAMDFE = Erro.Novo().ApresentarRetornoERRO("Erro Interno DLL", ex, "Não foi possível identificar o conteúdo do XML informado." + Environment.NewLine + "Conteúdo recebido:" + Environment.NewLine + XMLProcMDFe, "", "");
                    return null;
                }

                // Validação final antes de realizar a passagem para as DLL´s de impressão.
                clienteWebR = null;
                // With versao at 1 the branch below that fetches client data through
                // prcDefinirTClienteWebR is the one taken.
                versao = 1;

                if (versao == 0)
                {
                    ErroDAMDFE = Erro.Novo().ApresentarRetornoERRO("Parâmetro do XML DA NFCE", null, "Parâmetro do XML não foi preenchido", "", "");
                    return null;
                }

                if (versao == 1 || versao == 3)
                {
                    try
                    {
                        // Needs a stored thumbprint; failures in the certificate lookup, the
                        // service reply or deserialization all end here as a certificate error
                        // message.
                        clienteWebR = (TClienteWebR)prcDefinirTClienteWebR(UsarIp);
                    }
                    catch (Exception ex)
                    {
                        ErroDAMDFE = Erro.Novo().ApresentarRetornoERRO("Parâmetro do XML DA NFCE", ex, "Não foi possível definir o certificado digital para a impressão", "", "");
                        return null;
                    }
                }
                else
                {
                    try
                    {
                        #region Validação da versão do XML Mdfe enviado no parâmetro conteúdo.
                        // Uma proteção para validar a versão do XML antes de realizar a passagem entre os objetos
                        xmldoc = new XmlDocument();
                        xmldoc.XmlResolver = null;
                        xmldoc.LoadXml(XMLConteudo);
                        // Chamada para validar a versão informada no XML
                        if (!(Funcoes.Novo().UltimasDuasCasasDecimais(Conversao.StringToDecimal(xmldoc.SelectNodes("//MDFe/infMDFe")[0].Attributes["versao"].Value.Trim())) >= 47))
                        {
                            ErroDAMDFE = Erro.Novo().ApresentarRetornoERRO("Erro Interno DLL", null, "Versão do MDFe não suportado para impressão", "", "");
                            return null;
                        };
                        // Valida se o XML possui as informações básicas, que possibilitará a leitura do XML
                        if (!(xmldoc.SelectNodes("//MDFe/infMDFe/ide/tpEmis").Count > 0 &&
                                xmldoc.SelectNodes("//MDFe/infMDFe/ide/tpAmb").Count > 0))
                        {
                            ErroDAMDFE = Erro.Novo().ApresentarRetornoERRO("Erro Interno DLL", null, "Parâmetro do conteúdo XML de entrada não preenchido corretamente", "", "");
                            return null;
                        };
                        #endregion
                    }
                    catch
                    {
                        ErroDAMDFE = Erro.Novo().ApresentarRetornoERRO("Erro Interno DLL", null, "Impressão rejeitada - não foi possível extrair o conteúdo da nota a partir do XML " + Environment.NewLine + XMLConteudo, "", "");
                        return null;
                    }
                }

                try
                {
                    // A new renderer is created per call; Caminho is passed as null, so the result
                    // comes back as a Base64 string instead of a file.
                    damdfe = new DamdfeSW.CIF.DamdfeIF();
                    Caminho = null;

                    retorno = damdfe.GeraDamdfe(XMLConteudo, Logo, Caminho, clienteWebR);
                    // The renderer's Base64 text is decoded into the PDF bytes; malformed Base64
                    // lands in the generic catch below and yields null.
                    return Convert.FromBase64String(retorno);
                }
                catch (EvbeRen exsw)
                {
                    ErroDAMDFE = Erro.Novo().ApresentarRetornoERRO(exsw);
                    return null;
                }
                catch (Exception ex)
                {
                    ErroDAMDFE = Erro.Novo().ApresentarRetornoERRO("Erro Interno DLL", ex, "Erro Interno Microsoft", "", "");
                    return null;
                }
            }
            catch (Exception ex)
            {
                // Last-resort handler; the error is stored as a plain message, without the Erro
                // formatting used by the inner handlers.
                ErroDAMDFE = "Erro Interno Microsoft da DLL ao ler o conteúdo do XML: " + ex.Message;
                return null;
            }
        }
        /// <summary>
        /// Converte a imagem do logotipo em Base64 para bytes, conforme a extensão indicada
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        private byte[] prcConverterBase64(string e)
        {
            try
            {
                // Blank input means no logo, and null is passed along to the renderer.
                if (string.IsNullOrWhiteSpace(e))
                {
                    return null;
                }
                // The Base64 text is decoded into an image, which is then re-encoded below in its
                // detected format.
                System.Drawing.Image img = Funcoes.Novo().ConverterStringBase64ParaImageByte(e);
                MemoryStream ms = new MemoryStream();
                // The format name from ImageFormatConverter is normalized: "Jpeg" becomes "jpeg",
                // "Png" becomes "png" and "Tiff" becomes "tif", which the checks below compare
                // against.
                string imgExtensao = new System.Drawing.ImageFormatConverter().ConvertToString(img.RawFormat).Replace("Tiff", "tif").ToLower();
                if (imgExtensao.Equals("jpg") || imgExtensao.Equals("jpeg"))
                {
                    img.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                }
                else if (imgExtensao.Equals("png"))
                {
                    img.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                }
                else if (imgExtensao.Equals("bmp"))
                {
                    img.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
                }
                else if (imgExtensao.Equals("gif"))
                {
                    img.Save(ms, System.Drawing.Imaging.ImageFormat.Gif);
                }
                else if (imgExtensao.Equals("tif"))
                {
                    img.Save(ms, System.Drawing.Imaging.ImageFormat.Tiff);
                }
                else
                {
                    ms = null;
                    // Formats outside JPEG, PNG, BMP, GIF and TIFF are rejected; this EvbeRen is
                    // caught just below and rewrapped.
                    throw new EvbeRen("Extensão da imagem não definida ou no formato aceito pelo DAMDFE");
                }
                // Bytes are taken before the stream and image are released, so the returned array
                // does not depend on either.
                byte[] byteArray = ms.ToArray();
                // Dispor o objeto
                img.Dispose();
                ms.Close();
                ms.Dispose();
                return byteArray;
            }
            catch (Exception ex)
            {
                // Every failure, including the unsupported-format EvbeRen, is wrapped in a new
                // EvbeRen whose details include the full Base64 input.
                throw new EvbeRen("Erro Interno da DLL" + Environment.NewLine + ex.Message, ex, "Erro não esperado (BUG)", "Descrição:" + e, "Erro ao realizar a conversão do tipo BASE64 para Byte");
            }
        }
        /// <summary>
        /// Define o certificado digital e obtém os dados do cliente utilizados na impressão
        /// </summary>
        /// <param name="UsarIp"></param>
        /// <returns></returns>
        private object prcDefinirTClienteWebR(bool UsarIp)
        {
            // Builds a general client with the stored certificate, asks Texto for its reply and
            // turns that reply into the client data object the renderer needs.
            try
            {
                // An empty thumbprint stops the process before any client or certificate work.
                if (string.IsNullOrWhiteSpace(_thumbAssinatura))
                {
                    throw new EvbeRen("");
                }
                nfeObrarixSwGeral.nfeObrarixSwGeral Envio = new nfeObrarixSwGeral.nfeObrarixSwGeral();

                System.Security.Cryptography.X509Certificates.X509Certificate2 oX509;

                // recupera o certificado digital
                oX509 = CspSW.GetCertificateByThumprint2(System.Security.Cryptography.X509Certificates.StoreName.My, System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser, _thumbAssinatura);

                // Adiciona o certificado digital ao cliente do serviço
                int intId = Envio.ClientCertificates.Add(oX509);

                // Direciona o endereço do serviço para o IP
                if (UsarIp == true)
                {
                    Envio.Url = Envio.Url.Replace("sefaz.example", IP);
                }

                definirValidacaoCertificadoParaAberto(UsarIp);

                string retorno = Texto.Novo().RetornoComFalhasAlertas(Envio);

                // Caso o retorno seja falho, vamos apenas reportar como erro interno
                if (Regex.Match(retorno, "<Erro>").Success)
                {
                    // A reply containing an <Erro> element is treated as a failure and raised with
                    // the full reply as its message.
                    throw new Exception(retorno);
                }

                // Any other reply must be Base64; the decoded bytes are the serialized client
                // data.
                byte[] clienteBytes = Convert.FromBase64String(retorno);

                // TClienteWebRBinder steers type resolution during deserialization; the result is
                // cast to TClienteWebR by the caller.
                return SerializacaoBinario.Deserializa(clienteBytes, new TClienteWebRBinder());
            }
            catch (EvbeRen exsw)
            {
                // Both catches rethrow, so every failure reaches the caller, which records it as
                // ErroDAMDFE.
                throw (exsw);
            }
            catch (Exception exsw)
            {
                throw (exsw);
            }
        }
        /// <summary>
        /// Lê o conteúdo do arquivo indicado
        /// </summary>
        /// <param name="Arquivo"></param>
        /// <returns></returns>
        private string LerArquivo(string Arquivo)
        {
            try
            {
                // Reads the whole file as one string with StreamReader's default encoding
                // detection; the reader is disposed only on success.
                StreamReader sr = new StreamReader(Arquivo);
                string conteudo = sr.ReadToEnd();
                sr.Dispose();
                return conteudo;
            }
            catch (DirectoryNotFoundException dns)
            {
                // Each I/O failure type gets its own EvbeRen naming the file and suggesting a
                // check; any other exception falls to the last handler with its message included.
                throw new EvbeRen("O diretório do arquivo indicado não existe \"" + Arquivo + "\".", dns, "Verifique se a origem indicado no parâmetro <Path> \"" + Arquivo + "\", não contém erros de digitação, pois o mesmo deve ser da forma \"drive:\\pasta\\subpasta\\myfile.pdf\".", "Verifique se o caminho indicado existe, caso não exista, faça a sua criação \"" + Arquivo + "\".", "");
            }
            catch (FileNotFoundException fnf)
            {
                throw new EvbeRen("O arquivo indicado não foi encontrado \"" + Arquivo + "\".", fnf, "Verifique se o nome do arquivo \"" + Arquivo + "\" não contém erros de digitação.", "Verifique se o arquivo existe no caminho indicado \"" + Arquivo + "\".", "");
            }
            catch (UnauthorizedAccessException a)
            {
                throw new EvbeRen("Sem permissão para ler o arquivo indicado \"" + Arquivo + "\".", a, "Verifique se o seu usuário possui permissao de leitura no arquivo indicado \"" + Arquivo + "\".", "Verifique se o arquivo não está em uso por outro processo \"" + Arquivo + "\".", "");
            }
            catch (Exception ex)
            {
                throw new EvbeRen("Falha ao ler o arquivo indicado \"" + Arquivo + "\".", ex, "Não foi possível ler o conteúdo do arquivo \"" + Arquivo + "\": " + ex.Message, "Verifique o arquivo indicado \"" + Arquivo + "\".", "");
            }
        }
        /// <summary>
        /// Detecta o tipo do conteúdo (Compactado x Extenso) pela primeira linha preenchida
        /// </summary>
        /// <param name="conteudoParametro"></param>
        /// <returns></returns>
        private ModeSwitch DetectarTipoConteudoXML(string conteudoParametro)
        {
            // Blank and whitespace-only leading lines are skipped, so "\n  \n<conteudo>1|..." is
            // still classified by its "<conteudo>1" line.
            System.IO.StringReader tr = new System.IO.StringReader(conteudoParametro);
            string line = tr.ReadLine();
            while (line != null && string.IsNullOrWhiteSpace(line))
                line = tr.ReadLine();

            // Only "<conteudo>0" or "<conteudo>1" on the first filled line marks compact content;
            // empty input and ordinary XML are treated as extended.
            if (line != null && (line.Contains("<conteudo>0") || line.Contains("<conteudo>1")))
            {
                tr.Dispose();
                tr.Close();
                return ModeSwitch.MDFeCompacto;
            }
            else
            {
                tr.Dispose();
                tr.Close();
                return ModeSwitch.MDFeExtenso;
            }
        }
        /// <summary>
        /// Valida a versão indicada para o conteúdo compactado, que não é suportada pelo DAMDFE
        /// </summary>
        /// <param name="conteudoParametro"></param>
        /// <param name="versãoStringParametro"></param>
        /// <returns></returns>
        private string DefinirVersãoXML(string conteudoParametro, string versãoStringParametro)
        {
            try
            {
                // The version text is converted to the schema enum first; if the conversion throws
                // something other than EvbeRen, that exception propagates unchanged past the catch
                // below.
                EnotaMDFe.Modelos.MSW.versaoMDFeSefazSchema versao = Tipos.Novo().ConverterStringParaEnum<EnotaMDFe.Modelos.MSW.versaoMDFeSefazSchema>(versãoStringParametro);
                // Reached whenever the conversion succeeds, so compact content always ends in an
                // EvbeRen naming the version.
                throw new EvbeRen("A versão setada no parâmetro: " + versãoStringParametro + " não suportado pelo DAMDFE");
            }
            catch (EvbeRen exsw)
            {
                throw (exsw);
            }
        }
        /// <summary>
        /// Extrai a versão indicada na segunda linha do conteúdo compactado
        /// </summary>
        /// <param name="conteudoParametro"></param>
        /// <returns></returns>
        private string DefinirVersaoXML(string conteudoParametro)
        {
            // Unlike DetectarTipoConteudoXML, blank lines are not skipped here; the version is
            // taken from the second physical line.
            System.IO.StringReader tr = new System.IO.StringReader(conteudoParametro);
            string line = tr.ReadLine();
            line = tr.ReadLine();

            // Fields are pipe-separated: a second line "A|mdfe|3.00" yields "mdfe", while "A|nfe"
            // or a line with no pipe yields an empty string.
            string[] strParametros = line.Split('|');

            if (strParametros.Length >= 2)
            {
                if (strParametros[1].Trim().Equals("mdfe"))
                    return "mdfe";
            }
            return "";
        }
        /// <summary>
        /// Habilita a validação própria do certificado do servidor quando a conexão é feita pelo IP
        /// </summary>
        /// <param name="e"></param>
        private void definirValidacaoCertificadoParaAberto(bool e = false)
        {
            // Nothing changes when e is false, so calls without UsarIp leave the process-wide
            // callback as it was.
            if (e == true)
            {
                // ServicePointManager's callback is global to the process, so this affects every
                // HTTPS request made after it, not only this client.
                RemoteCertificateValidationCallback _remoteCertificateValidationCallbackOriginal = ServicePointManager.ServerCertificateValidationCallback;

                // The cached delegate is created once and shared by all instances of this class.
                if (_MyRemoteCertificateValidationCallback == null)
                    _MyRemoteCertificateValidationCallback = new RemoteCertificateValidationCallback(RemoteCertificate);

                // Delegate.Combine keeps any existing callback and appends RemoteCertificate to
                // its invocation list.
                ServicePointManager.ServerCertificateValidationCallback = (RemoteCertificateValidationCallback)System.Delegate.Combine(_remoteCertificateValidationCallbackOriginal, _MyRemoteCertificateValidationCallback);
            }
        }
        /// <summary>
        /// Validação do certificado do servidor aplicada na conexão pelo IP
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="certificate"></param>
        /// <param name="chain"></param>
        /// <param name="sslPolicyErrors"></param>
        /// <returns></returns>
        private static bool RemoteCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            // Só a divergência de nome é aceita, e só na conexão pelo IP a um certificado emitido para o servidor
            HttpWebRequest requisicao = sender as HttpWebRequest;
            // Accepts a clean chain, or a certificate whose only error is a name mismatch when the
            // request host equals IP and the certificate's DNS name matches the service host name,
            // ignoring case. A mismatch on another host fails, and so does a mismatch combined
            // with chain errors, because the flag comparison is exact.
            bool ok = sslPolicyErrors == SslPolicyErrors.None || (sslPolicyErrors == SslPolicyErrors.RemoteCertificateNameMismatch && requisicao != null && requisicao.RequestUri.Host == IP
                && string.Equals(new System.Security.Cryptography.X509Certificates.X509Certificate2(certificate).GetNameInfo(System.Security.Cryptography.X509Certificates.X509NameType.DnsName, false), "sefaz.example", StringComparison.OrdinalIgnoreCase));

            return ok;
        }
    }
}
