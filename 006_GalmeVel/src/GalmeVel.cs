/*
 * Exposes fiscal-document operations as string-returning methods behind IGalmeVel. Each operation
 * looks up a client certificate by the subject stored through definirCertificadoUsuario and
 * attaches it to a generated service client. When UsarIp is true, the operation also swaps the
 * service host in the client URL for a fixed IP and installs a certificate callback that accepts
 * that IP. It then sends the caller's XML, or the contents of a file, and returns the service
 * reply, and most failures come back as strings built by retornoErro rather than as exceptions.
 * The approval methods first classify the content and may rebuild it locally with a generated key
 * instead of calling the service. The DANFE methods turn a processed document into PDF bytes,
 * files or thermal-printer output, and the byte-returning overloads report failures through
 * ErroDANFE.
 */
using System;
using System.Text;
using System.Xml;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using ObrarixNFe.Modelos;
using System.Net;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.Serialization.Formatters.Binary;
using Modelos;
using QuaneVia;
using Core;
using CriptografiaSW;
using yException = QuaneVia.EvbeRen;
using System.Runtime.InteropServices;
using System.Net.Security;
using System.Diagnostics;

namespace GalmeVel
{
    [ClassInterface(ClassInterfaceType.None)]
    public partial class GalmeVel : IGalmeVel
    {
        /// <summary>
        /// Replacement host used when UsarIp is true: every service URL has its generated host text
        /// swapped for this value. validateCert accepts a name-mismatch certificate only for
        /// requests sent to exactly this host.
        /// </summary>
        private const string ipRetoudecima02 = "203.0.113.54";

        /// <summary>
        /// Certificate subject used to find the client certificate in the current user's personal
        /// store. definirCertificadoUsuario sets it, and most operations refuse to run while it is
        /// null or empty, so that method must be called first.
        /// </summary>
        private string _subjectCertificate;
        /// <summary>
        /// Holds the last error text from a byte-returning DANFE overload. Those overloads return
        /// null on failure, and the path-writing overloads return this string in that case.
        /// </summary>
        private string _erroDANFE;

        public GalmeVel()
        {

        }

        public string ErroDANFE { get => _erroDANFE; set => _erroDANFE = value; }

        /// <summary>
        /// Stores the subject before anything else, so it stays set even if the certificate lookup
        /// or the service call below fails. It then builds the general service client with that
        /// certificate and returns the reply of definirOpcoes, or a formatted error string on
        /// failure.
        /// </summary>
        public string definirCertificadoUsuario(string Subject, bool UsarIp)
        {
            _subjectCertificate = Subject;
            try
            {
                nfeObrarixSwGeral.nfeObrarixSwGeral nfe = new nfeObrarixSwGeral.nfeObrarixSwGeral();

                // The certificate is matched by subject in the current user's personal store; the
                // index returned by Add is kept only in a local.
                int r = nfe.ClientCertificates.Add(CspSW.GetCertificate2(StoreName.My, StoreLocation.CurrentUser, _subjectCertificate));
                if (UsarIp)
                {
                    // Only the host text inside the generated URL is replaced; scheme and path
                    // stay as generated.
                    nfe.Url = nfe.Url.Replace("servidor.example", ipRetoudecima02);
                }

                // Installs the extra server-certificate check only when UsarIp is true; with false
                // this call changes nothing.
                forcarProtocoloSslTls12(UsarIp);

                string ret = nfe.definirOpcoes();
                return ret;
            }
            catch (EvbeRen ex)
            {
                // EvbeRen already carries its user-facing details and is formatted directly. Any
                // other exception gets its description attached by adicionarInfoException first.
                return retornoErro(ex);
            }
            catch (Exception ex)
            {
                return retornoErro(adicionarInfoException(tratarExeption(ex), ex));
            }
        }

        #region NFe

        /// <summary>
        /// The method validates and classifies the content, may short-circuit by returning a
        /// locally rebuilt document, and otherwise queries the protocol service with the processed
        /// XML. It returns the service reply or an error string.
        /// </summary>
        public string nfeAprovar(string Conteudo, string Origem, bool UsarIp)
        {
            // Pauses 10 ms before any work is done.
            System.Threading.Thread.Sleep(10);

            // This check sits outside the try, so a missing certificate subject throws to the
            // caller instead of becoming an error string as later failures do.
            if (string.IsNullOrEmpty(_subjectCertificate))
                throw new Exception("Certificado digital não foi carregado na biblioteca");

            string XMLNFe;
            X509Certificate2 certificado;
            string motivo;
            int status;
            nfeObrarixSwEmissao.nfeObrarixSwEmissao nfe;
            string retorno, ret_string;

            // Stays null unless one of the switch branches assigns it, and every other branch
            // leaves the method.
            XMLNFe = null;

            try
            {
                // Null or empty content is rejected before Trim, which would otherwise throw on
                // null.
                if (string.IsNullOrEmpty(Conteudo))
                    throw new Exception("Conteúdo de parâmetro inválido");
                Conteudo = Conteudo.Trim();
                // Origem "file" means Conteudo is a path whose text is read; "string" means
                // Conteudo already holds the document. The comparison ignores case and surrounding
                // spaces, and any other value is rejected; a null Origem throws here and is
                // reported by the generic catch.
                if (Origem.ToLower().Trim().Equals("file"))
                {
                    Conteudo = tratarXML(Conteudo);
                }
                else if (!Origem.ToLower().Trim().Equals("string"))
                    throw new Exception("Origem de chamada inválida");

                motivo = "";
                // Content classified as NFE is first converted using a header code taken from its
                // second line, while proc_NFe content is used as is. Both branches then read the
                // status code with verificarProcNFe.
                switch (tipoDocumentoFiscal(Conteudo))
                {
                    case ModeSwitch.NFE:
                        // GeraCabecProcNfe yields one of three six-digit codes or an empty string,
                        // and tratarXML picks its converter by the schema version derived from
                        // that code.
                        XMLNFe = tratarXML(Conteudo, GeraCabecProcNfe(Conteudo));
                        status = verificarProcNFe(XMLNFe);
                        // Status 2 or 5 on a document that fails verificarNotaAutorizada builds a
                        // key locally and returns the content rewritten with it, without calling
                        // the service.
                        if ((status == 2) || (status == 5))
                        {
                            if (!verificarNotaAutorizada(XMLNFe))
                            {
                                motivo = consultarMotivo(XMLNFe);
                                // The key comes from the converted XML, but the rewrite is applied
                                // to the original text content, line by line.
                                return retornaNFe(Conteudo, motivo);
                            }
                        }
                        // Status 4 means the result is not yet available, and the caller is told
                        // to wait and retry. Any other status falls through to the service query.
                        if (status == 4)
                        {
                            throw new yException("O resultado da nota ainda não está disponível. Aguarde alguns instantes e tente novamente.", null, "A nota foi enviada há menos de 5 segundos atrás e ainda não recebemos resultado da SEFAZ.", "Adicione um tempo de espera após o envio da nota para então consultar o resultado da mesma.", "");
                        }
                        break;
                    case ModeSwitch.proc_NFe:
                        // Content already in processed form needs no conversion.
                        XMLNFe = Conteudo;
                        status = verificarProcNFe(XMLNFe);
                        if ((status == 2) || (status == 5))
                        {
                            if (!verificarNotaAutorizada(XMLNFe))
                            {
                                // Here the same XML is used both to build the key and to be
                                // rewritten, and retornaProcNFe edits it as an XML document rather
                                // than as text lines.
                                motivo = consultarMotivo(Conteudo);
                                return retornaProcNFe(Conteudo, motivo);
                            }
                        }
                        if (status == 4)
                        {
                            throw new yException("O resultado da nota ainda não está disponível. Aguarde alguns instantes e tente novamente.", null, "A nota foi enviada há menos de 5 segundos atrás e ainda não recebemos resultado da SEFAZ.", "Adicione um tempo de espera após o envio da nota para então consultar o resultado da mesma.", "");
                        }

                        break;

                    default:
                        throw new Exception("Conteúdo não reconhecido pela biblioteca");
                }

                // The certificate is looked up only after the content checks pass, so content
                // errors are reported before certificate-store errors.
                certificado = CspSW.GetCertificate2(StoreName.My, StoreLocation.CurrentUser, _subjectCertificate);
            }
            catch (EvbeRen ex)
            {
                return retornoErro(ex);
            }
            catch (Exception ex)
            {
                // The reported text puts a fixed decoding message before the exception
                // description.
                return retornoErro(adicionarInfoException("Erro ao decodificar XML do ProtNFe" + tratarExeption(ex), ex));
            }

            nfe = new nfeObrarixSwEmissao.nfeObrarixSwEmissao();

            // status is reused to hold the Add result; its earlier value is no longer read after
            // the switch.
            status = nfe.ClientCertificates.Add(certificado);

            ret_string = "";
            // The start time is captured so that a failure message can show when the request began
            // and when it failed, in the form "start; end".
            DateTime hora_inicio = DateTime.Now;
            string str_hora_inicio = hora_inicio.ToString();
            try
            {
                if (UsarIp)
                    nfe.Url = nfe.Url.Replace("servidor.example", ipRetoudecima02);
                forcarProtocoloSslTls12(UsarIp);
                nfe.Timeout = 9000000;
                // Sends the processed XML, not the original Conteudo, to the protocol query.
                ret_string = nfe.consultaProtocolo(XMLNFe);
            }
            catch (EvbeRen ex)
            {
                // Any EvbeRen thrown during the call is reported as a failure to log in to the
                // service with the certificate.
                return retornoErro(adicionarInfoException("Erro ao fazer login do certificado digital na SEFAZ", ex));
            }
            catch (Exception ex)
            {
                string str_hora_final = DateTime.Now.ToString();
                string tmpAdc = str_hora_inicio + "; " + str_hora_final;
                // Both timestamps are attached to the error so a timeout can be told apart from an
                // immediate failure.
                return retornoErro(adicionarInfoException(tmpAdc, ex));
            }

            retorno = ret_string;

            return retorno;
        }

        /// <summary>
        /// Follows nfeAprovar step for step: same certificate check, Origem handling,
        /// classification, status branches and local rewrite. Only the final query goes to the
        /// NFC-e emission client instead of the NF-e one.
        /// </summary>
        public string nfceAprovar(string Conteudo, string Origem, bool UsarIp)
        {
            System.Threading.Thread.Sleep(10);

            // Outside the try, like in nfeAprovar, so a missing subject throws to the caller.
            if (string.IsNullOrEmpty(_subjectCertificate))
                throw new Exception("Certificado digital não foi carregado na biblioteca");

            string XMLNFe;
            X509Certificate2 certificado;
            string motivo;
            int status;
            nfceObrarixSwEmissao.nfceObrarixSwEmissao nfce;
            string retorno, ret_string;

            XMLNFe = null;

            try
            {
                if (string.IsNullOrEmpty(Conteudo))
                    throw new Exception("Conteúdo de parâmetro inválido");
                Conteudo = Conteudo.Trim();
                if (Origem.ToLower().Trim().Equals("file"))
                {
                    Conteudo = tratarXML(Conteudo);
                }
                else if (!Origem.ToLower().Trim().Equals("string"))
                    throw new Exception("Origem de chamada inválida");

                motivo = "";
                // The same NFE and proc_NFe rules apply here, so NFC-e content passes through the
                // NF-e converters and status codes.
                switch (tipoDocumentoFiscal(Conteudo))
                {
                    case ModeSwitch.NFE:
                        XMLNFe = tratarXML(Conteudo, GeraCabecProcNfe(Conteudo));
                        status = verificarProcNFe(XMLNFe);
                        if ((status == 2) || (status == 5))
                        {
                            if (!verificarNotaAutorizada(XMLNFe))
                            {
                                motivo = consultarMotivo(XMLNFe);
                                return retornaNFe(Conteudo, motivo);
                            }
                        }
                        if (status == 4)
                        {
                            throw new yException("O resultado da nota ainda não está disponível. Aguarde alguns instantes e tente novamente.", null, "A nota foi enviada há menos de 5 segundos atrás e ainda não recebemos resultado da SEFAZ.", "Adicione um tempo de espera após o envio da nota para então consultar o resultado da mesma.", "");
                        }
                        break;
                    case ModeSwitch.proc_NFe:
                        XMLNFe = Conteudo;
                        status = verificarProcNFe(XMLNFe);
                        if ((status == 2) || (status == 5))
                        {
                            if (!verificarNotaAutorizada(XMLNFe))
                            {
                                motivo = consultarMotivo(Conteudo);
                                return retornaProcNFe(Conteudo, motivo);
                            }
                        }
                        if (status == 4)
                        {
                            throw new yException("O resultado da nota ainda não está disponível. Aguarde alguns instantes e tente novamente.", null, "A nota foi enviada há menos de 5 segundos atrás e ainda não recebemos resultado da SEFAZ.", "Adicione um tempo de espera após o envio da nota para então consultar o resultado da mesma.", "");
                        }

                        break;

                    default:
                        throw new Exception("Conteúdo não reconhecido pela biblioteca");
                }

                certificado = CspSW.GetCertificate2(StoreName.My, StoreLocation.CurrentUser, _subjectCertificate);
            }
            catch (EvbeRen ex)
            {
                return retornoErro(ex);
            }
            catch (Exception ex)
            {
                return retornoErro(adicionarInfoException("Erro ao decodificar XML do ProtNFe" + tratarExeption(ex), ex));
            }

            // The NFC-e client is created only after all content checks and the certificate lookup
            // have succeeded.
            nfce = new nfceObrarixSwEmissao.nfceObrarixSwEmissao();

            status = nfce.ClientCertificates.Add(certificado);

            ret_string = "";
            DateTime hora_inicio = DateTime.Now;
            string str_hora_inicio = hora_inicio.ToString();
            try
            {
                if (UsarIp)
                    nfce.Url = nfce.Url.Replace("servidor.example", ipRetoudecima02);
                forcarProtocoloSslTls12(UsarIp);
                nfce.Timeout = 9000000;
                // The reply of the NFC-e protocol query is returned unchanged on success.
                ret_string = nfce.consultaProtocolo(XMLNFe);
            }
            catch (EvbeRen ex)
            {
                return retornoErro(adicionarInfoException("Erro ao fazer login do certificado digital na SEFAZ", ex));
            }
            catch (Exception ex)
            {
                string str_hora_final = DateTime.Now.ToString();
                string tmpAdc = str_hora_inicio + "; " + str_hora_final;
                return retornoErro(adicionarInfoException(tmpAdc, ex));
            }

            retorno = ret_string;

            return retorno;
        }

        /// <summary>
        /// Chooses between two cancellation services by content. Text containing a "&lt;cancnfe"
        /// tag, in any case, goes to the direct cancellation client, and anything else goes to the
        /// event-based one. Certificate problems are reported before the content is validated.
        /// </summary>
        public string nfeCancelar(string Conteudo, string Origem, bool UsarIp)
        {

            X509Certificate2 certificado;
            // Declared dynamic so that either generated client type can be assigned here and used
            // through the same member names.
            dynamic ws;

            try
            {
                if (string.IsNullOrEmpty(_subjectCertificate))
                    throw new Exception("Certificado digital não foi carregado na biblioteca");
                certificado = CspSW.GetCertificate2(StoreName.My, StoreLocation.CurrentUser, _subjectCertificate);
            }
            catch (EvbeRen ex)
            {
                return retornoErro(ex);
            }
            catch (Exception ex)
            {
                return retornoErro(adicionarInfoException(tratarExeption(ex), ex));
            }

            string retorno = "";
            try
            {
                if (string.IsNullOrEmpty(Conteudo))
                    throw new Exception("Conteúdo de parâmetro inválido");
                // Same Origem rule as the approval methods, but the content is not trimmed before
                // it is sent.
                if (Origem.ToLower().Trim().Equals("file"))
                {
                    Conteudo = tratarXML(Conteudo);
                }
                else if (!Origem.ToLower().Trim().Equals("string"))
                    throw new Exception("Origem de chamada inválida");

                // Lowercasing makes the tag test case-insensitive. The match is a plain substring
                // test anywhere in the content, not an XML parse.
                if (Conteudo.ToLower().Contains("<cancnfe"))
                {
                    ws = new nfeObrarixSwCancelamento.nfeObrarixSwCancelamento();
                    ws.ClientCertificates.Add(certificado);
                    if (UsarIp)
                    {
                        ws.Url = ws.Url.Replace("servidor.example", ipRetoudecima02);
                    }
                    forcarProtocoloSslTls12(UsarIp);
                    // Member calls on a dynamic are bound at run time, so a missing member on the
                    // chosen client surfaces as an exception caught below.
                    retorno = ws.cancelarNFe(Conteudo);
                }
                else
                {
                    ws = new nfeObrarixSwEventoCancelamento.nfeObrarixSwEventoCancelamento();
                    ws.ClientCertificates.Add(certificado);
                    if (UsarIp)
                    {
                        ws.Url = ws.Url.Replace("servidor.example", ipRetoudecima02);
                    }
                    forcarProtocoloSslTls12(UsarIp);
                    retorno = ws.cancelarNFeEvento(Conteudo);
                }
            }
            catch (EvbeRen ex)
            {
                return retornoErro(ex);
            }
            catch (Exception ex)
            {
                return retornoErro(adicionarInfoException(tratarExeption(ex), ex));
            }
            return retorno;
        }

        /// <summary>
        /// Looks up the certificate, then validates the content, then sends the disabling request
        /// and returns the reply unchanged. Errors in either stage come back as formatted strings.
        /// </summary>
        public string nfeInutilizar(string Conteudo, string Origem, bool UsarIp)
        {
            X509Certificate2 certificado;

            try
            {
                if (string.IsNullOrEmpty(_subjectCertificate))
                    throw new Exception("Certificado digital não foi carregado na biblioteca");
                certificado = CspSW.GetCertificate2(StoreName.My, StoreLocation.CurrentUser, _subjectCertificate);
            }
            catch (EvbeRen ex)
            {
                return retornoErro(ex);
            }
            catch (Exception ex)
            {
                return retornoErro(adicionarInfoException(tratarExeption(ex), ex));
            }

            // The client is built outside both try blocks, so a failure while constructing it is
            // not converted into an error string.
            nfeObrarixSwInutilizacao.nfeObrarixSwInutilizacao nfeInutilizacao = new nfeObrarixSwInutilizacao.nfeObrarixSwInutilizacao();
            int retdef = nfeInutilizacao.ClientCertificates.Add(certificado);

            string retorno = "";
            try
            {
                if (string.IsNullOrEmpty(Conteudo))
                    throw new Exception("Conteúdo de parâmetro inválido");
                if (Origem.ToLower().Trim().Equals("file"))
                {
                    Conteudo = tratarXML(Conteudo);
                }
                else if (!Origem.ToLower().Trim().Equals("string"))
                    throw new Exception("Origem de chamada inválida");

                if (UsarIp)
                    nfeInutilizacao.Url = nfeInutilizacao.Url.Replace("servidor.example", ipRetoudecima02);
                forcarProtocoloSslTls12(UsarIp);
                // Execute receives the content exactly as given or as read from the file.
                retorno = nfeInutilizacao.Execute(Conteudo);

                return retorno;
            }
            catch (EvbeRen ex)
            {
                return retornoErro(ex);
            }
            catch (Exception ex)
            {
                return retornoErro(adicionarInfoException(tratarExeption(ex), ex));
            }
        }

        /// <summary>
        /// NFC-e cancellation has a single service path, whereas nfeCancelar selects its client by
        /// content.
        /// </summary>
        public string nfceCancelar(string Conteudo, string Origem, bool UsarIp)
        {

            X509Certificate2 certificado;
            dynamic nfce_teste;

            try
            {
                if (string.IsNullOrEmpty(_subjectCertificate))
                    throw new Exception("Certificado digital não foi carregado na biblioteca");
                certificado = CspSW.GetCertificate2(StoreName.My, StoreLocation.CurrentUser, _subjectCertificate);
            }
            catch (EvbeRen ex)
            {
                return retornoErro(ex);
            }
            catch (Exception ex)
            {
                return retornoErro(adicionarInfoException(tratarExeption(ex), ex));
            }

            string retorno = "";
            try
            {
                if (string.IsNullOrEmpty(Conteudo))
                    throw new Exception("Conteúdo de parâmetro inválido");
                if (Origem.ToLower().Trim().Equals("file"))
                {
                    Conteudo = tratarXML(Conteudo);
                }
                else if (!Origem.ToLower().Trim().Equals("string"))
                    throw new Exception("Origem de chamada inválida");

                nfce_teste = new nfceObrarixSwCancelamento.nfceObrarixSwCancelamento();
                nfce_teste.ClientCertificates.Add(certificado);
                if (UsarIp)
                    nfce_teste.Url = nfce_teste.Url.Replace("servidor.example", ipRetoudecima02);
                forcarProtocoloSslTls12(UsarIp);
                // The generated client is created and called through a dynamic variable, like in
                // nfeCancelar.
                retorno = nfce_teste.cancelamentoNotaFiscal(Conteudo);
            }
            catch (EvbeRen ex)
            {
                return retornoErro(ex);
            }
            catch (Exception ex)
            {
                return retornoErro(adicionarInfoException(tratarExeption(ex), ex));
            }
            return retorno;
        }

        /// <summary>
        /// Same structure as nfeInutilizar, with the NFC-e disabling client.
        /// </summary>
        public string nfceInutilizar(string Conteudo, string Origem, bool UsarIp)
        {
            X509Certificate2 certificado;

            try
            {
                if (string.IsNullOrEmpty(_subjectCertificate))
                    throw new Exception("Certificado digital não foi carregado na biblioteca");
                certificado = CspSW.GetCertificate2(StoreName.My, StoreLocation.CurrentUser, _subjectCertificate);
            }
            catch (EvbeRen ex)
            {
                return retornoErro(ex);
            }
            catch (Exception ex)
            {
                return retornoErro(adicionarInfoException(tratarExeption(ex), ex));
            }

            nfceObrarixSwInutilizacao.nfceObrarixSwInutilizacao nfceInutilizacao = new nfceObrarixSwInutilizacao.nfceObrarixSwInutilizacao();
            int retdef = nfceInutilizacao.ClientCertificates.Add(certificado);

            string retorno = "";
            try
            {
                if (string.IsNullOrEmpty(Conteudo))
                    throw new Exception("Conteúdo de parâmetro inválido");
                if (Origem.ToLower().Trim().Equals("file"))
                {
                    Conteudo = tratarXML(Conteudo);
                }
                else if (!Origem.ToLower().Trim().Equals("string"))
                    throw new Exception("Origem de chamada inválida");

                if (UsarIp)
                    nfceInutilizacao.Url = nfceInutilizacao.Url.Replace("servidor.example", ipRetoudecima02);
                forcarProtocoloSslTls12(UsarIp);
                retorno = nfceInutilizacao.Execute(Conteudo);

                return retorno;
            }
            catch (EvbeRen ex)
            {
                return retornoErro(ex);
            }
            catch (Exception ex)
            {
                return retornoErro(adicionarInfoException(tratarExeption(ex), ex));
            }
        }

        /// <summary>
        /// Sends correction-letter content to its service with the shared certificate, Origem and
        /// UsarIp handling, and returns the reply or an error string.
        /// </summary>
        public string nfeCC(string Conteudo, string Origem, bool UsarIp)
        {
            X509Certificate2 certificado;

            try
            {
                if (string.IsNullOrEmpty(_subjectCertificate))
                    throw new Exception("Certificado digital não foi carregado na biblioteca");
                certificado = CspSW.GetCertificate2(StoreName.My, StoreLocation.CurrentUser, _subjectCertificate);
            }
            catch (EvbeRen ex)
            {
                return retornoErro(ex);
            }
            catch (Exception ex)
            {
                return retornoErro(adicionarInfoException(tratarExeption(ex), ex));
            }

            nfeObrarixSwCartaCorrecao.nfeObrarixSwCartaCorrecao nfeCCe = new nfeObrarixSwCartaCorrecao.nfeObrarixSwCartaCorrecao();
            int retdef = nfeCCe.ClientCertificates.Add(certificado);

            string retorno = "";
            try
            {
                if (string.IsNullOrEmpty(Conteudo))
                    throw new Exception("Conteúdo de parâmetro inválido");
                if (Origem.ToLower().Trim().Equals("file"))
                {
                    Conteudo = tratarXML(Conteudo);
                }
                else if (!Origem.ToLower().Trim().Equals("string"))
                    throw new Exception("Origem de chamada inválida");

                if (UsarIp)
                    nfeCCe.Url = nfeCCe.Url.Replace("servidor.example", ipRetoudecima02);
                forcarProtocoloSslTls12(UsarIp);
                retorno = nfeCCe.cartaCorrecaoEletronica(Conteudo);

                return retorno;
            }
            catch (EvbeRen ex)
            {
                return retornoErro(ex);
            }
            catch (Exception ex)
            {
                return retornoErro(adicionarInfoException(tratarExeption(ex), ex));
            }
        }

        /// <summary>
        /// Sends recipient-manifestation content through its own generated client. Otherwise it
        /// behaves like the other content-based operations.
        /// </summary>
        public string nfeMD(string Conteudo, string Origem, bool UsarIp)
        {
            X509Certificate2 certificado;

            try
            {
                if (string.IsNullOrEmpty(_subjectCertificate))
                    throw new Exception("Certificado digital não foi carregado na biblioteca");
                certificado = CspSW.GetCertificate2(StoreName.My, StoreLocation.CurrentUser, _subjectCertificate);
            }
            catch (EvbeRen ex)
            {
                return retornoErro(ex);
            }
            catch (Exception ex)
            {
                return retornoErro(adicionarInfoException(tratarExeption(ex), ex));
            }

            nfeEnotaSwManifestacaoDestinatario.nfeEnotaSwManifestacaoDestinatario nfeMD = new nfeEnotaSwManifestacaoDestinatario.nfeEnotaSwManifestacaoDestinatario();
            int retdef = nfeMD.ClientCertificates.Add(certificado);

            string retorno = "";
            try
            {
                if (string.IsNullOrEmpty(Conteudo))
                    throw new Exception("Conteúdo de parâmetro inválido");
                if (Origem.ToLower().Trim().Equals("file"))
                {
                    Conteudo = tratarXML(Conteudo);
                }
                else if (!Origem.ToLower().Trim().Equals("string"))
                    throw new Exception("Origem de chamada inválida");

                if (UsarIp)
                    nfeMD.Url = nfeMD.Url.Replace("servidor.example", ipRetoudecima02);
                forcarProtocoloSslTls12(UsarIp);
                retorno = nfeMD.ManifestacaoDestinatario(Conteudo);

                return retorno;
            }
            catch (EvbeRen ex)
            {
                return retornoErro(ex);
            }
            catch (Exception ex)
            {
                return retornoErro(adicionarInfoException(tratarExeption(ex), ex));
            }
        }

        /// <summary>
        /// Queries documents addressed to the certificate holder. The content is validated and sent
        /// the same way as in the other content-based operations.
        /// </summary>
        public string nfeConsultaDest(string Conteudo, string Origem, bool UsarIp)
        {
            X509Certificate2 certificado;

            try
            {
                if (string.IsNullOrEmpty(_subjectCertificate))
                    throw new Exception("Certificado digital não foi carregado na biblioteca");
                certificado = CspSW.GetCertificate2(StoreName.My, StoreLocation.CurrentUser, _subjectCertificate);
            }
            catch (EvbeRen ex)
            {
                return retornoErro(ex);
            }
            catch (Exception ex)
            {
                return retornoErro(adicionarInfoException(tratarExeption(ex), ex));
            }

            nfeObrarixSwConsultaDest.nfeObrarixSwConsultaDest nfeConsulta = new nfeObrarixSwConsultaDest.nfeObrarixSwConsultaDest();
            int retdef = nfeConsulta.ClientCertificates.Add(certificado);

            string retorno = "";
            try
            {
                if (string.IsNullOrEmpty(Conteudo))
                    throw new Exception("Conteúdo de parâmetro inválido");
                if (Origem.ToLower().Trim().Equals("file"))
                {
                    Conteudo = tratarXML(Conteudo);
                }
                else if (!Origem.ToLower().Trim().Equals("string"))
                    throw new Exception("Origem de chamada inválida");

                if (UsarIp)
                    nfeConsulta.Url = nfeConsulta.Url.Replace("servidor.example", ipRetoudecima02);
                forcarProtocoloSslTls12(UsarIp);
                retorno = nfeConsulta.consultarNotasDestinadas(Conteudo);

                return retorno;
            }
            catch (EvbeRen ex)
            {
                return retornoErro(ex);
            }
            catch (Exception ex)
            {
                return retornoErro(adicionarInfoException(tratarExeption(ex), ex));
            }
        }

        /// <summary>
        /// Sends a download request and returns the service reply as text; it does not write
        /// anything to disk.
        /// </summary>
        public string nfeDownloadNFe(string Conteudo, string Origem, bool UsarIp)
        {
            X509Certificate2 certificado;

            try
            {
                if (string.IsNullOrEmpty(_subjectCertificate))
                    throw new Exception("Certificado digital não foi carregado na biblioteca");
                certificado = CspSW.GetCertificate2(StoreName.My, StoreLocation.CurrentUser, _subjectCertificate);
            }
            catch (EvbeRen ex)
            {
                return retornoErro(ex);
            }
            catch (Exception ex)
            {
                return retornoErro(adicionarInfoException(tratarExeption(ex), ex));
            }

            nfeObrarixSwDownloadNFe.nfeObrarixSwDownloadNFe nfeDownloadNFe = new nfeObrarixSwDownloadNFe.nfeObrarixSwDownloadNFe();
            int retdef = nfeDownloadNFe.ClientCertificates.Add(certificado);

            string retorno = "";
            try
            {
                if (string.IsNullOrEmpty(Conteudo))
                    throw new Exception("Conteúdo de parâmetro inválido");
                if (Origem.ToLower().Trim().Equals("file"))
                {
                    Conteudo = tratarXML(Conteudo);
                }
                else if (!Origem.ToLower().Trim().Equals("string"))
                    throw new Exception("Origem de chamada inválida");

                if (UsarIp)
                    nfeDownloadNFe.Url = nfeDownloadNFe.Url.Replace("servidor.example", ipRetoudecima02);
                forcarProtocoloSslTls12(UsarIp);
                retorno = nfeDownloadNFe.downloadNfe(Conteudo);

                return retorno;
            }
            catch (EvbeRen ex)
            {
                return retornoErro(ex);
            }
            catch (Exception ex)
            {
                return retornoErro(adicionarInfoException(tratarExeption(ex), ex));
            }
        }

        #endregion

        #region NFCe

        /// <summary>
        /// Always throws, before any checks run. The same correction-letter message is used by all
        /// four NFC-e stubs, whichever operation was called.
        /// </summary>
        public string nfceCC(string Conteudo, string Origem, bool UsarIp)
        {
            throw new Exception("Não implementado pois a NFCe não aceita carta de correção");
        }

        public string nfceMD(string Conteudo, string Origem, bool UsarIp)
        {
            throw new Exception("Não implementado pois a NFCe não aceita carta de correção");
        }

        public string nfceConsultaDest(string Conteudo, string Origem, bool UsarIp)
        {
            throw new Exception("Não implementado pois a NFCe não aceita carta de correção");
        }

        public string nfceDownloadNFCe(string Conteudo, string Origem, bool UsarIp)
        {
            throw new Exception("Não implementado pois a NFCe não aceita carta de correção");
        }

        #endregion

        /// <summary>
        /// Unlike the operations above, takes the XML directly with no Origem choice and does not
        /// check for an empty certificate subject first. Any failure from the lookup surfaces
        /// through the catch blocks.
        /// </summary>
        public string consultaCadastro(string XMLConsCad, bool UsarIp)
        {
            X509Certificate2 certificado;

            try
            {
                certificado = CspSW.GetCertificate2(StoreName.My, StoreLocation.CurrentUser, _subjectCertificate);
            }
            catch (EvbeRen ex)
            {
                return retornoErro(ex);
            }
            catch (Exception ex)
            {
                return retornoErro(adicionarInfoException(tratarExeption(ex), ex));
            }

            nfeObrarixSwConsultaCadastro.nfeObrarixSwConsultaCadastro nfeConsultaCadastro = new nfeObrarixSwConsultaCadastro.nfeObrarixSwConsultaCadastro();
            int retdef = nfeConsultaCadastro.ClientCertificates.Add(certificado);
            string ret = "";

            try
            {
                if (UsarIp)
                    nfeConsultaCadastro.Url = nfeConsultaCadastro.Url.Replace("servidor.example", ipRetoudecima02);
                forcarProtocoloSslTls12(UsarIp);
                // The registration query receives XMLConsCad unchanged; a null or empty value is
                // passed on to the client.
                ret = nfeConsultaCadastro.consultarCadastro(XMLConsCad);
                return ret;
            }
            catch (EvbeRen ex)
            {
                return retornoErro(ex);
            }
            catch (Exception ex)
            {
                return retornoErro(adicionarInfoException(tratarExeption(ex), ex));
            }

        }

        /// <summary>
        /// Same shape as consultaCadastro, but for the service status query. It has no content
        /// validation and no subject check.
        /// </summary>
        public string consultaStatusServico(string XMLConsStat, bool UsarIp)
        {
            X509Certificate2 certificado;

            try
            {
                certificado = CspSW.GetCertificate2(StoreName.My, StoreLocation.CurrentUser, _subjectCertificate);
            }
            catch (EvbeRen ex)
            {
                return retornoErro(ex);
            }
            catch (Exception ex)
            {
                return retornoErro(adicionarInfoException(tratarExeption(ex), ex));
            }

            nfeObrarixSwConsultaStatus.nfeObrarixSwConsultaStatus nfeConsultaStatus = new nfeObrarixSwConsultaStatus.nfeObrarixSwConsultaStatus();
            int retdef = nfeConsultaStatus.ClientCertificates.Add(certificado);
            string ret = "";

            try
            {
                if (UsarIp)
                    nfeConsultaStatus.Url = nfeConsultaStatus.Url.Replace("servidor.example", ipRetoudecima02);
                forcarProtocoloSslTls12(UsarIp);
                ret = nfeConsultaStatus.consultarStatus(XMLConsStat);
                return ret;
            }
            catch (EvbeRen ex)
            {
                return retornoErro(ex);
            }
            catch (Exception ex)
            {
                return retornoErro(adicionarInfoException(tratarExeption(ex), ex));
            }
        }

        /// <summary>
        /// Situation query with the same certificate check, Origem rule and UsarIp handling as the
        /// other content-based operations.
        /// </summary>
        public string consultaSituacao(string Conteudo, string Origem, bool UsarIp)
        {
            X509Certificate2 certificado;

            try
            {
                if (string.IsNullOrEmpty(_subjectCertificate))
                    throw new Exception("Certificado digital não foi carregado na biblioteca");
                certificado = CspSW.GetCertificate2(StoreName.My, StoreLocation.CurrentUser, _subjectCertificate);
            }
            catch (EvbeRen ex)
            {
                return retornoErro(ex);
            }
            catch (Exception ex)
            {
                return retornoErro(adicionarInfoException(tratarExeption(ex), ex));
            }

            nfeObrarixSwConsultaSituacao.nfeObrarixSwConsultaSituacao nfeConsultaSituacao = new nfeObrarixSwConsultaSituacao.nfeObrarixSwConsultaSituacao();
            int retdef = nfeConsultaSituacao.ClientCertificates.Add(certificado);

            string retorno = "";
            try
            {
                if (string.IsNullOrEmpty(Conteudo))
                    throw new Exception("Conteúdo de parâmetro inválido");
                if (Origem.ToLower().Trim().Equals("file"))
                {
                    Conteudo = tratarXML(Conteudo);
                }
                else if (!Origem.ToLower().Trim().Equals("string"))
                    throw new Exception("Origem de chamada inválida");

                if (UsarIp)
                    nfeConsultaSituacao.Url = nfeConsultaSituacao.Url.Replace("servidor.example", ipRetoudecima02);
                forcarProtocoloSslTls12(UsarIp);
                retorno = nfeConsultaSituacao.consultarSituacao(Conteudo);

                return retorno;
            }
            catch (EvbeRen ex)
            {
                return retornoErro(ex);
            }
            catch (Exception ex)
            {
                return retornoErro(adicionarInfoException(tratarExeption(ex), ex));
            }
        }

        #region Danfe
        /// <summary>
        /// Writes the DANFE PDF to disk and, if asked, launches a reader once per copy. It returns
        /// "" on success, ErroDANFE when PDF generation failed, or an error string otherwise.
        /// </summary>
        public string nfeGerarDanfe(string XMLProcNFe, string Path, bool PreImpresso, bool Imprimir, bool UsarIp, byte[] Logo, int NumCopias = 1, string PathAcrobat = "", bool logoInteiro = false, string printer = "")
        {
            try
            {
                string Empresa, XMLNFeProc;
                Empresa = "";
                XMLNFeProc = "";
                try
                {
                    if (string.IsNullOrEmpty(XMLProcNFe))
                        return retornoErro(new Exception("Conteúdo de parâmetro inválido"));
                    // A value ending in ".xml", in any case, is treated as a file path and
                    // replaced by the file's text. Anything else is taken as the document itself.
                    if (XMLProcNFe.ToLower().EndsWith(".xml"))
                    {
                        try
                        {
                            XMLProcNFe = tratarXML(XMLProcNFe);
                        }
                        catch (EvbeRen esw)
                        {
                            // Rethrown so the EvbeRen handler below formats it, instead of the
                            // generic handler that would report an unknown document.
                            throw esw;
                        }
                    }
                    switch (this.tipoDocumentoFiscal(XMLProcNFe))
                    {
                        case ModeSwitch.NFE:
                            XMLNFeProc = this.tratarXML(XMLProcNFe, this.GeraCabecProcNfe(XMLProcNFe));
                            break;
                        case ModeSwitch.proc_NFe:
                            XMLNFeProc = XMLProcNFe;
                            break;
                        default:
                            return retornoErro(new Exception("Conteúdo não reconhecido pela biblioteca"));
                    }
                }
                catch (EvbeRen ex)
                {
                    return retornoErro(ex);
                }
                catch (Exception ex)
                {
                    // The message is built from five parts: a label, a line break, a note, another
                    // line break, and the offending content itself.
                    string[] partes = new string[5];
                    partes[0] = "Arquivo inválido: ";
                    partes[1] = Alinhamento.pulaLinha();
                    partes[2] = "Este não é um arquivo padrão ";
                    partes[3] = Alinhamento.pulaLinha();
                    partes[4] = XMLProcNFe;
                    return retornoErro(new yException("Erro ao identificar tipo de documento", ex, string.Concat(partes), "Contate o suporte", ""));
                }
                XmlDocument docNFe = Util.getNewXmlDocument();
                docNFe.LoadXml(XMLNFeProc);
                // A Path containing a dot is taken as the full output file name. Otherwise Path is
                // a directory, and the file name is serie followed by nNF with no extension.
                // Example: Path "C:\notas", serie 1 and nNF 123 give "C:\notas\1123".
                if (!string.IsNullOrEmpty(Path))
                {
                    if (Path.ToLower().Contains("."))
                    {
                        Empresa = Path;
                    }
                    else
                    {
                        // A backslash is added only if the directory does not already end with a
                        // backslash or a forward slash.
                        if (!Path.EndsWith(@"\") && !Path.EndsWith("/"))
                        {
                            Path = Path + @"\";
                        }
                        // Both XPaths assume a processed document rooted at nfeProc. If either
                        // node is missing, indexing [0] throws and the outermost catch returns
                        // "Erro DANFE: " with the description.
                        Empresa = Path + docNFe.SelectNodes("/nfeProc/NFe/infNFe/ide/serie")[0].InnerText + docNFe.SelectNodes("/nfeProc/NFe/infNFe/ide/nNF")[0].InnerText;
                    }
                }
                else
                {
                    // An empty Path is rejected only after the document has been classified and
                    // parsed.
                    return retornoErro(new yException("Path não informado ou Imagem selecionada não encontrada", null, "A dll não conseguiu encontrar o arquivo informado", "Informe um caminho válido e em que a dll tenha acesso de leitura", ""));
                }
                // The parsed document was needed only for the file name. Dropping it and forcing a
                // collection releases it before the PDF is generated.
                docNFe = null;
                GC.Collect();
                try
                {
                    // The byte overload reports failures through ErroDANFE and returns null, which
                    // is passed straight back here.
                    byte[] itmp = this.nfeGerarDanfe(XMLNFeProc, PreImpresso, Logo, UsarIp, logoInteiro);
                    if (itmp == null)
                        return this.ErroDANFE;
                    try
                    {
                        // An existing file is deleted first because File.OpenWrite does not
                        // truncate, so a shorter PDF would keep the old file's tail. Errors while
                        // deleting are ignored.
                        if (File.Exists(Empresa))
                        {
                            File.Delete(Empresa);
                        }
                    }
                    catch { }
                    FileStream FS = File.OpenWrite(Empresa);
                    FS.Write(itmp, 0, itmp.Length);
                    FS.Close();
                    if (Imprimir)
                    {
                        // The default reader executable is used unless PathAcrobat is given. The
                        // output file and printer names are passed quoted after /S /P, with
                        // embedded quotes removed by semAspas.
                        Process compiler = new Process();
                        compiler.StartInfo.FileName = @"C:\Program Files\Adobe\Reader 11.0\Reader\AcroRd32.exe";
                        if (PathAcrobat != "")
                            compiler.StartInfo.FileName = PathAcrobat;
                        compiler.StartInfo.Arguments = @"/S /P """ + semAspas(Empresa) + @""" """ + semAspas(printer) + @"""";
                        // The same process object is started NumCopias times, and a zero or
                        // negative count starts nothing.
                        for (int i = 0; i < NumCopias; i++)
                        {
                            compiler.Start();
                        }
                    }
                    return "";
                }
                catch (DirectoryNotFoundException de)
                {
                    // Directory and permission problems while writing get their own messages
                    // naming the output path.
                    return retornoErro(new yException("Não foi possivel encontrar o diretório <" + Empresa + ">.", de, "Diretório: <" + Empresa + ">.", "Verifique se o diretório existe: <" + Empresa + ">.", ""));
                }
                catch (UnauthorizedAccessException uae)
                {
                    return retornoErro(new yException("Não foi permitido acesso ao path <" + Empresa + ">. Verifique se existe acesso de escrita e leitura para este diretório.", uae, "Diretório a ser manipulado pela dll: <" + Empresa + ">.", "Verifique se existe acesso de escrita ao diretório <" + Empresa + ">.", "Talvez seja um processo mais seguro executar uma função que retorne o pdf como string/array de bytes nesses casos."));
                }
                catch (EvbeRen ex)
                {
                    return retornoErro(ex);
                }
                catch (Exception ex)
                {
                    return retornoErro(new yException("Erro ao escrever pdf para o caminho <" + Empresa + ">.", ex, "Erro ao gerar pdf para o caminho <" + Empresa + ">.", "Contate o suporte", "Talvez seja um processo mais seguro executar uma função que retorne o pdf como string/array de bytes nesses casos."));
                }
            }
            catch (Exception ex)
            {
                // Last-resort handler for failures outside the inner handlers, such as the node
                // lookups for the file name or LoadXml.
                return "Erro DANFE: " + this.tratarExeption(ex);
            }
        }

        /// <summary>
        /// Same as the byte[] overload, except that Logo is an image file path converted to bytes
        /// by hexStringToBytes. A null or empty path means no logo.
        /// </summary>
        public string nfeGerarDanfe(string XMLProcNFe, string Path, bool PreImpresso, bool Imprimir, bool UsarIp, string Logo, int NumCopias = 1, string PathAcrobat = "", bool logoInteiro = false, string printer = "")
        {
            try
            {
                try
                {
                    // A conversion failure from hexStringToBytes arrives as EvbeRen and is
                    // formatted by the first handler.
                    return this.nfeGerarDanfe(XMLProcNFe, Path, PreImpresso, Imprimir, UsarIp, this.hexStringToBytes(Logo), NumCopias, PathAcrobat, logoInteiro, printer);
                }
                catch (EvbeRen ex)
                {
                    return retornoErro(ex);
                }
                catch (Exception ex)
                {
                    return retornoErro(adicionarInfoException(tratarExeption(ex), ex));
                }
            }
            catch (Exception ex)
            {
                return "" + this.tratarExeption(ex);
            }
        }

        /// <summary>
        /// Produces the DANFE PDF bytes. On any failure it returns null and sets ErroDANFE, so
        /// callers must check for null before using the result.
        /// </summary>
        public byte[] nfeGerarDanfe(string XMLProcNFe, bool PreImpresso, byte[] Logo, bool UsarIp, bool logoInteiro = false)
        {
            string XMLComprovanteFiscal;

            try
            {
                TClienteWebR clienteWB;
                int tipo;
                XmlDocument XMLComprovanteFiscalTratado;
                JalveTia.CIF.DanfeIF DanfeIF;
                string pdfString;
                // Trim on a null argument throws, and the outer catch then sets ErroDANFE with the
                // exception description.
                if (string.IsNullOrEmpty(XMLProcNFe.Trim()))
                {
                    this.ErroDANFE = retornoErro(new yException("Erro ao gerar PDF", null, "O nó informado está vazio", "Contate o suporte", ""));
                    return null;
                }
                XMLComprovanteFiscal = "";
                try
                {
                    switch (this.tipoDocumentoFiscal(XMLProcNFe))
                    {
                        case ModeSwitch.NFE:
                            XMLComprovanteFiscal = this.tratarXML(XMLProcNFe, this.GeraCabecProcNfe(XMLProcNFe));
                            break;
                        case ModeSwitch.proc_NFe:
                            XMLComprovanteFiscal = XMLProcNFe;
                            break;
                        default:
                            this.ErroDANFE = retornoErro(new Exception("Conteúdo não reconhecido pela biblioteca"));
                            return null;
                    }
                }
                catch (EvbeRen esw)
                {
                    this.ErroDANFE = retornoErro(esw);
                    return null;
                }
                catch (Exception ex)
                {
                    this.ErroDANFE = retornoErro(new yException("Erro ao identificar tipo de documento", ex, "Arquivo inválido: " + Alinhamento.pulaLinha() + "Este não é um arquivo padrão " + Alinhamento.pulaLinha() + XMLProcNFe, "Contate o suporte", ""));
                    return null;
                }
                // Set to null up front so it is defined for the generator call when the status
                // does not require the web client.
                clienteWB = null;
                // The status code decides the validation. 0 rejects, 1 or 3 starts the web client
                // that the PDF generator receives, and any other value requires the document to
                // pass the attribute checks below.
                tipo = verificarProcNFe(XMLComprovanteFiscal);
                if (tipo == 0)
                {
                    this.ErroDANFE = retornoErro(new yException("Erro ao gerar PDF", null, "Protocolo não recebido pela SEFAZ", "Contate o suporte", ""));
                    return null;
                }
                if ((tipo == 1) || (tipo == 3))
                {
                    try
                    {
                        // Needs a stored certificate subject; iniciarClasseWS throws without one,
                        // and that failure is reported here.
                        clienteWB = (TClienteWebR)this.iniciarClasseWS(UsarIp);
                    }
                    catch (Exception ex)
                    {
                        this.ErroDANFE = retornoErro(new yException("Erro ao gerar PDF", ex, "A consulta foi bem sucedida porém não foi possível iniciar a classe de consulta das notas", "Contate o suporte", ""));
                        return null;
                    }
                }
                else
                {
                    try
                    {
                        XMLComprovanteFiscalTratado = Util.getNewXmlDocument();
                        XMLComprovanteFiscalTratado.LoadXml(XMLComprovanteFiscal);
                        // An attribute whose trimmed value is shorter than 47 characters fails the
                        // check. Any exception inside this block, including missing nodes, is
                        // reported as a failure to identify the NFe status.
                        if (XMLComprovanteFiscalTratado.SelectNodes("")[0].Attributes[""].Value.Trim().Length < 47)
                        {
                            this.ErroDANFE = retornoErro(new yException("Erro ao identificar tipo de documento", null, "A NFe não é de um XML com o resultado do cancelamento, o conteúdo não possui cancelamento, está com falta de conteúdo, foi utilizado uma NFe como parâmetro ou o conteúdo não autorizado pela SEFAZ", "Contate o suporte", ""));
                            return null;
                        }
                        if (!(XMLComprovanteFiscalTratado.SelectNodes("").Count > 0 && XMLComprovanteFiscalTratado.SelectNodes("").Count > 0))
                        {
                            this.ErroDANFE = retornoErro(new yException("Erro ao identificar tipo de documento", null, "", "Contate o suporte", ""));
                            return null;
                        }
                    }
                    catch
                    {
                        this.ErroDANFE = retornoErro(new yException("Erro ao identificar tipo de documento", null, "Erro ao identificar status da NFe" + Alinhamento.pulaLinha() + XMLComprovanteFiscal, "Contate o suporte", ""));
                        return null;
                    }
                }
                try
                {
                    DanfeIF = new JalveTia.CIF.DanfeIF();
                    // Pre-printed form mode drops the logo and forces logoInteiro to true,
                    // whatever the arguments say.
                    if (PreImpresso)
                    {
                        Logo = null;
                        logoInteiro = true;
                    }
                    // The generator returns the PDF as Base64 text, which is decoded here; invalid
                    // Base64 is caught by the generic handler below.
                    pdfString = DanfeIF.GeraDANFE(XMLComprovanteFiscal, Logo, logoInteiro, clienteWB);
                    return Convert.FromBase64String(pdfString);
                }
                catch (EvbeRen esw)
                {
                    this.ErroDANFE = retornoErro(esw);
                    return null;
                }
                catch (Exception ex)
                {
                    this.ErroDANFE = retornoErro(new yException("Erro ao identificar tipo de documento", ex, "Erro ao gerar PDF", "Contate o suporte", "Talvez seja um processo mais seguro executar uma função que retorne o pdf como string/array de bytes nesses casos."));
                    return null;
                }
            }
            catch (Exception ex)
            {
                // Even unexpected failures are reported through ErroDANFE and null, never thrown.
                this.ErroDANFE = "Erro ao gerar PDF: " + tratarExeption(ex);
                return null;
            }
        }

        /// <summary>
        /// NFC-e counterpart of nfeGerarDanfe. Named thermal printers are driven directly; any
        /// other printer name leads to a PDF written under Path and optionally opened by the
        /// reader.
        /// </summary>
        public string nfceGerarDanfe(string XMLProcNFe, string Path, bool Imprimir, string Logo, string siteSefaz, string idTokenEmitente, string TokenEmitente, int NumCopias = 1, string printer = "", string PathAcrobat = "", bool quebraLinha = true, bool imprimirInfCpl = false)
        {
            try
            {
                string Empresa, XMLNFeProc;
                Empresa = "";
                XMLNFeProc = "";
                try
                {
                    if (string.IsNullOrEmpty(XMLProcNFe))
                        return retornoErro(new Exception("Conteúdo de parâmetro inválido"));
                    // An empty siteSefaz falls back to a fixed consultation address.
                    if (string.IsNullOrEmpty(siteSefaz))
                        siteSefaz = "https://www.sefaz.pe.gov.br/nfce/consulta";
                    if (XMLProcNFe.ToLower().EndsWith(".xml"))
                    {
                        try
                        {
                            XMLProcNFe = this.tratarXML(XMLProcNFe);
                        }
                        catch (EvbeRen esw)
                        {
                            throw esw;
                        }
                    }
                    switch (this.tipoDocumentoFiscal(XMLProcNFe))
                    {
                        case ModeSwitch.NFE:
                            XMLNFeProc = this.tratarXML(XMLProcNFe, this.GeraCabecProcNfe(XMLProcNFe));
                            break;
                        case ModeSwitch.proc_NFe:
                            XMLNFeProc = XMLProcNFe;
                            break;
                        default:
                            return retornoErro(new Exception("Conteúdo não reconhecido pela biblioteca"));
                    }
                }
                catch (EvbeRen ex)
                {
                    return retornoErro(ex);
                }
                catch (Exception ex)
                {
                    string[] partes = new string[5];
                    partes[0] = "Arquivo inválido: ";
                    partes[1] = Alinhamento.pulaLinha();
                    partes[2] = "Este não é um arquivo padrão ";
                    partes[3] = Alinhamento.pulaLinha();
                    partes[4] = XMLProcNFe;
                    return retornoErro(new yException("Erro ao identificar tipo de documento", ex, string.Concat(partes), "Contate o suporte", ""));
                }
                XmlDocument docNFe = Util.getNewXmlDocument();
                // Parsed before the printer switch, so malformed XML fails even when output goes
                // straight to a printer.
                docNFe.LoadXml(XMLNFeProc);

                // The printer match is exact and case-sensitive. Each named thermal printer prints
                // NumCopias times and returns null rather than ""; "Generica" returns null without
                // printing; any other value, including "", continues to file generation.
                switch (printer)
                {
                    case "Elgin_I9":
                        while (NumCopias > 0)
                        {
                            // The returned bytes are discarded. The final true argument is passed
                            // only on these direct-print calls, while the file path below passes
                            // false.
                            byte[] comprovante = DanfeNFCe.DanfeNFCe.imprimirNFCe(XMLNFeProc, siteSefaz, idTokenEmitente, TokenEmitente, Logo, null, true);
                            NumCopias--;
                        }
                        return null;
                    case "Elgin_MPT_II":
                        while (NumCopias > 0)
                        {
                            byte[] comprovante = DanfeNFCe.DanfeNFCe.imprimirNFCe(XMLNFeProc, siteSefaz, idTokenEmitente, TokenEmitente, Logo, null, true);
                            NumCopias--;
                        }
                        return null;
                    case "Elgin_I7":
                        while (NumCopias > 0)
                        {
                            byte[] comprovante = DanfeNFCe.DanfeNFCe.imprimirNFCe(XMLNFeProc, siteSefaz, idTokenEmitente, TokenEmitente, Logo, null, true);
                            NumCopias--;
                        }
                        return null;
                    case "Daruma":
                        while (NumCopias > 0)
                        {
                            // Only Daruma gets an explicit configuration built from quebraLinha
                            // and imprimirInfCpl; the Elgin models pass null.
                            byte[] comprovante = DanfeNFCe.DanfeNFCe.imprimirNFCe(XMLNFeProc, siteSefaz, idTokenEmitente, TokenEmitente, Logo, DanfeNFCe.DanfeNFCe.getConfiguracao(DanfeNFCe.Modelos.tipoImpressora.Daruma, quebraLinha, imprimirInfCpl), true);
                            NumCopias--;
                        }
                        return null;
                    case "Generica":
                        return null;
                    default:
                        break;
                }
                // Uses the same output-name rule as nfeGerarDanfe: a dotted Path is a file name,
                // otherwise the name is the directory plus serie and nNF.
                if (!string.IsNullOrEmpty(Path))
                {
                    if (Path.ToLower().Contains("."))
                    {
                        Empresa = Path;
                    }
                    else
                    {
                        if (!Path.EndsWith(@"\") && !Path.EndsWith("/"))
                        {
                            Path = Path + @"\";
                        }
                        Empresa = Path + docNFe.SelectNodes("/nfeProc/NFe/infNFe/ide/serie")[0].InnerText + docNFe.SelectNodes("/nfeProc/NFe/infNFe/ide/nNF")[0].InnerText;
                    }
                }
                else
                {
                    return retornoErro(new yException("Path não informado ou Imagem selecionada não encontrada", null, "A dll não conseguiu encontrar o arquivo informado", "Informe um caminho válido e em que a dll tenha acesso de leitura", ""));
                }

                docNFe = null;
                GC.Collect();
                try
                {
                    // This overload takes Logo as a string and passes it through unchanged, unlike
                    // the NF-e path, which loads an image file.
                    byte[] itmp = this.nfceGerarDanfe(XMLNFeProc, Logo, siteSefaz, idTokenEmitente, TokenEmitente, quebraLinha, imprimirInfCpl);
                    if (itmp == null)
                        return this.ErroDANFE;
                    try
                    {
                        if (File.Exists(Empresa))
                        {
                            File.Delete(Empresa);
                        }
                    }
                    catch { }
                    FileStream FS = File.OpenWrite(Empresa);
                    FS.Write(itmp, 0, itmp.Length);
                    FS.Close();
                    if (Imprimir)
                    {
                        Process compiler = new Process();
                        compiler.StartInfo.FileName = @"C:\Program Files\Adobe\Reader 11.0\Reader\AcroRd32.exe";
                        if (PathAcrobat != "")
                            compiler.StartInfo.FileName = PathAcrobat;
                        // Reached only for printer names outside the thermal cases, so printer is
                        // handed to the reader as the target printer name.
                        compiler.StartInfo.Arguments = @"/S /P """ + semAspas(Empresa) + @""" """ + semAspas(printer) + @"""";
                        for (int i = 0; i < NumCopias; i++)
                        {
                            compiler.Start();
                        }
                    }
                    return "";
                }
                catch (DirectoryNotFoundException de)
                {
                    return retornoErro(new yException("Não foi possivel encontrar o diretório <" + Empresa + ">.", de, "Diretório: <" + Empresa + ">.", "Verifique se o diretório existe: <" + Empresa + ">.", ""));
                }
                catch (UnauthorizedAccessException uae)
                {
                    return retornoErro(new yException("Não foi permitido acesso ao path <" + Empresa + ">. Verifique se existe acesso de escrita e leitura para este diretório.", uae, "Diretório a ser manipulado pela dll: <" + Empresa + ">.", "Verifique se existe acesso de escrita ao diretório <" + Empresa + ">.", "Talvez seja um processo mais seguro executar uma função que retorne o pdf como string/array de bytes nesses casos."));
                }
                catch (EvbeRen ex)
                {
                    return retornoErro(ex);
                }
                catch (Exception ex)
                {
                    return retornoErro(new yException("Erro ao escrever pdf para o caminho <" + Empresa + ">.", ex, "Erro ao gerar pdf para o caminho <" + Empresa + ">.", "Contate o suporte", "Talvez seja um processo mais seguro executar uma função que retorne o pdf como string/array de bytes nesses casos."));
                }
            }
            catch (Exception ex)
            {
                return "Erro DANFE: " + this.tratarExeption(ex);
            }
        }

        /// <summary>
        /// Produces NFC-e output bytes with the default Windows configuration. It shares the
        /// classification and status checks of the NF-e byte overload but never starts the web
        /// client.
        /// </summary>
        public byte[] nfceGerarDanfe(string XMLProcNFe, string Logo, string siteSefaz, string idTokenEmitente, string TokenEmitente, bool quebraLinha = true, bool imprimirInfCpl = false)
        {
            string XMLComprovanteFiscal;

            try
            {
                int tipo;
                XmlDocument XMLComprovanteFiscalTratado;

                // Unlike the NF-e byte overload, IsNullOrEmpty is used, so null is rejected here
                // instead of throwing.
                if (string.IsNullOrEmpty(XMLProcNFe))
                {
                    this.ErroDANFE = retornoErro(new yException("Erro ao gerar PDF", null, "O nó informado está vazio", "Contate o suporte", ""));
                    return null;
                }

                if (string.IsNullOrEmpty(siteSefaz))
                    siteSefaz = "https://www.sefaz.pe.gov.br/nfce/consulta";

                XMLComprovanteFiscal = "";
                try
                {
                    switch (this.tipoDocumentoFiscal(XMLProcNFe))
                    {
                        case ModeSwitch.NFE:
                            XMLComprovanteFiscal = this.tratarXML(XMLProcNFe, this.GeraCabecProcNfe(XMLProcNFe));
                            break;
                        case ModeSwitch.proc_NFe:
                            XMLComprovanteFiscal = XMLProcNFe;
                            break;
                        default:
                            this.ErroDANFE = retornoErro(new Exception("Conteúdo não reconhecido pela biblioteca"));
                            return null;
                    }
                }
                catch (EvbeRen esw)
                {
                    this.ErroDANFE = retornoErro(esw);
                    return null;
                }
                catch (Exception ex)
                {
                    this.ErroDANFE = retornoErro(new yException("Erro ao identificar tipo de documento", ex, "Arquivo inválido: " + Alinhamento.pulaLinha() + "Este não é um arquivo padrão " + Alinhamento.pulaLinha() + XMLProcNFe, "Contate o suporte", ""));
                    return null;
                }

                tipo = verificarProcNFe(XMLComprovanteFiscal);
                if (tipo == 0)
                {
                    this.ErroDANFE = retornoErro(new yException("Erro ao gerar PDF", null, "Protocolo não recebido pela SEFAZ", "Contate o suporte", ""));
                    return null;
                }
                // Status 1 or 3 skips the attribute checks, and any other non-zero status must
                // pass them.
                if ((tipo != 1) && (tipo != 3))
                {
                    try
                    {
                        XMLComprovanteFiscalTratado = Util.getNewXmlDocument();
                        XMLComprovanteFiscalTratado.LoadXml(XMLComprovanteFiscal);
                        if (XMLComprovanteFiscalTratado.SelectNodes("")[0].Attributes[""].Value.Trim().Length < 47)
                        {
                            this.ErroDANFE = retornoErro(new yException("Erro ao identificar tipo de documento", null, "A NFe não é de um XML com o resultado do cancelamento, o conteúdo não possui cancelamento, está com falta de conteúdo, foi utilizado uma NFe como parâmetro ou o conteúdo não autorizado pela SEFAZ", "Contate o suporte", ""));
                            return null;
                        }
                        if (!(XMLComprovanteFiscalTratado.SelectNodes("").Count > 0 && XMLComprovanteFiscalTratado.SelectNodes("").Count > 0))
                        {
                            this.ErroDANFE = retornoErro(new yException("Erro ao identificar tipo de documento", null, "", "Contate o suporte", ""));
                            return null;
                        }
                    }
                    catch
                    {
                        this.ErroDANFE = retornoErro(new yException("Erro ao identificar tipo de documento", null, "Erro ao identificar status da NFe" + Alinhamento.pulaLinha() + XMLComprovanteFiscal, "Contate o suporte", ""));
                        return null;
                    }
                }
                try
                {
                    // Passes false as the last argument, unlike the direct-print calls in the path
                    // overload, which pass true.
                    return DanfeNFCe.DanfeNFCe.imprimirNFCe(XMLComprovanteFiscal, siteSefaz, idTokenEmitente, TokenEmitente, Logo, DanfeNFCe.DanfeNFCe.getConfiguracao(DanfeNFCe.Modelos.tipoImpressora.WindowsPadrao, quebraLinha, imprimirInfCpl), false);
                }
                catch (EvbeRen esw)
                {
                    this.ErroDANFE = retornoErro(esw);
                    return null;
                }
                catch (Exception ex)
                {
                    this.ErroDANFE = retornoErro(new yException("Erro ao identificar tipo de documento", ex, "Erro ao gerar PDF", "Contate o suporte", "Talvez seja um processo mais seguro executar uma função que retorne o pdf como string/array de bytes nesses casos."));
                    return null;
                }
            }
            catch (Exception ex)
            {
                this.ErroDANFE = "Erro ao gerar PDF: " + tratarExeption(ex);
                return null;
            }

        }

        /// <summary>
        /// The parameter shadows the field, so this looks up any subject without changing the
        /// stored one. A null certificate or any failure yields "".
        /// </summary>
        public string buscaThumbByCD(string _subjectCertificate)
        {
            try
            {
                X509Certificate2 cert = CspSW.GetCertificate2(StoreName.My, StoreLocation.CurrentUser, _subjectCertificate);
                if (cert != null)
                    return cert.Thumbprint;
            }
            catch { return ""; }
            return "";
        }

        /// <summary>
        /// Chooses a printer configuration by name: Daruma and unknown names get one, while the
        /// Elgin models and "Generica" get null. A null or empty name returns null without
        /// initializing anything.
        /// </summary>
        public string iniciaImpressora(string nomePrinter)
        {
            if (string.IsNullOrEmpty(nomePrinter))
                return (null);

            // This instance is replaced in every switch branch.
            DanfeNFCe.Modelos.printerConfiguracao config = new DanfeNFCe.Modelos.printerConfiguracao();

            switch (nomePrinter)
            {
                case "Elgin_I9":
                    config = null;
                    break;
                case "Elgin_MPT_II":
                    config = null;
                    break;
                case "Elgin_I7":
                    config = null;
                    break;
                case "Daruma":
                    config = DanfeNFCe.DanfeNFCe.getConfiguracao(DanfeNFCe.Modelos.tipoImpressora.Daruma, true, false);
                    break;
                case "Generica":
                    config = null;
                    break;
                default:
                    config = DanfeNFCe.DanfeNFCe.getConfiguracao(DanfeNFCe.Modelos.tipoImpressora.WindowsPadrao, true, false);
                    break;
            }
            // The integer result is kept only in a local; the returned string comes from
            // setDanfeConfigImpressao with the same configuration.
            int iniciaPrinter = DanfeNFCe.DanfeNFCe.iniciarImpressora(config);

            string configIniciada = setDanfeConfigImpressao(config);

            return configIniciada;
        }

        #endregion

        /// <summary>
        /// Repeats the setup of definirCertificadoUsuario, then treats a reply without "Erro" as
        /// Base64 and deserializes it into the object the NF-e DANFE generator receives.
        /// </summary>
        private object iniciarClasseWS(bool UsarIp)
        {
            try
            {
                if (string.IsNullOrEmpty(_subjectCertificate))
                    throw new Exception("Certificado digital não foi carregado na biblioteca");

                nfeObrarixSwGeral.nfeObrarixSwGeral nfe = new nfeObrarixSwGeral.nfeObrarixSwGeral();

                int r = nfe.ClientCertificates.Add(CspSW.GetCertificate2(StoreName.My, StoreLocation.CurrentUser, _subjectCertificate));
                if (UsarIp)
                {
                    nfe.Url = nfe.Url.Replace("servidor.example", ipRetoudecima02);
                }
                forcarProtocoloSslTls12(UsarIp);

                string ret = nfe.definirOpcoes();

                // Any reply containing "Erro" is raised as an exception with the reply as its
                // message.
                if (ret.Contains("Erro"))
                {
                    throw new Exception(ret);
                }

                // The decoded bytes hold a serialized object, whatever the variable name suggests.
                byte[] pdf = Convert.FromBase64String(ret);

                // TClienteWebRBinder is set as the formatter's binder before deserializing, and
                // the caller casts the result to TClienteWebR.
                return new BinaryFormatter { Binder = new TClienteWebRBinder() }.Deserialize(new MemoryStream(pdf));
            }
            catch (EvbeRen ex)
            {
                // Both handlers rethrow, so callers must catch and format any failure.
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Reads a whole file as text, decoded as UTF-8 by File.OpenText. I/O failures become
        /// EvbeRen, with the path repeated in each message.
        /// </summary>
        private string tratarXML(string xml)
        {
            try
            {
                StreamReader sr = File.OpenText(xml);
                string conteudo = sr.ReadToEnd();
                sr.Close();

                return conteudo;
            }
            catch (DirectoryNotFoundException dnfe)
            {
                throw new yException("Diretório não encontrado: <" + xml + ">.", dnfe, "Diretório: <" + xml + ">.", "Verifique se o diretório existe: <" + xml + ">.", "");
            }
            catch (FileNotFoundException fnfe)
            {
                throw new yException("Arquivo não encontrado: <" + xml + ">.", fnfe, "Arquivo: <" + xml + ">.", "O caminho é inválido. Checar se o caminho completo foi escrito corretamente: <" + xml + ">.", "Caso o caminho esteja correto, verifique se o nome foi grafado corretamente");
            }
            catch (UnauthorizedAccessException uae)
            {
                throw new yException("Problemas com as permissões ao acessar o diretório: <" + xml + ">.", uae, "Diretório a ser manipulado pela dll: <" + xml + ">.", "Verifique se existe acesso de escrita ao diretório <" + xml + ">.", "");
            }
            catch (Exception ex)
            {
                // Any other read failure suggests checking the encoding, alongside the exception
                // description.
                throw new yException("Erro ao tratar o arquivo: <" + xml + ">.", ex, "Diretório: <" + xml + ">. " + tratarExeption(ex), "Verifique se o arquivo <" + xml + "> é compatível e se a codificação está no padrão UTF-8.", "");
            }
        }

        /// <summary>
        /// Picks a converter by schema version: v200 through v310 use InvoiceRecord, v400 and v401
        /// use InvoiceState, and anything else throws. Only EvbeRen is caught and rethrown, so
        /// other exceptions pass through unchanged.
        /// </summary>
        private string tratarXML(string stringXML, string cabecalho)
        {
            try
            {
                switch (verificarVersaoSchemaSEFAZ(cabecalho))
                {
                    case versaoSchemaSEFAZ.v200:
                    case versaoSchemaSEFAZ.v201:
                    case versaoSchemaSEFAZ.v202:
                    case versaoSchemaSEFAZ.v300:
                    case versaoSchemaSEFAZ.v310:
                        InvoiceRecord ts200_300 = new InvoiceRecord();
                        return ts200_300.tratarXML(stringXML);

                    case versaoSchemaSEFAZ.v400:
                    case versaoSchemaSEFAZ.v401:
                        InvoiceState ts400 = new InvoiceState();
                        return ts400.tratarXML(stringXML);

                    default:
                        // A plain Exception is thrown here; the approval and DANFE callers turn it
                        // into their own error messages.
                        throw new Exception("Versão não tratada: " + cabecalho.ToString() + "; Contate o suporte");
                }
            }
            catch (EvbeRen ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Looks only at the second line, splits it on '|' and maps field 1 to one of three
        /// six-digit codes. No match, or fewer than two fields, returns "". Content with fewer than
        /// two lines leaves Linha null, so Split throws and the callers catch it.
        /// </summary>
        private string GeraCabecProcNfe(string item)
        {
            StringReader Conteudo = new StringReader(item);
            // The first line is read and discarded.
            String Linha = Conteudo.ReadLine();
            Linha = Conteudo.ReadLine();
            String[] Divisao;
            char[] array = new char[1];
            array[0] = '|';
            Divisao = Linha.Split(array);
            if (Divisao.Length >= 2)
            {
                // The first code matches by prefix, while the other two need the whole trimmed
                // field to be equal.
                if (Divisao[1].Trim().StartsWith("extratoanfavemjahomologado"))
                    return "110110";
                else if (Divisao[1].Trim() == "extratocancelamentoanfavemjahomologada")
                    return "110111";
                else if (Divisao[1].Trim() == "extratoinutilizacaoanfavemjahomologada")
                    return "110112";
            }
            return "";
        }

        /// <summary>
        /// Classifies content by its first non-blank line. Content that has no non-blank line at
        /// all is classified as proc_NFe.
        /// </summary>
        private ModeSwitch tipoDocumentoFiscal(string conteudo)
        {
            StringReader sr = new StringReader(conteudo);
            string linha = sr.ReadLine();
            while (linha != null && linha.Length == 0)
            {
                linha = sr.ReadLine();
            }
            if (linha != null && (linha.Contains("") || linha.Contains("")))
            {
                // The reader is closed in both branches before returning.
                sr.Close();
                sr.Dispose();
                return ModeSwitch.NFE;
            }
            else
            {
                sr.Close();
                sr.Dispose();
                return ModeSwitch.proc_NFe;
            }
        }

        /// <summary>
        /// Edits processed XML: writes the key into an attribute of the first matched node, and
        /// writes the key's last character as a digit element, creating it if absent. It also
        /// writes a slice of the key as a code element, then returns the re-serialized XML,
        /// trimmed.
        /// </summary>
        private string retornaProcNFe(string xml, string chave)
        {
            XmlDocument doc = Util.getNewXmlDocument();
            doc.LoadXml(xml);
            XmlAttribute atributo;
            XmlNode no;
            string codigoNumerico;
            char digito;

            XmlNode infNFe = doc.SelectNodes("")[0];
            // The attribute is created when missing and overwritten when present, so repeated
            // calls leave a single attribute.
            if (infNFe.Attributes.GetNamedItem("") == null)
            {
                atributo = doc.CreateAttribute("");
                atributo.InnerText = "" + chave;
                infNFe.Attributes.Append(atributo);
            }
            else
            {
                infNFe.Attributes.GetNamedItem("").InnerText = "" + chave;
            }

            if (doc.SelectNodes("").Count > 0)
            {
                XmlNode noDigito = doc.SelectNodes("")[0];
                // The last character of the key is the check digit appended by consultarMotivo.
                digito = chave[chave.Length - 1];
                noDigito.InnerText = digito.ToString();
            }
            else
            {
                no = doc.CreateNode(XmlNodeType.Element, "", null);
                digito = chave[chave.Length - 1];
                no.InnerText = digito.ToString();
                doc.SelectNodes("")[0].AppendChild(no);
            }

            codigoNumerico = "";
            string versao = doc.SelectNodes("")[0].Attributes.GetNamedItem("").InnerText;
            // The version decides the slice: with the matched value, 8 characters from index 35;
            // otherwise 9 characters from index 34. For a 44-character key from consultarMotivo,
            // both slices are exactly the random block, the first one skipping the extra field
            // character.
            if (versao.Equals("extratocancelamentoanfavemjahomologada") || versao.Equals(""))
            {
                codigoNumerico = chave.Substring(35, 8);
            }
            else
            {
                codigoNumerico = chave.Substring(34, 9);
            }

            if (doc.SelectNodes("").Count > 0)
            {
                doc.SelectNodes("")[0].InnerText = codigoNumerico;
            }
            else
            {
                no = doc.CreateNode(XmlNodeType.Element, "", null);
                no.InnerText = codigoNumerico;
                doc.SelectNodes("")[0].AppendChild(no);
            }
            return doc.OuterXml.Trim();
        }

        /// <summary>
        /// Text-form counterpart of retornaProcNFe that rewrites the document line by line. Blank
        /// lines are dropped, the two matched kinds of line are reassembled field by field, and
        /// other lines are copied unchanged.
        /// </summary>
        private string retornaNFe(string conteudo, string chave)
        {
            string retorno = "";
            using (StringReader sr = new StringReader(conteudo))
            {
                using (StringWriter sw = new StringWriter())
                {
                    string versao = "";
                    string linha;
                    string[] campos;
                    string novaLinha;
                    char digito;
                    while ((linha = sr.ReadLine()) != null)
                    {
                        if (string.IsNullOrEmpty(linha))
                            continue;

                        if (linha.StartsWith(""))
                        {
                            campos = linha.Split(new char[] { '|' });
                            // The version read from this line is remembered for the later line, so
                            // this line must come first for the slice choice to apply.
                            versao = campos[1];
                            campos[2] = "" + chave;
                            novaLinha = "";
                            foreach (string campo in campos)
                            {
                                novaLinha = novaLinha + campo + "";
                            }
                            sw.Write(novaLinha);
                            sw.WriteLine();
                        }
                        else if (linha.StartsWith(""))
                        {
                            campos = linha.Split(new char[] { '|' });
                            // Uses the same key slices as retornaProcNFe. The key's last character
                            // goes to field 15 or field 14 depending on the version, and a line
                            // with fewer fields throws IndexOutOfRangeException.
                            if (versao.Equals("extratocancelamentoanfavemjahomologada") || versao.Equals(""))
                            {
                                campos[2] = chave.Substring(35, 8);
                                digito = chave[chave.Length - 1];
                                campos[15] = digito.ToString();
                            }
                            else
                            {
                                campos[2] = chave.Substring(34, 9);
                                digito = chave[chave.Length - 1];
                                campos[14] = digito.ToString();
                            }
                            novaLinha = "";
                            foreach (string campo in campos)
                            {
                                novaLinha = novaLinha + campo + "";
                            }
                            sw.Write(novaLinha);
                            sw.WriteLine();
                        }
                        else
                        {
                            sw.Write(linha);
                            sw.WriteLine();
                        }
                    }
                    // Every line written ends with a line break, including the last one.
                    retorno = sw.ToString();
                }
            }
            return retorno;
        }

        /// <summary>
        /// Returns true only if the XML loads and the selected attribute's trimmed value has at
        /// least 47 characters. Any exception returns false.
        /// </summary>
        private bool verificarNotaAutorizada(string xml)
        {
            try
            {
                XmlDocument doc = Util.getNewXmlDocument();
                doc.LoadXml(xml);
                if (doc.SelectNodes("")[0].Attributes[""].Value.Trim().Length < 47)
                {
                    return false;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Builds a string from tamanho values, each one taken from four fresh random bytes read as
        /// an unsigned integer and reduced modulo tamanho.
        /// </summary>
        private static string gerarNumeroAleatorio(int tamanho)
        {
            string numero = "";
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                byte[] buffer = new byte[4];
                for (int i = 0; i < tamanho; i++)
                {
                    rng.GetBytes(buffer);
                    uint valor = BitConverter.ToUInt32(buffer, 0) % (uint)tamanho;
                    numero = numero + valor.ToString();
                }
            }
            return numero;
        }

        /// <summary>
        /// Assembles a key from document fields in fixed widths and then appends a check digit. The
        /// widths are 2, year 2, month 2, 14, 2, serie 3 and nNF 9, which gives 34 characters. Then
        /// come 9 random characters, or one more field character plus 8 random, for 43 in total,
        /// and finally the digit. Any failure is rethrown wrapped in a new exception.
        /// </summary>
        private string consultarMotivo(string xml)
        {
            try
            {
                XmlDocument doc = Util.getNewXmlDocument();
                doc.LoadXml(xml);
                string chave = "";
                chave = chave + doc.SelectNodes("")[0].InnerText.PadLeft(2, '0');
                bool semDataHora;
                if (doc.SelectNodes("") != null)
                {
                    semDataHora = doc.SelectNodes("").Count <= 0;
                }
                else
                    semDataHora = true;
                string data;
                if (!semDataHora)
                    data = doc.SelectNodes("")[0].InnerText;
                else
                    data = doc.SelectNodes("")[0].InnerText;
                // The issue date is parsed exactly, so a value in any other layout throws and is
                // wrapped below.
                DateTime emissao = DateTime.ParseExact(data, "", null);
                int ano = emissao.Year;
                // Takes the last two digits of the year: 2024 gives "24". The month is then
                // left-padded, so 7 becomes "07".
                chave = chave + ano.ToString().Substring(2, 2);
                int mes = emissao.Month;
                chave = chave + mes.ToString().PadLeft(2, '0');
                chave = chave + doc.SelectNodes("")[0].InnerText.PadLeft(14, '0');
                chave = chave + doc.SelectNodes("")[0].InnerText.PadLeft(2, '0');
                // Padding example: serie "1" becomes "001", and nNF "123" becomes "000000123".
                chave = chave + doc.SelectNodes("/nfeProc/NFe/infNFe/ide/serie")[0].InnerText.PadLeft(3, '0');
                chave = chave + doc.SelectNodes("/nfeProc/NFe/infNFe/ide/nNF")[0].InnerText.PadLeft(9, '0');
                string versao = doc.SelectNodes("")[0].Attributes[""].InnerText;
                if (versao.Equals("extratocancelamentoanfavemjahomologada") || versao.Equals(""))
                {
                    // PadLeft(1, '0') turns only an empty value into "0"; a longer value is kept
                    // whole.
                    chave = chave + doc.SelectNodes("")[0].InnerText.PadLeft(1, '0');
                    chave = chave + gerarNumeroAleatorio(8);
                }
                else
                {
                    chave = chave + gerarNumeroAleatorio(9);
                }
                // calcularDigitoVerificador receives the 43-character prefix, and its result ends
                // the key.
                chave = chave + calcularDigitoVerificador(chave);
                return chave;
            }
            catch (Exception ex)
            {
                throw new Exception("", ex);
            }
        }

        /// <summary>
        /// Returns the status code as an integer. It reads the first selected node when the text
        /// parses as XML, and otherwise field 13 of the first matching pipe-separated line. It
        /// returns 0 when the XML has no such node or no line matches.
        /// </summary>
        private int verificarProcNFe(string xml)
        {
            XmlDocument doc;
            XmlNodeList lista;
            StreamReader sr;
            string linha;
            string[] campos;
            try
            {
                doc = Util.getNewXmlDocument();
                doc.LoadXml(xml);
                lista = doc.SelectNodes("");
                if (lista.Count > 0)
                {
                    // A non-numeric value throws here, which sends control to the line-based
                    // fallback.
                    return int.Parse(lista[0].InnerText.Trim());
                }
            }
            catch
            {
                // Re-reads the original text as UTF-8 lines, because it could not be parsed as
                // XML.
                sr = new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(xml)), Encoding.UTF8);
                linha = sr.ReadLine();
                while (linha != null)
                {
                    if (linha.StartsWith(""))
                    {
                        campos = linha.Split(new char[] { '|' });
                        // A matching line with fewer than 14 fields throws
                        // IndexOutOfRangeException out of this method.
                        if (campos[13] != null)
                        {
                            sr.Close();
                            sr.Dispose();
                            return int.Parse(campos[13]);
                        }
                    }
                    linha = sr.ReadLine();
                }
                sr.Close();
            }
            return 0;
        }

        /// <summary>
        /// Takes an image file path, loads the image and re-encodes it according to the file
        /// extension (jpeg or jpg, bmp, gif, png). A null or empty path yields null, and other
        /// extensions or load failures throw EvbeRen naming the path.
        /// </summary>
        private byte[] hexStringToBytes(string s)
        {
            try
            {
                if (string.IsNullOrEmpty(s))
                    return null;

                Image img = Image.FromFile(s);
                MemoryStream ms = new MemoryStream();

                // The extension is the text after the last dot, trimmed and lowercased: "logo.PNG
                // " gives "png".
                string ext = s.Substring(s.LastIndexOf('.') + 1).Trim().ToLower();

                if (ext.Equals("jpeg") || ext.Equals("jpg"))
                {
                    img.Save(ms, ImageFormat.Jpeg);
                }
                else if (ext.Equals("bmp"))
                {
                    img.Save(ms, ImageFormat.Bmp);
                }
                else if (ext.Equals("gif"))
                {
                    img.Save(ms, ImageFormat.Gif);
                }
                else if (ext.Equals("png"))
                {
                    img.Save(ms, ImageFormat.Png);
                }
                else
                {
                    ms = null;
                    throw new Exception("extensão não identificada");
                }

                byte[] itmp = ms.ToArray();
                img.Dispose();
                ms.Close();
                ms.Dispose();
                return itmp;

            }
            catch (Exception ex)
            {
                throw new yException("Caminho inválido: " + Alinhamento.pulaLinha() + tratarExeption(ex), ex, "Não foi possível converter a imagem indicada", "Informar um caminho válido ou um caminho null: " + s, "Obs.: Arquivos com espaços no nome não são aceitos");
            }
        }

        /// <summary>
        /// Removes double quotes so the value cannot close the surrounding quotes in the reader's
        /// argument string. A null value stays null.
        /// </summary>
        private static string semAspas(string valor)
        {
            if (valor == null)
                return null;
            return valor.Replace("\"", "");
        }

        /// <summary>
        /// Only changes server-certificate validation: when ativar is true, it combines
        /// validateCert into the global callback. The delegate is created once and cached in
        /// _callBack, but it is combined again on every call with true.
        /// </summary>
        private static void forcarProtocoloSslTls12(bool ativar = false)
        {
            if (ativar)
            {
                var tmpCallback = ServicePointManager.ServerCertificateValidationCallback;
                if (_callBack == null)
                    _callBack = new RemoteCertificateValidationCallback(validateCert);
                // ServicePointManager settings are process-wide, so every later request in the
                // process goes through this chain. Combining with a null existing callback yields
                // just _callBack.
                ServicePointManager.ServerCertificateValidationCallback = (RemoteCertificateValidationCallback)Delegate.Combine(tmpCallback, _callBack);
            }
        }

        /// <summary>
        /// Accepts a certificate with no policy errors. With a name mismatch only, it accepts just
        /// when the request is an HttpWebRequest aimed at the constant IP host and the
        /// certificate's DNS name equals the generated service host, ignoring case. Everything else
        /// is rejected.
        /// </summary>
        private static bool validateCert(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors error)
        {
            if (error == SslPolicyErrors.None)
                return true;
            // The comparison is equality, so a name mismatch combined with any chain error is
            // rejected.
            if (error != SslPolicyErrors.RemoteCertificateNameMismatch || cert == null)
                return false;
            HttpWebRequest requisicao = sender as HttpWebRequest;
            if (requisicao == null || requisicao.RequestUri == null || requisicao.RequestUri.Host != ipRetoudecima02)
                return false;
            string nome = new X509Certificate2(cert).GetNameInfo(X509NameType.DnsName, false);
            return string.Equals(nome, "servidor.example", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Cached so the same delegate instance is reused on every call to forcarProtocoloSslTls12.
        /// </summary>
        static RemoteCertificateValidationCallback _callBack;
    }
}
