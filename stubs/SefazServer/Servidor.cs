// Local replacement for the web services that stand in front of the tax authorities and that the
// 006 client libraries call (GalmeVel, EnotaRMDFeLibrary, ObrarixRCTeLibrary, ObrarixRSLibrary).
// SOAP 1.1 over HTTP on 127.0.0.1, one path per proxy class (/<class>.asmx). Each operation takes one
// string (the document) and answers the reply document built from it, with the official cStat
// codes: it checks the document (well-formed, the access key's check digit), keeps the keys it
// authorized, assigns protocol numbers and answers authorization, cancellation and other events,
// inutilização, situação, cadastro and status from what it holds. The client-profile operation
// (definirOpcoes/obterClienteWeb/Dados) is a plain stand-in: a BinaryFormatter-serialized
// Modelos.TClienteWebR with no applications, in Base64.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace SefazServer
{
    public class Servidor : IDisposable
    {
        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";

        /// <summary>Dados de cada documento fiscal (NF-e/NFC-e, CT-e, MDF-e).</summary>
        class Tipo
        {
            public string Sigla, Da, Ao, A, Uma, Raiz, Inf, Prefixo, Ch, Num, Prot, Proc, Envi, RetEnvi, Evento, RetEvento, Canc, RetCanc, Inut, RetInut, NumIni, NumFin, StatServ, RetStatServ;
            public XNamespace Ns;
        }

        static readonly Tipo NFe = new Tipo { Sigla = "NF-e", Da = "da", Ao = "a", A = "a", Uma = "Uma", Ns = "http://www.portalfiscal.inf.br/nfe", Raiz = "NFe", Inf = "infNFe", Prefixo = "NFe", Ch = "chNFe", Num = "nNF", Prot = "protNFe", Proc = "nfeProc", Envi = "enviNFe", RetEnvi = "retEnviNFe", Evento = "envEvento", RetEvento = "retEnvEvento", Canc = "cancNFe", RetCanc = "retCancNFe", Inut = "inutNFe", RetInut = "retInutNFe", NumIni = "nNFIni", NumFin = "nNFFin", StatServ = "consStatServ", RetStatServ = "retConsStatServ" };
        static readonly Tipo CTe = new Tipo { Sigla = "CT-e", Da = "do", Ao = "ao", A = "o", Uma = "Um", Ns = "http://www.portalfiscal.inf.br/cte", Raiz = "CTe", Inf = "infCte", Prefixo = "CTe", Ch = "chCTe", Num = "nCT", Prot = "protCTe", Proc = "cteProc", Envi = "enviCTe", RetEnvi = "retEnviCte", Evento = "eventoCTe", RetEvento = "retEventoCTe", Canc = "cancCTe", RetCanc = "retCancCTe", Inut = "inutCTe", RetInut = "retInutCTe", NumIni = "nCTIni", NumFin = "nCTFin", StatServ = "consStatServCte", RetStatServ = "retConsStatServCte" };
        static readonly Tipo MDFe = new Tipo { Sigla = "MDF-e", Da = "do", Ao = "ao", A = "o", Uma = "Um", Ns = "http://www.portalfiscal.inf.br/mdfe", Raiz = "MDFe", Inf = "infMDFe", Prefixo = "MDFe", Ch = "chMDFe", Num = "nMDF", Prot = "protMDFe", Proc = "mdfeProc", Envi = "enviMDFe", RetEnvi = "retEnviMDFe", Evento = "eventoMDFe", RetEvento = "retEventoMDFe", Canc = null, RetCanc = null, Inut = null, RetInut = null, StatServ = "consStatServMDFe", RetStatServ = "retConsStatServMDFe" };
        static readonly Tipo[] Tipos = { NFe, CTe, MDFe };

        class Documento
        {
            public Tipo Tipo;
            public string Chave, Protocolo, CnpjEmitente, CnpjDestinatario, NomeEmitente, IeEmitente, UF, Numero, Valor, Emissao;
            public XElement Xml, ProtocoloXml;
            public bool Cancelado;
        }

        readonly object trava = new object();
        /// <summary>
        /// Every authorized key, event, voided range and NFS-e number lives only in these in-memory
        /// collections, so a restart forgets them all, unlike the real services, whose records
        /// persist.
        /// </summary>
        readonly Dictionary<string, Documento> documentos = new Dictionary<string, Documento>();
        readonly HashSet<string> eventos = new HashSet<string>();
        readonly List<Tuple<string, long, long>> inutilizadas = new List<Tuple<string, long, long>>();
        readonly Dictionary<string, bool> nfses = new Dictionary<string, bool>();
        long sequencia;

        readonly HttpListener ouvinte = new HttpListener();
        Thread laco;

        public Servidor(int porta)
        {
            // Plain HTTP on the loopback address, with no TLS and no client certificate, whereas
            // the real SEFAZ web services require HTTPS with the issuer's digital certificate
            // presented by the client.
            ouvinte.Prefixes.Add("http://127.0.0.1:" + porta + "/");
        }

        public void Iniciar()
        {
            ouvinte.Start();
            laco = new Thread(() =>
            {
                while (ouvinte.IsListening)
                {
                    HttpListenerContext contexto;
                    try { contexto = ouvinte.GetContext(); }
                    catch { break; }
                    ThreadPool.QueueUserWorkItem(_ => Atender(contexto));
                }
            });
            laco.IsBackground = true;
            laco.Start();
        }

        public void Dispose()
        {
            if (ouvinte.IsListening)
                ouvinte.Stop();
            ouvinte.Close();
        }

        void Atender(HttpListenerContext contexto)
        {
            int codigo = 200;
            XElement corpo;
            try
            {
                string texto = new StreamReader(contexto.Request.InputStream, Encoding.UTF8).ReadToEnd();
                XElement operacao = XDocument.Parse(texto).Root.Element(Soap + "Body").Elements().First();
                XElement parametro = operacao.Elements().FirstOrDefault();
                string servico = Path.GetFileNameWithoutExtension(contexto.Request.Url.AbsolutePath);
                string resposta;
                lock (trava)
                    resposta = Responder(servico, operacao.Name.LocalName, parametro == null ? null : parametro.Value);
                XNamespace ns = operacao.Name.Namespace;
                corpo = new XElement(ns + (operacao.Name.LocalName + "Response"), new XElement(ns + (operacao.Name.LocalName + "Result"), resposta));
            }
            catch (Exception ex)
            {
                codigo = 500;
                corpo = new XElement(Soap + "Fault", new XElement("faultcode", "soap:Client"), new XElement("faultstring", ex.Message));
            }
            XElement envelope = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap), new XElement(Soap + "Body", corpo));
            byte[] bytes = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + envelope.ToString(SaveOptions.DisableFormatting));
            contexto.Response.StatusCode = codigo;
            contexto.Response.ContentType = "text/xml; charset=utf-8";
            contexto.Response.ContentLength64 = bytes.Length;
            contexto.Response.OutputStream.Write(bytes, 0, bytes.Length);
            contexto.Response.Close();
        }

        /// <summary>Resposta da operação: o documento de retorno montado a partir do documento enviado.</summary>
        string Responder(string servico, string operacao, string documento)
        {
            if (servico.EndsWith("SwGeral"))
                return PerfilCliente();
            if (string.IsNullOrWhiteSpace(documento))
                return Erro("215", "Rejeição: Falha no schema XML (documento vazio)");
            XElement raiz;
            try { raiz = XElement.Parse(documento); }
            catch (Exception ex) { return Erro("243", "Rejeição: XML Mal Formado (" + ex.Message + ")"); }
            string nome = raiz.Name.LocalName;
            if (servico.StartsWith("nfse"))
                return NFSe(operacao, raiz);
            if (nome == "ConsCad")
                return Cadastro(raiz);
            if (nome == "consNFeDest")
                return NotasDestinadas(raiz);
            if (nome == "downloadNFe")
                return Download(raiz);
            if (nome == "consSitNFe")
                return Situacao(raiz);
            foreach (Tipo t in Tipos)
            {
                if (nome == t.Raiz || nome == t.Proc || nome == t.Envi)
                    return Autorizar(t, raiz);
                if (nome == t.Canc)
                    return CancelarAntigo(t, raiz);
                if (nome == t.Evento)
                    return Eventos(t, raiz);
                if (nome == t.Inut)
                    return Inutilizar(t, raiz);
                if (nome == t.StatServ)
                    return Status(t, raiz);
            }
            return Erro("225", "Rejeição: Falha no Schema XML (documento " + nome + " não aceito por " + servico + "." + operacao + ")");
        }

        /// <summary>Resposta de erro: traz "Erro", "&lt;Erro&gt;" e "&lt;erro", os textos que as bibliotecas procuram.</summary>
        static string Erro(string cStat, string xMotivo)
        {
            // The real services return a rejection such as 215, 225 or 243 as a cStat inside the
            // operation's own return document, not in a separate element like this one.
            return new XElement("Erro",
                new XElement("error", new XElement("detail", new XElement("cStat", cStat), new XElement("xMotivo", xMotivo))),
                new XElement("Dsc_mensagem", cStat + " - " + xMotivo)).ToString(SaveOptions.DisableFormatting);
        }

        static string PerfilCliente()
        {
            MemoryStream ms = new MemoryStream();
            new BinaryFormatter().Serialize(ms, new Modelos.TClienteWebR());
            return Convert.ToBase64String(ms.ToArray());
        }

        #region Auxiliares

        static string V(XElement e, string nome)
        {
            XElement x = e.DescendantsAndSelf().FirstOrDefault(d => d.Name.LocalName == nome);
            return x == null ? null : x.Value;
        }

        static string Agora()
        {
            return DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz", CultureInfo.InvariantCulture);
        }

        static string Versao(XElement e)
        {
            return (string)e.Attribute("versao") ?? "1.00";
        }

        public static bool ChaveValida(string chave)
        {
            if (chave == null || chave.Length != 44 || !chave.All(char.IsDigit))
                return false;
            int soma = 0, peso = 2;
            for (int i = 42; i >= 0; i--)
            {
                soma += (chave[i] - '0') * peso;
                peso = peso == 9 ? 2 : peso + 1;
            }
            int resto = soma % 11;
            return (resto < 2 ? 0 : 11 - resto) == chave[43] - '0';
        }

        string NovoProtocolo(string tpAmb, string cUF)
        {
            sequencia++;
            return (tpAmb ?? "2") + (cUF ?? "00").PadLeft(2, '0') + DateTime.Now.ToString("yy") + sequencia.ToString().PadLeft(10, '0');
        }

        #endregion

        #region Autorização

        string Autorizar(Tipo t, XElement raiz)
        {
            XNamespace ns = t.Ns;
            List<XElement> protocolos = new List<XElement>();
            // Only the access key's check digit and whether the key was already authorized are
            // checked below; the real services also validate the XML schema, the digital signature
            // and the business rules before granting cStat 100, so documents they would reject can
            // be authorized here.
            List<XElement> docs = raiz.DescendantsAndSelf().Where(d => d.Name.LocalName == t.Raiz).ToList();
            string tpAmb = "2", cUF = "";
            foreach (XElement doc in docs)
            {
                XElement inf = doc.Elements().FirstOrDefault(d => d.Name.LocalName == t.Inf);
                string chave = inf == null ? "" : ((string)inf.Attribute("Id") ?? "").Replace(t.Prefixo, "");
                tpAmb = V(doc, "tpAmb") ?? tpAmb;
                cUF = V(doc, "cUF") ?? cUF;
                string cStat, xMotivo, nProt = null;
                if (!ChaveValida(chave))
                {
                    cStat = "236"; xMotivo = "Rejeição: Chave de Acesso com dígito verificador inválido";
                }
                else if (documentos.ContainsKey(chave))
                {
                    cStat = "204"; xMotivo = "Rejeição: Duplicidade de " + t.Sigla + " [nProt:" + documentos[chave].Protocolo + "]";
                }
                else
                {
                    cStat = "100"; xMotivo = "Autorizado o uso " + t.Da + " " + t.Sigla;
                    nProt = NovoProtocolo(tpAmb, cUF);
                }
                XElement prot = new XElement(ns + t.Prot, new XAttribute("versao", Versao(inf ?? doc)),
                    new XElement(ns + "infProt",
                        new XElement(ns + "tpAmb", tpAmb), new XElement(ns + "verAplic", "SefazServer"), new XElement(ns + t.Ch, chave),
                        new XElement(ns + "dhRecbto", Agora()), nProt == null ? null : new XElement(ns + "nProt", nProt),
                        new XElement(ns + "cStat", cStat), new XElement(ns + "xMotivo", xMotivo)));
                protocolos.Add(prot);
                if (nProt != null)
                {
                    XElement emit = doc.Descendants().FirstOrDefault(d => d.Name.LocalName == "emit");
                    XElement dest = doc.Descendants().FirstOrDefault(d => d.Name.LocalName == "dest");
                    documentos[chave] = new Documento
                    {
                        Tipo = t, Chave = chave, Protocolo = nProt, Xml = new XElement(doc), ProtocoloXml = prot, UF = cUF,
                        CnpjEmitente = emit == null ? null : V(emit, "CNPJ"), NomeEmitente = emit == null ? null : V(emit, "xNome"), IeEmitente = emit == null ? null : V(emit, "IE"),
                        CnpjDestinatario = dest == null ? null : V(dest, "CNPJ"), Numero = V(doc, t.Num), Valor = V(doc, "vNF"), Emissao = V(doc, "dhEmi") ?? V(doc, "dEmi")
                    };
                }
            }
            if (docs.Count == 0)
                return Erro("225", "Rejeição: Falha no Schema XML (nenhum " + t.Raiz + " no documento)");
            // A lot is answered at once with cStat 104 and all its protocols, the way the real
            // services answer only a synchronous lot; no receipt (cStat 103) is issued for a later
            // query.
            if (raiz.Name.LocalName == t.Envi)
                return new XElement(ns + t.RetEnvi, new XAttribute("versao", Versao(raiz)),
                    new XElement(ns + "tpAmb", tpAmb), new XElement(ns + "verAplic", "SefazServer"), new XElement(ns + "cStat", "104"),
                    new XElement(ns + "xMotivo", "Lote processado"), new XElement(ns + "cUF", cUF), new XElement(ns + "dhRecbto", Agora()), protocolos).ToString(SaveOptions.DisableFormatting);
            XElement documento = docs[0];
            return new XElement(ns + t.Proc, new XAttribute("versao", (string)protocolos[0].Attribute("versao")), new XElement(documento), protocolos[0]).ToString(SaveOptions.DisableFormatting);
        }

        #endregion

        #region Cancelamento e eventos

        /// <summary>Cancelamento no leiaute antigo (cancNFe, cancCTe).</summary>
        string CancelarAntigo(Tipo t, XElement raiz)
        {
            XNamespace ns = t.Ns;
            string chave = V(raiz, t.Ch), tpAmb = V(raiz, "tpAmb") ?? "2";
            string cStat, xMotivo;
            Documento doc = Verificar(t, chave, V(raiz, "nProt"), out cStat, out xMotivo);
            string nProt = null;
            if (doc != null)
            {
                doc.Cancelado = true;
                cStat = "101"; xMotivo = "Cancelamento de " + t.Sigla + " homologado";
                nProt = NovoProtocolo(tpAmb, doc.UF);
            }
            return new XElement(ns + t.RetCanc, new XAttribute("versao", Versao(raiz)),
                new XElement(ns + "infCanc",
                    new XElement(ns + "tpAmb", tpAmb), new XElement(ns + "verAplic", "SefazServer"), new XElement(ns + "cStat", cStat), new XElement(ns + "xMotivo", xMotivo),
                    new XElement(ns + t.Ch, chave), new XElement(ns + "dhRecbto", Agora()), nProt == null ? null : new XElement(ns + "nProt", nProt))).ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>O documento autorizado e não cancelado da chave, ou null com a rejeição.</summary>
        Documento Verificar(Tipo t, string chave, string nProt, out string cStat, out string xMotivo)
        {
            Documento doc;
            cStat = xMotivo = null;
            if (!ChaveValida(chave)) { cStat = "236"; xMotivo = "Rejeição: Chave de Acesso com dígito verificador inválido"; return null; }
            if (!documentos.TryGetValue(chave, out doc) || doc.Tipo != t) { cStat = "217"; xMotivo = "Rejeição: " + t.Sigla + " não consta na base de dados da SEFAZ"; return null; }
            if (doc.Cancelado) { cStat = "218"; xMotivo = "Rejeição: " + t.Sigla + " já está cancelad" + t.A + " na base de dados da SEFAZ"; return null; }
            if (!string.IsNullOrEmpty(nProt) && nProt != doc.Protocolo) { cStat = "222"; xMotivo = "Rejeição: Protocolo de Autorização de Uso difere do cadastrado"; return null; }
            return doc;
        }

        /// <summary>Eventos: cancelamento (110111), carta de correção (110110) e manifestação do destinatário (2102xx).</summary>
        string Eventos(Tipo t, XElement raiz)
        {
            XNamespace ns = t.Ns;
            List<XElement> retornos = new List<XElement>();
            string tpAmb = "2", cOrgao = "";
            foreach (XElement inf in raiz.Descendants().Where(d => d.Name.LocalName == "infEvento"))
            {
                string chave = V(inf, t.Ch), tpEvento = V(inf, "tpEvento") ?? "", nSeq = V(inf, "nSeqEvento") ?? "1";
                tpAmb = V(inf, "tpAmb") ?? tpAmb;
                cOrgao = V(inf, "cOrgao") ?? cOrgao;
                string cStat, xMotivo, xEvento = tpEvento == "110111" ? "Cancelamento" : tpEvento == "110110" ? "Carta de Correção" : tpEvento.StartsWith("2102") ? "Manifestação do Destinatário" : null;
                Documento doc = null;
                if (xEvento == null)
                {
                    cStat = "491"; xMotivo = "Rejeição: O tpEvento informado inválido";
                }
                else if (eventos.Contains(chave + "|" + tpEvento + "|" + nSeq))
                {
                    cStat = "573"; xMotivo = "Rejeição: Duplicidade de Evento";
                }
                else
                {
                    // Only the key, its authorization state and, for a cancellation, the protocol
                    // number are checked; the real services also check who sends the event and,
                    // for a cancellation, the deadline since authorization.
                    doc = Verificar(t, chave, tpEvento == "110111" ? V(inf, "nProt") : null, out cStat, out xMotivo);
                }
                string nProt = null;
                if (doc != null)
                {
                    eventos.Add(chave + "|" + tpEvento + "|" + nSeq);
                    if (tpEvento == "110111") doc.Cancelado = true;
                    cStat = "135"; xMotivo = "Evento registrado e vinculado " + t.Ao + " " + t.Sigla;
                    nProt = NovoProtocolo(tpAmb, doc.UF);
                }
                retornos.Add(new XElement(ns + (t == NFe ? "retEvento" : t.RetEvento), new XAttribute("versao", Versao(raiz)),
                    new XElement(ns + "infEvento",
                        new XElement(ns + "tpAmb", tpAmb), new XElement(ns + "verAplic", "SefazServer"), new XElement(ns + "cOrgao", cOrgao),
                        new XElement(ns + "cStat", cStat), new XElement(ns + "xMotivo", xMotivo), new XElement(ns + t.Ch, chave),
                        new XElement(ns + "tpEvento", tpEvento), xEvento == null ? null : new XElement(ns + "xEvento", xEvento), new XElement(ns + "nSeqEvento", nSeq),
                        new XElement(ns + "dhRegEvento", Agora()), nProt == null ? null : new XElement(ns + "nProt", nProt))));
            }
            if (retornos.Count == 0)
                return Erro("225", "Rejeição: Falha no Schema XML (nenhum infEvento no documento)");
            if (t != NFe)
                return retornos[0].ToString(SaveOptions.DisableFormatting);
            return new XElement(ns + t.RetEvento, new XAttribute("versao", Versao(raiz)),
                new XElement(ns + "idLote", V(raiz, "idLote")), new XElement(ns + "tpAmb", tpAmb), new XElement(ns + "verAplic", "SefazServer"),
                new XElement(ns + "cOrgao", cOrgao), new XElement(ns + "cStat", "128"), new XElement(ns + "xMotivo", "Lote de Evento Processado"), retornos).ToString(SaveOptions.DisableFormatting);
        }

        #endregion

        #region Inutilização, situação, status e cadastro

        string Inutilizar(Tipo t, XElement raiz)
        {
            XNamespace ns = t.Ns;
            string tpAmb = V(raiz, "tpAmb") ?? "2", cUF = V(raiz, "cUF"), ano = V(raiz, "ano"), cnpj = V(raiz, "CNPJ"), mod = V(raiz, "mod"), serie = V(raiz, "serie");
            long ini, fin;
            string cStat, xMotivo, nProt = null;
            string faixa = t.Sigla + "|" + cnpj + "|" + mod + "|" + serie;
            if (!long.TryParse(V(raiz, t.NumIni), out ini) || !long.TryParse(V(raiz, t.NumFin), out fin) || fin < ini)
            {
                cStat = "225"; xMotivo = "Rejeição: Falha no Schema XML (faixa de numeração)";
            }
            else if (inutilizadas.Any(f => f.Item1 == faixa && f.Item2 <= fin && ini <= f.Item3))
            {
                cStat = "256"; xMotivo = "Rejeição: " + t.Uma + " " + t.Sigla + " da faixa já está inutilizad" + t.A + " na Base de dados da SEFAZ";
            }
            else if (documentos.Values.Any(d => d.Tipo == t && d.CnpjEmitente == cnpj && long.TryParse(d.Numero, out long n) && n >= ini && n <= fin))
            {
                cStat = "241"; xMotivo = "Rejeição: Um número da faixa já foi utilizado";
            }
            else
            {
                inutilizadas.Add(Tuple.Create(faixa, ini, fin));
                cStat = "102"; xMotivo = "Inutilização de número homologado";
                nProt = NovoProtocolo(tpAmb, cUF);
            }
            return new XElement(ns + t.RetInut, new XAttribute("versao", Versao(raiz)),
                new XElement(ns + "infInut",
                    new XElement(ns + "tpAmb", tpAmb), new XElement(ns + "verAplic", "SefazServer"), new XElement(ns + "cStat", cStat), new XElement(ns + "xMotivo", xMotivo),
                    new XElement(ns + "cUF", cUF), new XElement(ns + "ano", ano), new XElement(ns + "CNPJ", cnpj), new XElement(ns + "mod", mod), new XElement(ns + "serie", serie),
                    new XElement(ns + t.NumIni, V(raiz, t.NumIni)), new XElement(ns + t.NumFin, V(raiz, t.NumFin)), new XElement(ns + "dhRecbto", Agora()),
                    nProt == null ? null : new XElement(ns + "nProt", nProt))).ToString(SaveOptions.DisableFormatting);
        }

        string Situacao(XElement raiz)
        {
            XNamespace ns = NFe.Ns;
            string chave = V(raiz, "chNFe"), tpAmb = V(raiz, "tpAmb") ?? "2";
            string cStat, xMotivo;
            Documento doc;
            if (!ChaveValida(chave)) { doc = null; cStat = "236"; xMotivo = "Rejeição: Chave de Acesso com dígito verificador inválido"; }
            else if (!documentos.TryGetValue(chave, out doc)) { cStat = "217"; xMotivo = "Rejeição: NF-e não consta na base de dados da SEFAZ"; }
            else if (doc.Cancelado) { cStat = "101"; xMotivo = "Cancelamento de NF-e homologado"; }
            else { cStat = "100"; xMotivo = "Autorizado o uso da NF-e"; }
            return new XElement(ns + "retConsSitNFe", new XAttribute("versao", Versao(raiz)),
                new XElement(ns + "tpAmb", tpAmb), new XElement(ns + "verAplic", "SefazServer"), new XElement(ns + "cStat", cStat), new XElement(ns + "xMotivo", xMotivo),
                new XElement(ns + "cUF", doc == null ? (chave ?? "").PadRight(2).Substring(0, 2) : doc.UF), new XElement(ns + "chNFe", chave),
                doc == null ? null : new XElement(doc.ProtocoloXml)).ToString(SaveOptions.DisableFormatting);
        }

        static string Status(Tipo t, XElement raiz)
        {
            XNamespace ns = t.Ns;
            // Always answers cStat 107 with tMed 1, while the real status service reports its
            // actual state, such as 108 or 109 when it is paralysed.
            return new XElement(ns + t.RetStatServ, new XAttribute("versao", Versao(raiz)),
                new XElement(ns + "tpAmb", V(raiz, "tpAmb") ?? "2"), new XElement(ns + "verAplic", "SefazServer"), new XElement(ns + "cStat", "107"),
                new XElement(ns + "xMotivo", "Serviço em Operação"), new XElement(ns + "cUF", V(raiz, "cUF")), new XElement(ns + "dhRecbto", Agora()),
                new XElement(ns + "tMed", "1")).ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>Cadastro: os contribuintes que o serviço conhece são os emitentes dos documentos que autorizou.</summary>
        string Cadastro(XElement raiz)
        {
            XNamespace ns = NFe.Ns;
            string uf = V(raiz, "UF"), cnpj = V(raiz, "CNPJ"), ie = V(raiz, "IE");
            List<Documento> achados = documentos.Values.Where(d => (cnpj != null && d.CnpjEmitente == cnpj) || (ie != null && d.IeEmitente == ie))
                .GroupBy(d => d.CnpjEmitente).Select(g => g.First()).ToList();
            string cStat = achados.Count == 0 ? (cnpj != null ? "259" : "260") : achados.Count == 1 ? "111" : "112";
            string xMotivo = achados.Count == 0 ? (cnpj != null ? "Rejeição: CNPJ da consulta não cadastrado como contribuinte na UF" : "Rejeição: IE da consulta não cadastrada como contribuinte na UF")
                : achados.Count == 1 ? "Consulta cadastro com uma ocorrência" : "Consulta cadastro com mais de uma ocorrência";
            // Each match is reported with the queried UF and a fixed cSit of 1, because nothing
            // here records a contributor's registration status; the real service reads the state's
            // register.
            return new XElement(ns + "retConsCad", new XAttribute("versao", Versao(raiz)),
                new XElement(ns + "infCons",
                    new XElement(ns + "verAplic", "SefazServer"), new XElement(ns + "cStat", cStat), new XElement(ns + "xMotivo", xMotivo), new XElement(ns + "UF", uf),
                    cnpj == null ? null : new XElement(ns + "CNPJ", cnpj), ie == null ? null : new XElement(ns + "IE", ie), new XElement(ns + "dhCons", Agora()),
                    achados.Select(d => new XElement(ns + "infCad", new XElement(ns + "IE", d.IeEmitente), new XElement(ns + "CNPJ", d.CnpjEmitente), new XElement(ns + "UF", uf),
                        new XElement(ns + "cSit", "1"), new XElement(ns + "xNome", d.NomeEmitente))))).ToString(SaveOptions.DisableFormatting);
        }

        string NotasDestinadas(XElement raiz)
        {
            XNamespace ns = NFe.Ns;
            string cnpj = V(raiz, "CNPJ");
            List<Documento> notas = documentos.Values.Where(d => d.Tipo == NFe && d.CnpjDestinatario != null && d.CnpjDestinatario == cnpj).ToList();
            int nsu = 0;
            return new XElement(ns + "retConsNFeDest", new XAttribute("versao", Versao(raiz)),
                new XElement(ns + "tpAmb", V(raiz, "tpAmb") ?? "2"), new XElement(ns + "verAplic", "SefazServer"),
                new XElement(ns + "cStat", notas.Count > 0 ? "138" : "137"),
                new XElement(ns + "xMotivo", notas.Count > 0 ? "Documento localizado para o destinatário" : "Nenhum documento localizado para o destinatário"),
                new XElement(ns + "dhResp", Agora()), new XElement(ns + "indCont", "0"), new XElement(ns + "ultNSU", notas.Count.ToString()),
                notas.Select(d => new XElement(ns + "ret", new XElement(ns + "resNFe", new XAttribute("NSU", ++nsu),
                    new XElement(ns + "chNFe", d.Chave), new XElement(ns + "CNPJ", d.CnpjEmitente), new XElement(ns + "xNome", d.NomeEmitente),
                    new XElement(ns + "dEmi", d.Emissao), new XElement(ns + "vNF", d.Valor), new XElement(ns + "cSitNFe", d.Cancelado ? "3" : "1"))))).ToString(SaveOptions.DisableFormatting);
        }

        string Download(XElement raiz)
        {
            XNamespace ns = NFe.Ns;
            return new XElement(ns + "retDownloadNFe", new XAttribute("versao", Versao(raiz)),
                new XElement(ns + "tpAmb", V(raiz, "tpAmb") ?? "2"), new XElement(ns + "verAplic", "SefazServer"), new XElement(ns + "cStat", "139"),
                new XElement(ns + "xMotivo", "Pedido de Download processado"), new XElement(ns + "dhResp", Agora()),
                raiz.Descendants().Where(d => d.Name.LocalName == "chNFe").Select(c =>
                {
                    Documento d;
                    bool achou = documentos.TryGetValue(c.Value, out d) && d.Tipo == NFe;
                    return new XElement(ns + "retNFe", new XElement(ns + "chNFe", c.Value),
                        new XElement(ns + "cStat", achou ? "140" : "217"), new XElement(ns + "xMotivo", achou ? "Download disponibilizado" : "Rejeição: NF-e não consta na base de dados da SEFAZ"),
                        achou ? new XElement(ns + "procNFe", new XElement(ns + "nfeProc", new XAttribute("versao", (string)d.ProtocoloXml.Attribute("versao")), new XElement(d.Xml), new XElement(d.ProtocoloXml))) : null);
                })).ToString(SaveOptions.DisableFormatting);
        }

        #endregion

        #region NFS-e

        /// <summary>NFS-e: emissão do lote de RPS (um número por RPS), consulta e cancelamento pelo número.</summary>
        string NFSe(string operacao, XElement raiz)
        {
            if (operacao.StartsWith("EmitirNFSe"))
            {
                List<XElement> notas = new List<XElement>();
                foreach (XElement rps in raiz.Descendants().Where(d => d.Name.LocalName == "InfRps"))
                {
                    string numero = (nfses.Count + 1).ToString();
                    nfses[numero] = false;
                    notas.Add(new XElement("CompNfse", new XElement("Nfse", new XElement("InfNfse",
                        new XElement("Numero", numero), new XElement("CodigoVerificacao", numero.PadLeft(8, '0')), new XElement("DataEmissao", Agora()),
                        new XElement("IdentificacaoRps", new XElement("Numero", V(rps, "Numero")), new XElement("Serie", V(rps, "Serie")))))));
                }
                if (notas.Count == 0)
                    return MensagemNFSe("EnviarLoteRpsResposta", "E160", "Arquivo em desacordo com o XML Schema: nenhum RPS no lote");
                return new XElement("EnviarLoteRpsResposta", new XElement("NumeroLote", V(raiz, "NumeroLote")), new XElement("DataRecebimento", Agora()),
                    new XElement("Protocolo", NovoProtocolo("1", "00")), new XElement("ListaNfse", notas)).ToString(SaveOptions.DisableFormatting);
            }
            string numeroNfse = V(raiz, "Numero");
            bool cancelada;
            if (operacao.StartsWith("ConsultarNFSe"))
            {
                if (numeroNfse == null || !nfses.TryGetValue(numeroNfse, out cancelada))
                    return MensagemNFSe("ConsultarNfseResposta", "E78", "NFS-e não encontrada");
                return new XElement("ConsultarNfseResposta", new XElement("ListaNfse", new XElement("CompNfse", new XElement("Nfse", new XElement("InfNfse", new XElement("Numero", numeroNfse))),
                    cancelada ? new XElement("NfseCancelamento", new XElement("Confirmacao", new XElement("DataHora", Agora()))) : null))).ToString(SaveOptions.DisableFormatting);
            }
            if (operacao.StartsWith("CancelarNFSe"))
            {
                if (numeroNfse == null || !nfses.TryGetValue(numeroNfse, out cancelada))
                    return MensagemNFSe("CancelarNfseResposta", "E78", "NFS-e não encontrada");
                if (cancelada)
                    return MensagemNFSe("CancelarNfseResposta", "E79", "Essa NFS-e já está cancelada");
                nfses[numeroNfse] = true;
                return new XElement("CancelarNfseResposta", new XElement("Cancelamento", new XElement("Confirmacao",
                    new XElement("Pedido", new XElement("InfPedidoCancelamento", new XElement("IdentificacaoNfse", new XElement("Numero", numeroNfse)), new XElement("CodigoCancelamento", V(raiz, "CodigoCancelamento")))),
                    new XElement("DataHora", Agora())))).ToString(SaveOptions.DisableFormatting);
            }
            return Erro("225", "Rejeição: Falha no Schema XML (operação " + operacao + ")");
        }

        static string MensagemNFSe(string raiz, string codigo, string mensagem)
        {
            return new XElement(raiz, new XElement("ListaMensagemRetorno", new XElement("MensagemRetorno",
                new XElement("Codigo", codigo), new XElement("Mensagem", mensagem), new XElement("Correcao", "Verifique o documento enviado.")))).ToString(SaveOptions.DisableFormatting);
        }

        #endregion
    }
}
