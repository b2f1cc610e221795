/*
 * Maps a processed NF-e document onto classes for XmlSerializer. TNfeProc is the root; it holds
 * the NFe with its infNFe sections (identification, issuer, recipient, items, totals, transport,
 * billing and additional data), plus the protocol and an event. Where one property can come from
 * several elements, XmlElement lists each candidate with its type, and when those types coincide
 * an XmlChoiceIdentifier member records which element was read. Closed code lists are enums whose
 * XmlEnum texts are the only accepted values, so any other text fails deserialization, while
 * string members take any text. An absent enum element leaves the first member unless a Specified
 * flag records the absence.
 */
using System;
using System.Xml.Serialization;

// Modelo da NF-e leiaute 1.10 (pacote de liberação PL_005a): só os membros que o código lê.
// Elementos que o modelo não declara são ignorados na deserialização.
namespace EnotaNFe.Modelos.MSEFAZ.PL_005a
{
    /// <summary>
    /// The root must be nfeProc in the nfe namespace; any other root makes XmlSerializer throw
    /// InvalidOperationException.
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    [XmlRoot("nfeProc", Namespace = "http://www.portalfiscal.inf.br/nfe", IsNullable = false)]
    public class TNfeProc
    {
        public TNFe NFe { get; set; }
        public TProtNFe protNFe { get; set; }
        /// <summary>Evento da nota; o DanfeIF o lê no ramo de evento (só cancelamento).</summary>
        public TEvento evento { get; set; }
        [XmlAttribute] public string versao { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TEvento
    {
        public TEventoInfEvento infEvento { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TEventoInfEvento
    {
        /// <summary>
        /// A plain string, so any event code deserializes; nothing here limits which codes can
        /// appear.
        /// </summary>
        public string tpEvento { get; set; }
    }

    /// <summary>
    /// With its own XmlRoot, TNFe can also be deserialized from a document whose root is NFe,
    /// without the nfeProc wrapper.
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    [XmlRoot("NFe", Namespace = "http://www.portalfiscal.inf.br/nfe", IsNullable = false)]
    public class TNFe
    {
        public TNFeInfNFe infNFe { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TNFeInfNFe
    {
        public TNFeInfNFeIde ide { get; set; }
        public TNFeInfNFeEmit emit { get; set; }
        public TNFeInfNFeDest dest { get; set; }
        public TLocal retirada { get; set; }
        public TLocal entrega { get; set; }
        /// <summary>
        /// det elements repeat directly under infNFe with no wrapper, giving one array entry per
        /// item in document order; each entry keeps its number as text in nItem.
        /// </summary>
        [XmlElement("det")] public TNFeInfNFeDet[] det { get; set; }
        public TNFeInfNFeTotal total { get; set; }
        public TNFeInfNFeTransp transp { get; set; }
        public TNFeInfNFeCobr cobr { get; set; }
        public TNFeInfNFeInfAdic infAdic { get; set; }
        [XmlAttribute] public string versao { get; set; }
        [XmlAttribute(DataType = "ID")] public string Id { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TNFeInfNFeIde
    {
        public TCodUfIBGE cUF { get; set; }
        public string cNF { get; set; }
        /// <summary>Modelo do documento (55); lido por código dinâmico (chave do DANFE).</summary>
        public string mod { get; set; }
        public string natOp { get; set; }
        public TNFeInfNFeIdeIndPag indPag { get; set; }
        public string serie { get; set; }
        public string nNF { get; set; }
        /// <summary>
        /// Read as xs:date: the text 2010-05-20 gives that day at midnight, and text that is not a
        /// valid date fails deserialization.
        /// </summary>
        [XmlElement(DataType = "date")] public DateTime dEmi { get; set; }
        /// <summary>
        /// Optional. When the element is absent the date stays DateTime.MinValue and
        /// dSaiEntSpecified is false, so check the flag before using the date.
        /// </summary>
        [XmlElement(DataType = "date")] public DateTime dSaiEnt { get; set; }
        [XmlIgnore] public bool dSaiEntSpecified { get; set; }
        /// <summary>
        /// An absent tpNF leaves Item0, the default, which is the same value the text 0 gives; the
        /// other enums here without a Specified flag behave the same way.
        /// </summary>
        public TNFeInfNFeIdeTpNF tpNF { get; set; }
        public TNFeInfNFeIdeTpImp tpImp { get; set; }
        public TNFeInfNFeIdeTpEmis tpEmis { get; set; }
        public TAmb tpAmb { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TNFeInfNFeEmit
    {
        /// <summary>
        /// CNPJ and CPF both map to string, so the choice identifier fills ItemElementName with the
        /// element actually read: a CPF element leaves its digits in Item and ItemChoiceType.CPF in
        /// ItemElementName.
        /// </summary>
        [XmlElement("CNPJ", typeof(string)), XmlElement("CPF", typeof(string)), XmlChoiceIdentifier("ItemElementName")]
        public string Item { get; set; }
        [XmlIgnore] public ItemChoiceType ItemElementName { get; set; }
        /// <summary>CNPJ (ou CPF) do emitente; lido por código dinâmico.</summary>
        [XmlIgnore] public string CNPJ { get { return Item; } }
        public string xNome { get; set; }
        public TEnderEmi enderEmit { get; set; }
        public string IE { get; set; }
        public string IEST { get; set; }
        public string IM { get; set; }
        /// <summary>Regime tributário (1 = Simples Nacional; não existe na 1.10); lido por código dinâmico (chave do DANFE).</summary>
        public string CRT { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TNFeInfNFeDest
    {
        /// <summary>
        /// Same CNPJ or CPF choice as the issuer, recorded in ItemElementName.
        /// </summary>
        [XmlElement("CNPJ", typeof(string)), XmlElement("CPF", typeof(string)), XmlChoiceIdentifier("ItemElementName")]
        public string Item { get; set; }
        [XmlIgnore] public ItemChoiceType ItemElementName { get; set; }
        public string xNome { get; set; }
        public TEndereco enderDest { get; set; }
        public string IE { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TEnderEmi
    {
        public string xLgr { get; set; }
        public string nro { get; set; }
        public string xCpl { get; set; }
        public string xBairro { get; set; }
        public string xMun { get; set; }
        /// <summary>
        /// TUfEmi has no EX, so an issuer address with UF EX fails, while the same text
        /// deserializes in TEndereco and TLocal, which use TUf.
        /// </summary>
        public TUfEmi UF { get; set; }
        public string CEP { get; set; }
        public string fone { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TEndereco
    {
        public string xLgr { get; set; }
        public string nro { get; set; }
        public string xCpl { get; set; }
        public string xBairro { get; set; }
        public string xMun { get; set; }
        /// <summary>
        /// There is no UFSpecified here, so an address without UF reads as TUf.AC, the first
        /// member, and cannot be told apart from a real AC.
        /// </summary>
        public TUf UF { get; set; }
        public string CEP { get; set; }
        public string fone { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TLocal
    {
        public string xLgr { get; set; }
        public string nro { get; set; }
        public string xCpl { get; set; }
        public string xBairro { get; set; }
        public string xMun { get; set; }
        /// <summary>
        /// Same as TEndereco: a missing UF reads as TUf.AC.
        /// </summary>
        public TUf UF { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TNFeInfNFeDet
    {
        public TNFeInfNFeDetProd prod { get; set; }
        public TNFeInfNFeDetImposto imposto { get; set; }
        public string infAdProd { get; set; }
        [XmlAttribute] public string nItem { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TNFeInfNFeDetProd
    {
        public string cProd { get; set; }
        public string xProd { get; set; }
        public string NCM { get; set; }
        public string CFOP { get; set; }
        public string uCom { get; set; }
        public string qCom { get; set; }
        public string vUnCom { get; set; }
        public string vProd { get; set; }
        public string uTrib { get; set; }
        public string qTrib { get; set; }
        public string vUnTrib { get; set; }
        public string vDesc { get; set; }
        /// <summary>
        /// Each arma, comb, med or veicProd element becomes one entry whose runtime type follows
        /// the element name. arma and comb map to empty classes, so only their presence is kept and
        /// their content is skipped.
        /// </summary>
        [XmlElement("arma", typeof(TNFeInfNFeDetProdArma)), XmlElement("comb", typeof(TNFeInfNFeDetProdComb)),
         XmlElement("med", typeof(TNFeInfNFeDetProdMed)),
         XmlElement("veicProd", typeof(TNFeInfNFeDetProdVeicProd))]
        public object[] Items { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")] public class TNFeInfNFeDetProdArma { }
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")] public class TNFeInfNFeDetProdComb { }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TNFeInfNFeDetProdMed
    {
        public string nLote { get; set; }
        public string qLote { get; set; }
        /// <summary>
        /// Neither date has a Specified flag, so a med element lacking one leaves DateTime.MinValue
        /// in it.
        /// </summary>
        [XmlElement(DataType = "date")] public DateTime dFab { get; set; }
        [XmlElement(DataType = "date")] public DateTime dVal { get; set; }
        public string vPMC { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TNFeInfNFeDetProdVeicProd
    {
        public TNFeInfNFeDetProdVeicProdTpOp tpOp { get; set; }
        public string chassi { get; set; }
        public string cCor { get; set; }
        public string xCor { get; set; }
        public string pot { get; set; }
        public string CM3 { get; set; }
        public string pesoL { get; set; }
        public string pesoB { get; set; }
        public string nSerie { get; set; }
        public string tpComb { get; set; }
        public string nMotor { get; set; }
        public string CMKG { get; set; }
        public string dist { get; set; }
        public string RENAVAM { get; set; }
        public string anoMod { get; set; }
        public string anoFab { get; set; }
        public string tpPint { get; set; }
        public string tpVeic { get; set; }
        public string espVeic { get; set; }
        /// <summary>
        /// TNFeInfNFeDetProdVeicProdVIN has no XmlEnum, so its member names are the accepted texts,
        /// R or N, and any other letter fails.
        /// </summary>
        public TNFeInfNFeDetProdVeicProdVIN VIN { get; set; }
        public TNFeInfNFeDetProdVeicProdCondVeic condVeic { get; set; }
        public string cMod { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TNFeInfNFeDetImposto
    {
        public TNFeInfNFeDetImpostoICMS ICMS { get; set; }
        public TNFeInfNFeDetImpostoIPI IPI { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TNFeInfNFeDetImpostoICMS
    {
        /// <summary>
        /// One ICMS group is read into Item. Every element name has its own class, so the name
        /// picks the type without a choice identifier: an ICMS40 element yields a
        /// TNFeInfNFeDetImpostoICMSICMS40, and readers tell the groups apart by Item's type.
        /// </summary>
        [XmlElement("ICMS00", typeof(TNFeInfNFeDetImpostoICMSICMS00)), XmlElement("ICMS10", typeof(TNFeInfNFeDetImpostoICMSICMS10)),
         XmlElement("ICMS20", typeof(TNFeInfNFeDetImpostoICMSICMS20)), XmlElement("ICMS30", typeof(TNFeInfNFeDetImpostoICMSICMS30)),
         XmlElement("ICMS40", typeof(TNFeInfNFeDetImpostoICMSICMS40)), XmlElement("ICMS51", typeof(TNFeInfNFeDetImpostoICMSICMS51)),
         XmlElement("ICMS60", typeof(TNFeInfNFeDetImpostoICMSICMS60)), XmlElement("ICMS70", typeof(TNFeInfNFeDetImpostoICMSICMS70)),
         XmlElement("ICMS90", typeof(TNFeInfNFeDetImpostoICMSICMS90))]
        public object Item { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TNFeInfNFeDetImpostoICMSICMS00
    {
        public Torig orig { get; set; }
        /// <summary>
        /// CST is a single-member enum, so only 00 is accepted inside ICMS00; the other groups
        /// likewise accept only their own code, and a mismatch fails deserialization.
        /// </summary>
        public TNFeInfNFeDetImpostoICMSICMS00CST CST { get; set; }
        public string vBC { get; set; }
        public string pICMS { get; set; }
        public string vICMS { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TNFeInfNFeDetImpostoICMSICMS10
    {
        public Torig orig { get; set; }
        public TNFeInfNFeDetImpostoICMSICMS10CST CST { get; set; }
        public string vBC { get; set; }
        public string pICMS { get; set; }
        public string vICMS { get; set; }
        public string vBCST { get; set; }
        public string vICMSST { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TNFeInfNFeDetImpostoICMSICMS20
    {
        public Torig orig { get; set; }
        public TNFeInfNFeDetImpostoICMSICMS20CST CST { get; set; }
        public string vBC { get; set; }
        public string pICMS { get; set; }
        public string vICMS { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TNFeInfNFeDetImpostoICMSICMS30
    {
        public Torig orig { get; set; }
        public TNFeInfNFeDetImpostoICMSICMS30CST CST { get; set; }
        public string vBCST { get; set; }
        public string vICMSST { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TNFeInfNFeDetImpostoICMSICMS40
    {
        public Torig orig { get; set; }
        public TNFeInfNFeDetImpostoICMSICMS40CST CST { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TNFeInfNFeDetImpostoICMSICMS51
    {
        public Torig orig { get; set; }
        public TNFeInfNFeDetImpostoICMSICMS51CST CST { get; set; }
        public string vBC { get; set; }
        public string pICMS { get; set; }
        public string vICMS { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TNFeInfNFeDetImpostoICMSICMS60
    {
        public Torig orig { get; set; }
        public TNFeInfNFeDetImpostoICMSICMS60CST CST { get; set; }
        public string vBCST { get; set; }
        public string vICMSST { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TNFeInfNFeDetImpostoICMSICMS70
    {
        public Torig orig { get; set; }
        public TNFeInfNFeDetImpostoICMSICMS70CST CST { get; set; }
        public string vBC { get; set; }
        public string pICMS { get; set; }
        public string vICMS { get; set; }
        public string vBCST { get; set; }
        public string vICMSST { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TNFeInfNFeDetImpostoICMSICMS90
    {
        public Torig orig { get; set; }
        public TNFeInfNFeDetImpostoICMSICMS90CST CST { get; set; }
        public string vBC { get; set; }
        public string pICMS { get; set; }
        public string vICMS { get; set; }
        public string vBCST { get; set; }
        public string vICMSST { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TNFeInfNFeDetImpostoIPI
    {
        /// <summary>
        /// IPINT maps to an empty class, so a non-taxed IPI is recorded only by Item being that
        /// type; IPITrib carries the values.
        /// </summary>
        [XmlElement("IPINT", typeof(TNFeInfNFeDetImpostoIPIIPINT)), XmlElement("IPITrib", typeof(TNFeInfNFeDetImpostoIPIIPITrib))]
        public object Item { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")] public class TNFeInfNFeDetImpostoIPIIPINT { }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TNFeInfNFeDetImpostoIPIIPITrib
    {
        /// <summary>
        /// All four candidates are strings, so ItemsElementName runs parallel to Items. For
        /// example, vBC 100.00 followed by pIPI 10.00 gives Items {100.00, 10.00} and
        /// ItemsElementName {vBC, pIPI}, and index i of one names entry i of the other.
        /// </summary>
        [XmlElement("pIPI", typeof(string)), XmlElement("qUnid", typeof(string)), XmlElement("vBC", typeof(string)),
         XmlElement("vUnid", typeof(string)), XmlChoiceIdentifier("ItemsElementName")]
        public string[] Items { get; set; }
        [XmlElement("ItemsElementName"), XmlIgnore] public ItemsChoiceType[] ItemsElementName { get; set; }
        /// <summary>
        /// vIPI is a separate element outside the choice, so it is read whichever combination Items
        /// holds.
        /// </summary>
        public string vIPI { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TNFeInfNFeTotal
    {
        public TNFeInfNFeTotalICMSTot ICMSTot { get; set; }
        /// <summary>
        /// ISSQNtot is null when the element is absent, so check it before reading vServ.
        /// </summary>
        public TNFeInfNFeTotalISSQNtot ISSQNtot { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TNFeInfNFeTotalICMSTot
    {
        /// <summary>
        /// Totals stay as the XML text; for example, 1500.00 keeps its dot, and any numeric
        /// conversion is left to the reader.
        /// </summary>
        public string vBC { get; set; }
        public string vICMS { get; set; }
        public string vBCST { get; set; }
        public string vST { get; set; }
        public string vProd { get; set; }
        public string vFrete { get; set; }
        public string vSeg { get; set; }
        public string vDesc { get; set; }
        public string vIPI { get; set; }
        public string vOutro { get; set; }
        public string vNF { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TNFeInfNFeTotalISSQNtot
    {
        public string vServ { get; set; }
        public string vBC { get; set; }
        public string vISS { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TNFeInfNFeTransp
    {
        /// <summary>
        /// Only 0 and 1 are accepted; any other modFrete text makes the whole nfeProc fail to
        /// deserialize.
        /// </summary>
        public TNFeInfNFeTranspModFrete modFrete { get; set; }
        public TNFeInfNFeTranspTransporta transporta { get; set; }
        public TVeiculo veicTransp { get; set; }
        [XmlElement("vol")] public TNFeInfNFeTranspVol[] vol { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TNFeInfNFeTranspTransporta
    {
        /// <summary>
        /// Same CNPJ or CPF choice as the issuer, recorded in ItemElementName.
        /// </summary>
        [XmlElement("CNPJ", typeof(string)), XmlElement("CPF", typeof(string)), XmlChoiceIdentifier("ItemElementName")]
        public string Item { get; set; }
        [XmlIgnore] public ItemChoiceType ItemElementName { get; set; }
        public string xNome { get; set; }
        public string IE { get; set; }
        public string xEnder { get; set; }
        public string xMun { get; set; }
        public TUf UF { get; set; }
        /// <summary>
        /// False when the carrier has no UF element; UF then holds TUf.AC only because it is the
        /// default.
        /// </summary>
        [XmlIgnore] public bool UFSpecified { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TVeiculo
    {
        public string placa { get; set; }
        /// <summary>
        /// No Specified flag, so a vehicle without UF reads as AC.
        /// </summary>
        public TUf UF { get; set; }
        public string RNTC { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TNFeInfNFeTranspVol
    {
        public string qVol { get; set; }
        public string esp { get; set; }
        public string marca { get; set; }
        public string nVol { get; set; }
        public string pesoL { get; set; }
        public string pesoB { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TNFeInfNFeCobr
    {
        public TNFeInfNFeCobrFat fat { get; set; }
        /// <summary>
        /// dup elements repeat directly under cobr, one array entry each in document order.
        /// </summary>
        [XmlElement("dup")] public TNFeInfNFeCobrDup[] dup { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TNFeInfNFeCobrFat
    {
        public string nFat { get; set; }
        public string vOrig { get; set; }
        public string vDesc { get; set; }
        public string vLiq { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TNFeInfNFeCobrDup
    {
        public string nDup { get; set; }
        [XmlElement(DataType = "date")] public DateTime dVenc { get; set; }
        /// <summary>
        /// Separates a missing due date from a real one, since dVenc alone would then just be
        /// DateTime.MinValue.
        /// </summary>
        [XmlIgnore] public bool dVencSpecified { get; set; }
        public string vDup { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TNFeInfNFeInfAdic
    {
        public string infAdFisco { get; set; }
        public string infCpl { get; set; }
        /// <summary>
        /// obsCont repeats; in each entry xCampo comes from the attribute and xTexto from the child
        /// element.
        /// </summary>
        [XmlElement("obsCont")] public TNFeInfNFeInfAdicObsCont[] obsCont { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TNFeInfNFeInfAdicObsCont
    {
        public string xTexto { get; set; }
        [XmlAttribute] public string xCampo { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TProtNFe
    {
        public TProtNFeInfProt infProt { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TProtNFeInfProt
    {
        public string chNFe { get; set; }
        /// <summary>
        /// Parsed as xs:dateTime; invalid text fails the whole deserialization.
        /// </summary>
        public DateTime dhRecbto { get; set; }
        public string nProt { get; set; }
    }

    // Enums: valores fechados do leiaute; os nomes que o leiaute não tem são [XmlIgnore]
    // (apelidos de um valor real, ou valores que nenhuma nota traz).
    public enum TCodUfIBGE
    {
        /// <summary>
        /// Matched by the code text, but each member's numeric value is its position. A cUF of 35
        /// gives Item35, whose int value is 19, so a cast to int does not return the code; ToString
        /// gives Item35.
        /// </summary>
        [XmlEnum("11")] Item11, [XmlEnum("12")] Item12, [XmlEnum("13")] Item13, [XmlEnum("14")] Item14, [XmlEnum("15")] Item15,
        [XmlEnum("16")] Item16, [XmlEnum("17")] Item17, [XmlEnum("21")] Item21, [XmlEnum("22")] Item22, [XmlEnum("23")] Item23,
        [XmlEnum("24")] Item24, [XmlEnum("25")] Item25, [XmlEnum("26")] Item26, [XmlEnum("27")] Item27, [XmlEnum("28")] Item28,
        [XmlEnum("29")] Item29, [XmlEnum("31")] Item31, [XmlEnum("32")] Item32, [XmlEnum("33")] Item33, [XmlEnum("35")] Item35,
        [XmlEnum("41")] Item41, [XmlEnum("42")] Item42, [XmlEnum("43")] Item43, [XmlEnum("50")] Item50, [XmlEnum("51")] Item51,
        [XmlEnum("52")] Item52, [XmlEnum("53")] Item53,
    }

    public enum TUfEmi
    {
        [XmlEnum("AC")] AC, [XmlEnum("AL")] AL, [XmlEnum("AM")] AM, [XmlEnum("AP")] AP, [XmlEnum("BA")] BA, [XmlEnum("CE")] CE,
        [XmlEnum("DF")] DF, [XmlEnum("ES")] ES, [XmlEnum("GO")] GO, [XmlEnum("MA")] MA, [XmlEnum("MG")] MG, [XmlEnum("MS")] MS,
        [XmlEnum("MT")] MT, [XmlEnum("PA")] PA, [XmlEnum("PB")] PB, [XmlEnum("PE")] PE, [XmlEnum("PI")] PI, [XmlEnum("PR")] PR,
        [XmlEnum("RJ")] RJ, [XmlEnum("RN")] RN, [XmlEnum("RO")] RO, [XmlEnum("RR")] RR, [XmlEnum("RS")] RS, [XmlEnum("SC")] SC,
        [XmlEnum("SE")] SE, [XmlEnum("SP")] SP, [XmlEnum("TO")] TO,
    }

    public enum TUf
    {
        /// <summary>
        /// Same list as TUfEmi, plus EX.
        /// </summary>
        [XmlEnum("AC")] AC, [XmlEnum("AL")] AL, [XmlEnum("AM")] AM, [XmlEnum("AP")] AP, [XmlEnum("BA")] BA, [XmlEnum("CE")] CE,
        [XmlEnum("DF")] DF, [XmlEnum("ES")] ES, [XmlEnum("GO")] GO, [XmlEnum("MA")] MA, [XmlEnum("MG")] MG, [XmlEnum("MS")] MS,
        [XmlEnum("MT")] MT, [XmlEnum("PA")] PA, [XmlEnum("PB")] PB, [XmlEnum("PE")] PE, [XmlEnum("PI")] PI, [XmlEnum("PR")] PR,
        [XmlEnum("RJ")] RJ, [XmlEnum("RN")] RN, [XmlEnum("RO")] RO, [XmlEnum("RR")] RR, [XmlEnum("RS")] RS, [XmlEnum("SC")] SC,
        [XmlEnum("SE")] SE, [XmlEnum("SP")] SP, [XmlEnum("TO")] TO, [XmlEnum("EX")] EX,
    }

    /// <summary>
    /// Item1, value 0, is also what an absent tpAmb yields.
    /// </summary>
    public enum TAmb { [XmlEnum("1")] Item1, [XmlEnum("2")] Item2 }

    public enum TNFeInfNFeIdeIndPag
    {
        [XmlEnum("0")] Item0, [XmlEnum("1")] Item1, [XmlEnum("2")] Item2,
    }

    public enum TNFeInfNFeIdeTpNF { [XmlEnum("0")] Item0, [XmlEnum("1")] Item1 }

    /// <summary>Retrato e paisagem valem 0 e 1 (o DanfeIF só aceita esses).</summary>
    public enum TNFeInfNFeIdeTpImp
    {
        /// <summary>
        /// The text 1 gives Item1, value 0, and the text 2 gives Item2, value 1. Item0 has value
        /// 100 and is ignored by the serializer, so no element text produces it.
        /// </summary>
        [XmlEnum("1")] Item1, [XmlEnum("2")] Item2,
        [XmlIgnore] Item0 = 100,
    }

    public enum TNFeInfNFeIdeTpEmis
    {
        /// <summary>
        /// Only 1 to 5 deserialize; any other tpEmis fails.
        /// </summary>
        [XmlEnum("1")] Item1, [XmlEnum("2")] Item2, [XmlEnum("3")] Item3, [XmlEnum("4")] Item4, [XmlEnum("5")] Item5,
    }

    public enum Torig
    {
        /// <summary>
        /// Only 0, 1 and 2 are accepted; any other origin code fails deserialization.
        /// </summary>
        [XmlEnum("0")] Item0, [XmlEnum("1")] Item1, [XmlEnum("2")] Item2,
    }

    public enum TNFeInfNFeDetImpostoICMSICMS00CST { [XmlEnum("00")] Item00 }
    public enum TNFeInfNFeDetImpostoICMSICMS10CST { [XmlEnum("10")] Item10 }
    public enum TNFeInfNFeDetImpostoICMSICMS20CST { [XmlEnum("20")] Item20 }
    public enum TNFeInfNFeDetImpostoICMSICMS30CST { [XmlEnum("30")] Item30 }
    /// <summary>
    /// ICMS40 is the one group accepting several CST texts: 40, 41 and 50.
    /// </summary>
    public enum TNFeInfNFeDetImpostoICMSICMS40CST { [XmlEnum("40")] Item40, [XmlEnum("41")] Item41, [XmlEnum("50")] Item50 }
    public enum TNFeInfNFeDetImpostoICMSICMS51CST { [XmlEnum("51")] Item51 }
    public enum TNFeInfNFeDetImpostoICMSICMS60CST { [XmlEnum("60")] Item60 }
    public enum TNFeInfNFeDetImpostoICMSICMS70CST { [XmlEnum("70")] Item70 }
    public enum TNFeInfNFeDetImpostoICMSICMS90CST { [XmlEnum("90")] Item90 }
    /// <summary>
    /// Member names must equal the CNPJ and CPF element names listed on the Item properties,
    /// because the serializer matches the choice by name.
    /// </summary>
    public enum ItemChoiceType { CNPJ, CPF }
    /// <summary>
    /// VBC is an alias sharing vBC's value, 2, and vIPI has value 100, which matches no element.
    /// Both are ignored, so the choice mapping holds only the four real element names, while code
    /// can still compare against either alias.
    /// </summary>
    public enum ItemsChoiceType { pIPI, qUnid, vBC, vUnid, [XmlIgnore] VBC = vBC, [XmlIgnore] vIPI = 100 }

    public enum TNFeInfNFeDetProdVeicProdVIN { R, N }

    /// <summary>
    /// Only 0 to 3 are accepted for tpOp.
    /// </summary>
    public enum TNFeInfNFeDetProdVeicProdTpOp { [XmlEnum("0")] Item0, [XmlEnum("1")] Item1, [XmlEnum("2")] Item2, [XmlEnum("3")] Item3 }

    public enum TNFeInfNFeDetProdVeicProdCondVeic
    {
        /// <summary>
        /// The texts 1 to 3 map to Item1 to Item3. The named aliases share those values (Acabado
        /// equals Item1), so code can use either name, and XmlIgnore keeps the serializer from
        /// seeing their repeated XmlEnum texts.
        /// </summary>
        [XmlEnum("1")] Item1, [XmlEnum("2")] Item2, [XmlEnum("3")] Item3,
        [XmlIgnore, XmlEnum("1")] Acabado = Item1, [XmlIgnore, XmlEnum("1")] acabado = Item1,
        [XmlIgnore, XmlEnum("2")] Inacabado = Item2, [XmlIgnore, XmlEnum("2")] inacabado = Item2,
        [XmlIgnore, XmlEnum("3")] Semiacabado = Item3, [XmlIgnore, XmlEnum("3")] semimontado = Item3,
        /// <summary>
        /// Value 100 with no mapped text, so a deserialized vehicle never carries Item0.
        /// </summary>
        [XmlIgnore] Item0 = 100,
    }

    public enum TNFeInfNFeTranspModFrete
    {
        [XmlEnum("0")] Item0, [XmlEnum("1")] Item1,
    }
}
