/*
 * Runs the four document libraries (GalmeVel, EnotaRMDFeLibrary, ObrarixRCTeLibrary,
 * ObrarixRSLibrary) end to end against a local SOAP service on loopback, using a short-lived
 * self-signed certificate placed in the current user's store. SefazLocal is an xUnit class
 * fixture. It starts the server, rewrites every URL setting of the GalmeVel assembly to point at
 * it and installs the certificate. One instance serves all tests in GalmeVelTests, so the service
 * keeps state between them. Tests build requests on fresh access keys from a shared counter and
 * authorize a note first where a job needs one. They then compare the last cStat of each reply,
 * and the printout tests write PDFs to temp folders and read the log the print script leaves.
 */
using System;
using System.Configuration;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using GalmeVel;
using Modelos;
using QuaneVia;
using X509CertificateBuilder = Mono.Security.X509.X509CertificateBuilder;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The replacement service (stubs/SefazServer) on a free loopback port, the 006 proxies pointed at
    /// it through their URL settings, and a self-signed certificate in CurrentUser/My.
    /// </summary>
    public sealed class SefazLocal : IDisposable
    {
        /// <summary>
        /// The GUID makes this name unique for each run. The part before ':' is what tests pass to
        /// definirCertificadoUsuario and buscaThumbByCD, while the certificate's CN carries the
        /// whole string.
        /// </summary>
        public readonly string Nome = "EMPRESA GALMEVEL " + Guid.NewGuid().ToString("N") + ":12345678000195";
        public readonly X509Certificate2 Certificado;
        readonly SefazServer.Servidor servidor;

        public SefazLocal()
        {
            // Binding to port 0 lets the OS pick a free loopback port. The listener is stopped
            // right away so that SefazServer.Servidor can bind the same number.
            TcpListener livre = new TcpListener(IPAddress.Loopback, 0);
            livre.Start();
            int porta = ((IPEndPoint)livre.LocalEndpoint).Port;
            livre.Stop();
            servidor = new SefazServer.Servidor(porta);
            servidor.Iniciar();
            // Reaches the GalmeVel assembly's Settings.Default through reflection and overwrites
            // every setting in memory, for this process only.
            SettingsBase urls = (SettingsBase)typeof(GalmeVel.GalmeVel).Assembly.GetType("GalmeVel.Properties.Settings").GetProperty("Default").GetValue(null);
            foreach (SettingsProperty p in urls.Properties)
                urls[p.Name] = "http://127.0.0.1:" + porta + "/" + p.Name.Split('_')[1] + ".asmx";

            // The same RSA key is both the subject key and the signing key, so issuer equals
            // subject and the certificate is self-signed. It is valid from a day before now to a
            // day after.
            RSA rsa = new RSACryptoServiceProvider(1024);
            X509CertificateBuilder builder = new X509CertificateBuilder(3)
            {
                SerialNumber = new byte[] { 6, 0, 6 }, IssuerName = "CN=" + Nome, SubjectName = "CN=" + Nome,
                NotBefore = DateTime.Now.AddDays(-1), NotAfter = DateTime.Now.AddDays(1), SubjectPublicKey = rsa, Hash = "SHA256"
            };
            // The Thumbprint of this certificate is what the tests pass to the MDF-e, CT-e and
            // NFS-e libraries.
            Certificado = new X509Certificate2(builder.Sign(rsa));
            // Adds the certificate to CurrentUser/My, the same store that Dispose removes it from.
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Add(Certificado);
            store.Close();
        }

        /// <summary>
        /// xUnit calls this once, after the last test of the class. It removes the certificate
        /// first and then stops the server.
        /// </summary>
        public void Dispose()
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Remove(Certificado);
            store.Close();
            servidor.Dispose();
        }
    }

    /// <summary>
    /// xUnit hands every test in this class the same SefazLocal. Authorizations, cancellations and
    /// inutilizações therefore stay recorded on the server across tests, which is why each test
    /// works on newly made keys.
    /// </summary>
    public class GalmeVelTests : IClassFixture<SefazLocal>
    {
        /// <summary>
        /// A status request in the NF-e namespace, sent unchanged through all four libraries.
        /// </summary>
        const string Status = "<consStatServ versao=\"4.00\" xmlns=\"http://www.portalfiscal.inf.br/nfe\"><tpAmb>2</tpAmb><cUF>26</cUF><xServ>STATUS</xServ></consStatServ>";
        readonly SefazLocal sefaz;

        public GalmeVelTests(SefazLocal sefaz)
        {
            this.sefaz = sefaz;
        }

        /// <summary>Each library selects the certificate, gets the client profile and reaches the status service.</summary>
        [Fact]
        public void CadaBibliotecaDefineCertificadoEConsultaStatus()
        {
            GalmeVel.GalmeVel nfe = new GalmeVel.GalmeVel();
            EnotaRMDFeLibrary mdfe = new EnotaRMDFeLibrary();
            ObrarixRCTeLibrary cte = new ObrarixRCTeLibrary();
            ObrarixRSLibrary nfse = new ObrarixRSLibrary();
            string[] perfis =
            {
                nfe.definirCertificadoUsuario(sefaz.Nome.Split(':')[0], false),
                mdfe.definirCertificadoUsuario(sefaz.Certificado.Thumbprint, false),
                cte.definirCertificadoUsuario(sefaz.Certificado.Thumbprint, false),
                nfse.definirCertificadoUsuario(sefaz.Certificado.Thumbprint, false)
            };
            foreach (string perfil in perfis)
                Assert.IsType<TClienteWebR>(SerializacaoBinario.Deserializa(Convert.FromBase64String(perfil)));
            foreach (string resposta in new[] { nfe.consultaStatusServico(Status, false), mdfe.consultaStatusServico(Status, false), cte.consultaStatusServico(Status, false), nfse.consultaStatusServico(Status, false) })
                Assert.Contains("<cStat>107</cStat><xMotivo>Serviço em Operação</xMotivo>", resposta);
        }

        /// <summary>With no certificate selected a call ends in the library's own error text, not in the service.</summary>
        [Fact]
        public void SemCertificadoDevolveErroDaBiblioteca()
        {
            // Fresh instances with no definirCertificadoUsuario call. Every status query is
            // expected to return text starting with <Erro> rather than a service reply.
            foreach (string resposta in new[] { new GalmeVel.GalmeVel().consultaStatusServico(Status, false), new EnotaRMDFeLibrary().consultaStatusServico(Status, false),
                new ObrarixRCTeLibrary().consultaStatusServico(Status, false), new ObrarixRSLibrary().consultaStatusServico(Status, false) })
                Assert.StartsWith("<Erro>", resposta);
            // nfeCancelar returns its error as text, which getEvbeRenMensagem parses back into an
            // exception. cteAprovar instead throws EvbeRen directly.
            Assert.Equal("Certificado digital não foi carregado na biblioteca", Geral.getEvbeRenMensagem(new GalmeVel.GalmeVel().nfeCancelar("<x/>", "string", false)).Message);
            Assert.Throws<EvbeRen>(() => new ObrarixRCTeLibrary().cteAprovar("<x/>", "conteudo", false));
        }
    
        #region Jobs of the four libraries against the replacement service

        const string NS = " xmlns=\"http://www.portalfiscal.inf.br/nfe\"";
        /// <summary>
        /// An event envelope split around tpEvento. The {0} placeholder takes the key through
        /// string.Format, so Evento + event code + FimEvento gives a complete request.
        /// </summary>
        const string Evento = "<envEvento versao=\"1.00\"" + NS + "><idLote>1</idLote><evento versao=\"1.00\"><infEvento><cOrgao>26</cOrgao><tpAmb>2</tpAmb><chNFe>{0}</chNFe><tpEvento>";
        const string FimEvento = "</tpEvento><nSeqEvento>1</nSeqEvento><detEvento/></infEvento></evento></envEvento>";
        const string Cancelamento = Evento + "110111" + FimEvento;
        const string Cadastro = "<ConsCad versao=\"2.00\"" + NS + "><infCons><xServ>CONS-CAD</xServ><UF>PR</UF><CNPJ>12345678000195</CNPJ></infCons></ConsCad>";
        /// <summary>
        /// A counter shared by every test, so the first key made uses number 1001. The increment is
        /// interlocked, so numbers stay distinct even under parallel calls.
        /// </summary>
        static int numero = 1000;

        /// <summary>A new access key (valid check digit) and its number.</summary>
        static string Chave(string cUF, string mod, out int n)
        {
            n = System.Threading.Interlocked.Increment(ref numero);
            // Builds 43 digits: cUF (2), "2612" (4), the fixed CNPJ (14), mod (2), "001" (3), n
            // padded to 9 digits, "1", then n padded to 8 digits. For n = 1001 the two padded
            // parts are 000001001 and 00001001.
            string k = cUF + "2612" + "12345678000195" + mod + "001" + n.ToString("D9") + "1" + n.ToString("D8");
            int soma = 0, peso = 2;
            // Modulus-11 sum: weights 2, 3, … 9, then back to 2, are applied from the rightmost
            // digit (index 42) leftwards and the products are added up.
            for (int i = 42; i >= 0; i--) { soma += (k[i] - '0') * peso; peso = peso == 9 ? 2 : peso + 1; }
            // A remainder of 0 or 1 gives check digit 0; otherwise the digit is 11 minus the
            // remainder. For example, a sum of 250 gives 250 % 11 = 8, so the digit is 3. The
            // returned key has 44 digits.
            return k + (soma % 11 < 2 ? 0 : 11 - soma % 11);
        }

        /// <summary>
        /// A minimal CT-e whose Id is "CTe" + key and whose nCT is n, matching the number inside
        /// the key.
        /// </summary>
        static string Cte(string chave, int n) => "<CTe xmlns=\"http://www.portalfiscal.inf.br/cte\"><infCte versao=\"2.00\" Id=\"CTe" + chave + "\"><ide><cUF>41</cUF><nCT>" + n + "</nCT><tpAmb>2</tpAmb></ide><emit><CNPJ>12345678000195</CNPJ><xNome>TRANSPORTADORA</xNome></emit></infCte></CTe>";
        static string EventoCte(string chave, string tpEvento) => "<eventoCTe versao=\"2.00\" xmlns=\"http://www.portalfiscal.inf.br/cte\"><infEvento><cOrgao>41</cOrgao><tpAmb>2</tpAmb><chCTe>" + chave + "</chCTe><tpEvento>" + tpEvento + "</tpEvento><nSeqEvento>1</nSeqEvento></infEvento></eventoCTe>";
        /// <summary>
        /// An inutilização request for the single number n (Ini and Fin are both n). raiz, ns, mod
        /// and campo choose the family; for example, campo "nNF" yields nNFIni/nNFFin.
        /// </summary>
        static string Inutilizacao(string raiz, string ns, string mod, string campo, int n) => "<" + raiz + " versao=\"2.00\" xmlns=\"http://www.portalfiscal.inf.br/" + ns + "\"><infInut><tpAmb>2</tpAmb><cUF>41</cUF><ano>26</ano><CNPJ>12345678000195</CNPJ><mod>" + mod + "</mod><serie>1</serie><" + campo + "Ini>" + n + "</" + campo + "Ini><" + campo + "Fin>" + n + "</" + campo + "Fin></infInut></" + raiz + ">";

        /// <summary>An NF-e (55) or NFC-e (65) authorized by the service (nfeAprovar stops at the hidden strings, so its proxy is called).</summary>
        static string NotaAutorizada(string mod)
        {
            int n;
            string chave = Chave("26", mod, out n);
            // A minimal note whose Id carries the fresh key and whose emitter CNPJ is the one
            // built into the key.
            string nota = "<NFe" + NS + "><infNFe versao=\"3.10\" Id=\"NFe" + chave + "\"><ide><cUF>26</cUF><nNF>" + n + "</nNF><mod>" + mod + "</mod><tpAmb>2</tpAmb></ide><emit><CNPJ>12345678000195</CNPJ><xNome>EMPRESA TESTE LTDA</xNome><IE>0321418540</IE></emit><dest><CNPJ>11222333000181</CNPJ></dest></infNFe></NFe>";
            // Model "55" goes to the NF-e emission proxy and any other value to the NFC-e one. The
            // test fails here unless the reply holds cStat 100 for the note.
            Assert.Contains("<cStat>100</cStat>", mod == "55" ? new GalmeVel.nfeObrarixSwEmissao.nfeObrarixSwEmissao().consultaProtocolo(nota) : new GalmeVel.nfceObrarixSwEmissao.nfceObrarixSwEmissao().consultaProtocolo(nota));
            return chave;
        }

        /// <summary>
        /// A fresh GalmeVel with the fixture certificate selected by name, so every job starts from
        /// a library that holds a certificate.
        /// </summary>
        GalmeVel.GalmeVel NFe()
        {
            GalmeVel.GalmeVel nfe = new GalmeVel.GalmeVel();
            nfe.definirCertificadoUsuario(sefaz.Nome.Split(':')[0], false);
            return nfe;
        }

        /// <summary>
        /// Returns the value of the last &lt;cStat&gt; in a reply. The negative lookahead rejects
        /// any match followed by another &lt;cStat&gt; on the same line, since . does not cross
        /// newlines. A reply with no cStat gives "".
        /// </summary>
        static string CStat(string resposta) => System.Text.RegularExpressions.Regex.Match(resposta, "<cStat>(\\d+)</cStat>(?!.*<cStat>)").Groups[1].Value;

        /// <summary>GalmeVel's jobs on an authorized note send the document given and return the service's reply.</summary>
        [Theory]
        [InlineData("nfeCancelar", "55", Cancelamento, "135")]
        [InlineData("nfceCancelar", "65", Cancelamento, "135")]
        [InlineData("nfeCC", "55", Evento + "110110" + FimEvento, "135")]
        [InlineData("nfeMD", "55", Evento + "210200" + FimEvento, "135")]
        [InlineData("consultaSituacao", "55", "<consSitNFe versao=\"3.10\"" + NS + "><tpAmb>2</tpAmb><xServ>CONSULTAR</xServ><chNFe>{0}</chNFe></consSitNFe>", "100")]
        [InlineData("nfeConsultaDest", "55", "<consNFeDest versao=\"1.01\"" + NS + "><tpAmb>2</tpAmb><CNPJ>11222333000181</CNPJ></consNFeDest>", "138")]
        [InlineData("nfeDownloadNFe", "55", "<downloadNFe versao=\"1.00\"" + NS + "><tpAmb>2</tpAmb><CNPJ>11222333000181</CNPJ><chNFe>{0}</chNFe></downloadNFe>", "140")]
        public void NFeJobsDevolvemRespostaDoServico(string job, string mod, string pedido, string cStat)
        {
            // Authorizes a new note first, so the job acts on a key the service already knows.
            string chave = NotaAutorizada(mod);
            // Calls the GalmeVel method named by job through reflection, with the request, origin
            // "string" and false. string.Format puts the key at {0} and leaves requests without a
            // placeholder, such as nfeConsultaDest, unchanged.
            string resposta = (string)typeof(GalmeVel.GalmeVel).GetMethod(job).Invoke(NFe(), new object[] { string.Format(pedido, chave), "string", false });
            Assert.Contains("<cStat>" + cStat + "</cStat>", resposta);
            // The key must come back in every reply, including nfeConsultaDest, whose request
            // never names it.
            Assert.Contains(chave, resposta);
        }

        /// <summary>Refusals and the other NF-e branches: a second cancel, an unknown key, the old cancNFe layout, a file as Origem, inutilização.</summary>
        [Fact]
        public void NFeCancelamentoRecusasEInutilizacao()
        {
            GalmeVel.GalmeVel nfe = NFe();
            string chave = NotaAutorizada("55");
            // The request is written to a temp file and passed with origin "file", so the first
            // argument is read as a path.
            string arquivo = System.IO.Path.GetTempFileName();
            System.IO.File.WriteAllText(arquivo, string.Format(Cancelamento, chave));
            Assert.Equal("135", CStat(nfe.nfeCancelar(arquivo, "file", false)));
            // The identical cancellation sent again is answered with a different status than the
            // first one.
            Assert.Equal("573", CStat(nfe.nfeCancelar(arquivo, "file", false)));
            System.IO.File.Delete(arquivo);
            int n;
            // This key is made but never authorized.
            Assert.Equal("217", CStat(nfe.nfeCancelar(string.Format(Cancelamento, Chave("26", "55", out n)), "string", false)));
            // Keeps the 43 body digits and replaces the check digit: 0 becomes 1 and anything else
            // becomes 0. The key then no longer checks out.
            Assert.Equal("236", CStat(nfe.nfeCancelar(string.Format(Cancelamento, chave.Substring(0, 43) + (chave[43] == '0' ? '1' : '0')), "string", false)));
            // The old cancNFe layout, applied to a newly authorized note. The first call is
            // accepted and the repeat is refused.
            string antigo = "<cancNFe versao=\"2.00\"" + NS + "><infCanc><tpAmb>2</tpAmb><xServ>CANCELAR</xServ><chNFe>" + NotaAutorizada("55") + "</chNFe></infCanc></cancNFe>";
            Assert.Equal("101", CStat(nfe.nfeCancelar(antigo, "string", false)));
            Assert.Equal("218", CStat(nfe.nfeCancelar(antigo, "string", false)));
            // Empty content and a path that does not exist both end in library error text.
            Assert.StartsWith("<Erro>", nfe.nfeCancelar("", "string", false));
            Assert.StartsWith("<Erro>", nfe.nfeCancelar("/nao/existe.xml", "file", false));
            // Reserves a fresh number n that no note uses, so the inutilizações below cover an
            // unused number. The same n serves both models because their mod differs.
            Chave("26", "55", out n);
            foreach (string job in new[] { "nfeInutilizar", "nfceInutilizar" })
            {
                string pedido = Inutilizacao("inutNFe", "nfe", job == "nfeInutilizar" ? "55" : "65", "nNF", n);
                Assert.Equal("102", CStat((string)typeof(GalmeVel.GalmeVel).GetMethod(job).Invoke(nfe, new object[] { pedido, "string", false })));
                // Repeating the exact request is refused, so the service records each inutilized
                // range.
                Assert.Equal("256", CStat((string)typeof(GalmeVel.GalmeVel).GetMethod(job).Invoke(nfe, new object[] { pedido, "string", false })));
            }
        }

        /// <summary>Cadastro through each library: the service knows the emitters of what it authorized.</summary>
        [Fact]
        public void ConsultaCadastro()
        {
            // Authorizing a note makes the emitter's CNPJ known to the service, which the cadastro
            // query then looks up.
            NotaAutorizada("55");
            EnotaRMDFeLibrary mdfe = new EnotaRMDFeLibrary();
            mdfe.definirCertificadoUsuario(sefaz.Certificado.Thumbprint, false);
            ObrarixRCTeLibrary cte = new ObrarixRCTeLibrary();
            cte.definirCertificadoUsuario(sefaz.Certificado.Thumbprint, false);
            ObrarixRSLibrary nfse = new ObrarixRSLibrary();
            nfse.definirCertificadoUsuario(sefaz.Certificado.Thumbprint, false);
            // Sends the same cadastro request through each of the four libraries; all are expected
            // to get the same status.
            foreach (string resposta in new[] { NFe().consultaCadastro(Cadastro, false), mdfe.consultaCadastro(Cadastro, false), cte.consultaCadastro(Cadastro, false), nfse.consultaCadastro(Cadastro, false) })
                Assert.Equal("111", CStat(resposta));
            // A CNPJ the service has never seen.
            Assert.Equal("259", CStat(NFe().consultaCadastro(Cadastro.Replace("12345678000195", "99888777000166"), false)));
        }

        /// <summary>CT-e: approve (twice: duplicate), CC-e, cancel by event (twice) and by cancCTe, inutilização.</summary>
        [Fact]
        public void CTeJobs()
        {
            ObrarixRCTeLibrary cte = new ObrarixRCTeLibrary();
            cte.definirCertificadoUsuario(sefaz.Certificado.Thumbprint, false);
            int n;
            string chave = Chave("41", "57", out n);
            Assert.Equal("100", CStat(cte.cteAprovar(Cte(chave, n), "conteudo", false)));
            // A second approval with the same key and number gets a different status than the
            // first.
            Assert.Equal("204", CStat(cte.cteAprovar(Cte(chave, n), "conteudo", false)));
            Assert.Equal("135", CStat(cte.cteCC(EventoCte(chave, "110110"), "conteudo", false)));
            Assert.Equal("135", CStat(cte.cteCancelar(EventoCte(chave, "110111"), "conteudo", false)));
            // Cancelling the already cancelled key again is refused.
            Assert.Equal("573", CStat(cte.cteCancelar(EventoCte(chave, "110111"), "conteudo", false)));
            string outra = Chave("41", "57", out n);
            // The cancCTe layout for a key not yet approved is refused.
            Assert.Equal("217", CStat(cte.cteCancelar("<cancCTe versao=\"1.04\" xmlns=\"http://www.portalfiscal.inf.br/cte\"><infCanc><chCTe>" + outra + "</chCTe></infCanc></cancCTe>", "conteudo", false)));
            // Approved without checking the reply, only so that the same cancCTe request below
            // applies to a known CT-e.
            cte.cteAprovar(Cte(outra, n), "conteudo", false);
            Assert.Contains("<cStat>101</cStat>", cte.cteCancelar("<cancCTe versao=\"1.04\" xmlns=\"http://www.portalfiscal.inf.br/cte\"><infCanc><chCTe>" + outra + "</chCTe></infCanc></cancCTe>", "conteudo", false));
            // n + 1 has no approved CT-e, while n belongs to the one just approved. Only the first
            // inutilização is expected to pass.
            Assert.Equal("102", CStat(cte.cteInutilizar(Inutilizacao("inutCTe", "cte", "57", "nCT", n + 1), "conteudo", false)));
            Assert.Equal("241", CStat(cte.cteInutilizar(Inutilizacao("inutCTe", "cte", "57", "nCT", n), "conteudo", false)));
            // Unclosed XML still gets a reply carrying cStat 243. Empty content and the unknown
            // origin "outra" return error text instead.
            Assert.Contains("<cStat>243</cStat>", cte.cteCC("<eventoCTe>", "conteudo", false));
            Assert.StartsWith("<Erro>", cte.cteCC("", "conteudo", false));
            Assert.StartsWith("<Erro>", cte.cteCC("x", "outra", false));
        }

        /// <summary>MDF-e: approve, cancel (twice); consultar never calls a service.</summary>
        [Fact]
        public void MDFeJobs()
        {
            EnotaRMDFeLibrary mdfe = new EnotaRMDFeLibrary();
            mdfe.definirCertificadoUsuario(sefaz.Certificado.Thumbprint, false);
            int n;
            string chave = Chave("41", "58", out n);
            const string ns = " xmlns=\"http://www.portalfiscal.inf.br/mdfe\"";
            // A model 58 key, approved first so that the cancellation event below refers to a
            // known MDF-e.
            Assert.Equal("100", CStat(mdfe.MDFeAprovar("<MDFe" + ns + "><infMDFe versao=\"1.00\" Id=\"MDFe" + chave + "\"><ide><cUF>41</cUF><nMDF>" + n + "</nMDF></ide></infMDFe></MDFe>", "conteudo", false)));
            string cancelamento = "<eventoMDFe versao=\"1.00\"" + ns + "><infEvento><tpAmb>2</tpAmb><chMDFe>" + chave + "</chMDFe><tpEvento>110111</tpEvento><nSeqEvento>1</nSeqEvento></infEvento></eventoMDFe>";
            Assert.Equal("135", CStat(mdfe.MDFeCancelar(cancelamento, "conteudo", false)));
            Assert.Equal("573", CStat(mdfe.MDFeCancelar(cancelamento, "conteudo", false)));
            // The origin value "outra" is refused and returns error text.
            Assert.StartsWith("<Erro>", mdfe.MDFeCancelar(cancelamento, "outra", false));
        }

        /// <summary>NFS-e: cancel reaches the service (a number it never issued is refused); approve and query stop at the operation names, which are hidden strings.</summary>
        [Fact]
        public void NFSeJobs()
        {
            ObrarixRSLibrary nfse = new ObrarixRSLibrary();
            nfse.definirCertificadoUsuario(sefaz.Certificado.Thumbprint, false);
            // Cancellation for number 77, which this service never issued.
            string pedido = "<CancelarNfseEnvio><Pedido><InfPedidoCancelamento><IdentificacaoNfse><Numero>77</Numero></IdentificacaoNfse><CodigoCancelamento>1</CodigoCancelamento></InfPedidoCancelamento></Pedido></CancelarNfseEnvio>";
            Assert.Contains("<Codigo>E78</Codigo>", nfse.nfseCancelar(pedido, "conteudo", false));
            // nfseAprovar and nfseConsultar return error text whose parsed message is the
            // service's complaint about the operation name. Only the cancellation is checked
            // against a real reply.
            Assert.Contains("Web Service method name is not valid", Geral.getEvbeRenMensagem(nfse.nfseAprovar("<EnviarLoteRpsEnvio/>", "conteudo", false)).Message);
            Assert.Contains("Web Service method name is not valid", Geral.getEvbeRenMensagem(nfse.nfseConsultar("<ConsultarNfseEnvio/>", "conteudo", false)).Message);
            Assert.StartsWith("<Erro>", nfse.nfseCancelar("", "conteudo", false));
        }

        #endregion

        #region Printouts

        /// <summary>
        /// Combines caminho with the folder four levels above the AppDomain base directory and
        /// normalizes the result. Example files and the print script are located this way from the
        /// test binaries.
        /// </summary>
        static string Repo(string caminho) => System.IO.Path.GetFullPath(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../..", caminho));

        /// <summary>The lines the print stand-in (stubs/PrintTo) recorded, once its process has run.</summary>
        static string Impresso(string log)
        {
            // Waits up to 50 × 100 ms (about 5 s) for the print script's log to appear. If it
            // never does, ReadAllText throws and the test fails.
            for (int i = 0; i < 50 && !System.IO.File.Exists(log); i++) System.Threading.Thread.Sleep(100);
            return System.IO.File.ReadAllText(log);
        }

        static string Pasta()
        {
            // Creates a new temp folder on each call, so no two tests share output files.
            string pasta = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "galmevel" + Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(pasta);
            // PRINTTO_LOG is set for the whole process, and child processes started later inherit
            // it. This is how the print script knows to write its log into this folder, so a test
            // must call Pasta before printing.
            Environment.SetEnvironmentVariable("PRINTTO_LOG", System.IO.Path.Combine(pasta, "printto.txt"));
            // The trailing slash lets callers append file names directly.
            return pasta + "/";
        }

        /// <summary>DACTE (002) and DAMDFE (003) through the libraries: to a path (and printed), to bytes; empty content and path are refused.</summary>
        [Fact]
        public void DacteEDamdfe()
        {
            string pasta = Pasta();
            ObrarixRCTeLibrary cte = new ObrarixRCTeLibrary();
            cte.definirCertificadoUsuario(sefaz.Certificado.Thumbprint, false);
            // An empty string means success. The trailing arguments ask for one copy through the
            // print script on printer "Impressora 1".
            Assert.Equal("", cte.cteGerarDacte(Repo("examples/data/cteProc_200.xml"), pasta, false, true, (byte[])null, false, 1, Repo("stubs/PrintTo/printto.sh"), false, "Impressora 1"));
            // The PDF name the library derives from the example document when only a folder is
            // given.
            string pdf = System.IO.Path.Combine(pasta, "DACTE_11222333000181123.pdf");
            Assert.Contains("TRANSPORTADORA EXEMPLO LTDA", DacteTests.Texto(Convert.ToBase64String(System.IO.File.ReadAllBytes(pdf))));
            // The log line lists, in order, the arguments the library handed to the print script,
            // each in brackets, followed by a newline.
            Assert.Equal("[/t][" + pdf + "][Impressora 1][/s]\n", Impresso(System.IO.Path.Combine(pasta, "printto.txt")));
            // This overload takes content and returns PDF bytes. They are Base64-encoded for
            // DacteTests.Texto, which extracts the text to search.
            Assert.Contains("TRANSPORTADORA EXEMPLO LTDA", DacteTests.Texto(Convert.ToBase64String(cte.cteGerarDacte(System.IO.File.ReadAllText(Repo("examples/data/cteProc_200.xml")), false, null, false))));
            // Empty content is refused, and on the next line an empty output path is refused too.
            Assert.StartsWith("<Erro>", cte.cteGerarDacte("", pasta, false, false, (byte[])null, false));
            Assert.StartsWith("<Erro>", cte.cteGerarDacte(Repo("examples/data/cteProc_200.xml"), "", false, false, (byte[])null, false));

            EnotaRMDFeLibrary mdfe = new EnotaRMDFeLibrary();
            mdfe.definirCertificadoUsuario(sefaz.Certificado.Thumbprint, false);
            Assert.Equal("", mdfe.MDFeGerarDaMDFe(Repo("examples/data/mdfeProc_100.xml"), pasta, false, false, (byte[])null, false));
            Assert.True(System.IO.File.Exists(System.IO.Path.Combine(pasta, "Def-145.pdf")));
            // Deletes the previous log so that Impresso waits for the one the next print writes.
            System.IO.File.Delete(System.IO.Path.Combine(pasta, "printto.txt"));
            Assert.Equal("", mdfe.MDFeGerarDaMDFe(Repo("examples/data/mdfeProc_100.xml"), pasta + "Def 1.pdf", false, true, (byte[])null, false, 1, Repo("stubs/PrintTo/printto.sh"), false, "Impressora 1"));
            // MDF-e hands the script its arguments in a different order than CT-e, and the path
            // containing a space arrives inside one bracket.
            Assert.Equal("[/h][" + pasta + "Def 1.pdf][/t][Impressora 1]\n", Impresso(System.IO.Path.Combine(pasta, "printto.txt")));
            // The content overload returns bytes rather than writing a file.
            Assert.NotNull(mdfe.MDFeGerarDaMDFe(System.IO.File.ReadAllText(Repo("examples/data/mdfeProc_100.xml")), false, null, false));
            Assert.StartsWith("<Erro>", mdfe.MDFeGerarDaMDFe(Repo("examples/data/mdfeProc_100.xml"), "", false, false, (byte[])null, false));
            // The logo overloads: a file path (CT-e), Base64 text (MDF-e).
            string logo = pasta + "logo.png";
            // A blank 4×4 PNG used as the logo. The using block disposes the bitmap once it is
            // saved.
            using (System.Drawing.Bitmap imagem = new System.Drawing.Bitmap(4, 4)) imagem.Save(logo, System.Drawing.Imaging.ImageFormat.Png);
            // Logo overloads: CT-e takes a file path and MDF-e takes Base64 text, and each writes
            // to the given PDF path.
            Assert.Equal("", cte.cteGerarDacte(Repo("examples/data/cteProc_200.xml"), pasta + "logo1.pdf", false, false, logo, false));
            Assert.Equal("", mdfe.MDFeGerarDaMDFe(Repo("examples/data/mdfeProc_100.xml"), pasta + "logo2.pdf", false, false, Convert.ToBase64String(System.IO.File.ReadAllBytes(logo)), false));
            Assert.True(System.IO.File.Exists(pasta + "logo2.pdf"));
            // Removes the folder together with its PDFs and log.
            System.IO.Directory.Delete(pasta, true);
        }

        /// <summary>RPS printout: the RPS's values in the PDF, written to the path and printed; no certificate, no printout.</summary>
        [Fact]
        public void ImprimeRps()
        {
            string pasta = Pasta();
            string rps = "<Rps><InfRps><IdentificacaoRps><Numero>57</Numero></IdentificacaoRps><Servico><Discriminacao>Suporte tecnico</Discriminacao></Servico></InfRps></Rps>";
            ObrarixRSLibrary nfse = new ObrarixRSLibrary();
            // With no certificate yet, imprimeRPS returns null and leaves its error text in
            // ErroDANFE instead.
            Assert.Null(nfse.imprimeRPS(rps, pasta, false, false, (string)null));
            Assert.StartsWith("<Erro>", nfse.ErroDANFE);
            nfse.definirCertificadoUsuario(sefaz.Certificado.Thumbprint, false);
            // Writes to the folder and prints one copy on "Impressora 2"; the file name RPS_57.pdf
            // follows the RPS Numero.
            Assert.Equal("", nfse.imprimeRPS(rps, pasta, true, false, (string)null, 1, Repo("stubs/PrintTo/printto.sh"), "", "Impressora 2"));
            string pdf = System.IO.Path.Combine(pasta, "RPS_57.pdf");
            Assert.Contains("Discriminacao: Suporte tecnico", DacteTests.Texto(Convert.ToBase64String(System.IO.File.ReadAllBytes(pdf))));
            Assert.Equal("[/S][/P][" + pdf + "][Impressora 2]\n", Impresso(System.IO.Path.Combine(pasta, "printto.txt")));
            // The byte-array logo overload; the PDF text is expected to carry a "[Logo] 1 row"
            // line.
            Assert.Equal("", nfse.imprimeRPS(rps, pasta + "logo.pdf", false, false, new byte[] { 1, 2, 3 }));
            Assert.Contains("[Logo] 1 row", DacteTests.Texto(Convert.ToBase64String(System.IO.File.ReadAllBytes(pasta + "logo.pdf"))));
            // A folder whose name holds "pdf" is a folder: the file goes into it.
            System.IO.Directory.CreateDirectory(pasta + "pdfs");
            Assert.Equal("", nfse.imprimeRPS(rps, pasta + "pdfs/", false, false, (string)null));
            Assert.True(System.IO.File.Exists(pasta + "pdfs/RPS_57.pdf"));
            System.IO.Directory.Delete(pasta, true);
        }

        /// <summary>DANFE and NFC-e printouts refuse empty content; printer set-up and the thumbprint lookup.</summary>
        [Fact]
        public void DanfeImpressoraEThumbprint()
        {
            GalmeVel.GalmeVel nfe = NFe();
            // Empty content fails with this message. The whitespace-only content on the next line
            // returns null and puts "Erro ao gerar PDF" into ErroDANFE.
            Assert.Equal("Conteúdo de parâmetro inválido", Geral.getEvbeRenMensagem(nfe.nfeGerarDanfe("", "/tmp", false, false, false, (byte[])null)).Message);
            Assert.Null(nfe.nfeGerarDanfe(" ", false, null, false));
            Assert.Equal("Erro ao gerar PDF", Geral.getEvbeRenMensagem(nfe.ErroDANFE).Message);
            Assert.Equal("Conteúdo de parâmetro inválido", Geral.getEvbeRenMensagem(nfe.nfceGerarDanfe("", "/tmp", false, null, null, "1", "CSC")).Message);
            System.Xml.XmlDocument config = new System.Xml.XmlDocument();
            // iniciaImpressora returns an XML configuration for the named printer type, with the
            // characters per line nested under configuracao.
            config.LoadXml(nfe.iniciaImpressora("Daruma"));
            Assert.Equal("Daruma", config.DocumentElement["printerTipoImpressora"].InnerText);
            Assert.Equal("57", config.DocumentElement["configuracao"]["printerCharPerLine"].InnerText);
            // "semImpressao" maps to WindowsPadrao, and an empty name gives null.
            Assert.Contains("<printerTipoImpressora>WindowsPadrao</printerTipoImpressora>", nfe.iniciaImpressora("semImpressao"));
            Assert.Null(nfe.iniciaImpressora(""));
            // Looking up the name part before ':' returns the fixture certificate's thumbprint. An
            // unknown name gives "".
            Assert.Equal(sefaz.Certificado.Thumbprint, nfe.buscaThumbByCD(sefaz.Nome.Split(':')[0]));
            Assert.Equal("", nfe.buscaThumbByCD("NAO EXISTE " + Guid.NewGuid()));
        }

        #endregion

}
}
