/*
 * Maps a processed MDF-e document, meaning the manifest plus its authorization protocol, onto
 * classes for XmlSerializer. mdfeProc is the root, and its MDFe and protMDFe branches nest down to
 * the identification, issuer, totals and protocol fields. Every class carries the mdfe namespace
 * in its XmlType, so child elements are matched as qualified names in that namespace. The modal
 * section is not typed in this mapping: infModal keeps its child as raw XML. The rodo classes in
 * the nested Modal namespace form a second mapping, with their own XmlRoot, that a serializer can
 * apply to that element.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

// MDF-e layout 1.00 (PL_MDFe_100a), the members the DAMDFE reads; other elements are skipped.
namespace EnotaMDFe.Modelos.MSEFAZ.PL_MDFe_100a
{
    /// <summary>
    /// Deserialization must start at an mdfeProc element in the mdfe namespace; any other root
    /// makes XmlSerializer throw InvalidOperationException.
    /// </summary>
    [Serializable, XmlType(Namespace = "http://www.portalfiscal.inf.br/mdfe")]
    [XmlRoot("mdfeProc", Namespace = "http://www.portalfiscal.inf.br/mdfe", IsNullable = false)]
    public class mdfeProc
    {
        public TMDFe MDFe { get; set; }
        public TProtMDFe protMDFe { get; set; }
        /// <summary>
        /// Attributes are read unqualified, so this is the plain versao attribute on mdfeProc,
        /// separate from the versao on infMDFe and on protMDFe.
        /// </summary>
        [XmlAttribute] public string versao { get; set; }
    }

    [Serializable, XmlType(Namespace = "http://www.portalfiscal.inf.br/mdfe")]
    public class TMDFe
    {
        public TMDFeInfMDFe infMDFe { get; set; }
    }

    [Serializable, XmlType(Namespace = "http://www.portalfiscal.inf.br/mdfe")]
    public class TMDFeInfMDFe
    {
        public TMDFeInfMDFeIde ide { get; set; }
        public TMDFeInfMDFeEmit emit { get; set; }
        public TMDFeInfMDFeInfModal infModal { get; set; }
        public TMDFeInfMDFeTot tot { get; set; }
        public TMDFeInfMDFeInfAdic infAdic { get; set; }
        [XmlAttribute] public string versao { get; set; }
        [XmlAttribute(DataType = "ID")] public string Id { get; set; }
    }

    [Serializable, XmlType(Namespace = "http://www.portalfiscal.inf.br/mdfe")]
    public class TMDFeInfMDFeIde
    {
        public string cUF { get; set; }
        /// <summary>
        /// An absent tpAmb leaves the default member Item1, so a missing element reads the same as
        /// the text 1.
        /// </summary>
        public TAmb tpAmb { get; set; }
        public string tpEmit { get; set; }
        /// <summary>
        /// Only the text 58 maps to a member; any other mod value fails the whole deserialization,
        /// while the string fields beside it accept any text.
        /// </summary>
        public TModMD mod { get; set; }
        public string serie { get; set; }
        public string nMDF { get; set; }
        public string cMDF { get; set; }
        public string cDV { get; set; }
        /// <summary>
        /// The element text must be 1 to 4 without a leading zero: 1 gives Item01, but 01 matches
        /// no XmlEnum and fails, even though the member names carry the zero.
        /// </summary>
        public TModalMD modal { get; set; }
        /// <summary>
        /// Kept as the raw text, so an offset such as -03:00 survives unchanged, unlike dhRecbto in
        /// the protocol, which is parsed into a DateTime.
        /// </summary>
        public string dhEmi { get; set; }
        public string tpEmis { get; set; }
        public TMDFeInfMDFeIdeProcEmi procEmi { get; set; }
        public string verProc { get; set; }
        public string UFIni { get; set; }
        public string UFFim { get; set; }
    }

    [Serializable, XmlType(Namespace = "http://www.portalfiscal.inf.br/mdfe")]
    public enum TAmb { [XmlEnum("1")] Item1, [XmlEnum("2")] Item2 }

    [Serializable, XmlType(Namespace = "http://www.portalfiscal.inf.br/mdfe")]
    public enum TModMD { [XmlEnum("58")] Item58 }

    [Serializable, XmlType(Namespace = "http://www.portalfiscal.inf.br/mdfe")]
    public enum TModalMD { [XmlEnum("1")] Item01, [XmlEnum("2")] Item02, [XmlEnum("3")] Item03, [XmlEnum("4")] Item04 }

    /// <summary>
    /// Only 0 and 3 are accepted; any other procEmi text fails deserialization.
    /// </summary>
    [Serializable, XmlType(Namespace = "http://www.portalfiscal.inf.br/mdfe")]
    public enum TMDFeInfMDFeIdeProcEmi { [XmlEnum("0")] Item0, [XmlEnum("3")] Item3 }

    [Serializable, XmlType(Namespace = "http://www.portalfiscal.inf.br/mdfe")]
    public class TMDFeInfMDFeEmit
    {
        public string CNPJ { get; set; }
        public string IE { get; set; }
        public string xNome { get; set; }
        public string xFant { get; set; }
        public TEndeEmi enderEmit { get; set; }
    }

    [Serializable, XmlType(Namespace = "http://www.portalfiscal.inf.br/mdfe")]
    public class TEndeEmi
    {
        public string xLgr { get; set; }
        public string nro { get; set; }
        public string xCpl { get; set; }
        public string xBairro { get; set; }
        public string cMun { get; set; }
        public string xMun { get; set; }
        public string CEP { get; set; }
        public string UF { get; set; }
        public string fone { get; set; }
        public string email { get; set; }
    }

    /// <summary>
    /// The modal's own element (rodo, aereo, aquav or ferrov) is kept as XML.
    /// </summary>
    [Serializable, XmlType(Namespace = "http://www.portalfiscal.inf.br/mdfe")]
    public class TMDFeInfMDFeInfModal
    {
        /// <summary>
        /// Any child of infModal that no member maps, which here is the modal's element, is
        /// captured whole with its namespace and content, so the rodo mapping can be run on it
        /// later.
        /// </summary>
        [XmlAnyElement] public XmlElement Item { get; set; }
        /// <summary>
        /// Read from infModal's own attribute, so the modal version is available without parsing
        /// Item.
        /// </summary>
        [XmlAttribute] public string versaoModal { get; set; }
    }

    [Serializable, XmlType(Namespace = "http://www.portalfiscal.inf.br/mdfe")]
    public class TMDFeInfMDFeTot
    {
        /// <summary>
        /// Totals stay as the XML text; for example, 15000.00 keeps its dot, and any numeric
        /// conversion is left to the reader.
        /// </summary>
        public string qCTe { get; set; }
        public string qCT { get; set; }
        public string qNFe { get; set; }
        public string qNF { get; set; }
        public string vCarga { get; set; }
        public TMDFeInfMDFeTotCUnid cUnid { get; set; }
        public string qCarga { get; set; }
    }

    /// <summary>
    /// Here the text needs two digits: 01 gives Item01 and 1 fails, the reverse of TModalMD.
    /// </summary>
    [Serializable, XmlType(Namespace = "http://www.portalfiscal.inf.br/mdfe")]
    public enum TMDFeInfMDFeTotCUnid { [XmlEnum("01")] Item01, [XmlEnum("02")] Item02 }

    [Serializable, XmlType(Namespace = "http://www.portalfiscal.inf.br/mdfe")]
    public class TMDFeInfMDFeInfAdic
    {
        public string infAdFisco { get; set; }
        public string infCpl { get; set; }
    }

    [Serializable, XmlType(Namespace = "http://www.portalfiscal.inf.br/mdfe")]
    public class TProtMDFe
    {
        public TProtMDFeInfProt infProt { get; set; }
        [XmlAttribute] public string versao { get; set; }
    }

    [Serializable, XmlType(Namespace = "http://www.portalfiscal.inf.br/mdfe")]
    public class TProtMDFeInfProt
    {
        public TAmb tpAmb { get; set; }
        public string verAplic { get; set; }
        public string chMDFe { get; set; }
        /// <summary>
        /// Parsed as xs:dateTime; text that is not a valid dateTime makes deserialization throw.
        /// </summary>
        public DateTime dhRecbto { get; set; }
        public string nProt { get; set; }
        public string digVal { get; set; }
        public string cStat { get; set; }
        public string xMotivo { get; set; }
    }
}

// The road modal (rodo), read from infModal's element.
namespace EnotaMDFe.Modelos.MSEFAZ.PL_MDFe_100a.Modal
{
    /// <summary>
    /// Being its own root, rodo can be read directly from the element kept in infModal.Item, which
    /// must be named rodo in the mdfe namespace.
    /// </summary>
    [Serializable, XmlType(Namespace = "http://www.portalfiscal.inf.br/mdfe")]
    [XmlRoot("rodo", Namespace = "http://www.portalfiscal.inf.br/mdfe", IsNullable = false)]
    public class rodo
    {
        public string RNTRC { get; set; }
        public string CIOT { get; set; }
        public rodoVeicTracao veicTracao { get; set; }
        /// <summary>
        /// Entries come from disp elements inside a single valePed wrapper; when valePed is absent
        /// the setter is never called and the array stays null.
        /// </summary>
        [XmlArray("valePed"), XmlArrayItem("disp")] public rodoValePedDisp[] disp { get; set; }
    }

    [Serializable, XmlType(Namespace = "http://www.portalfiscal.inf.br/mdfe")]
    public class rodoVeicTracao
    {
        public string cInt { get; set; }
        public string placa { get; set; }
        public string tara { get; set; }
        public rodoVeicTracaoProp prop { get; set; }
        /// <summary>
        /// condutor elements sit directly under veicTracao with no wrapper, and each repeat becomes
        /// one array entry in document order.
        /// </summary>
        [XmlElement("condutor")] public rodoVeicTracaoCondutor[] condutor { get; set; }
    }

    [Serializable, XmlType(Namespace = "http://www.portalfiscal.inf.br/mdfe")]
    public class rodoVeicTracaoProp
    {
        public string RNTRC { get; set; }
        public string xNome { get; set; }
    }

    [Serializable, XmlType(Namespace = "http://www.portalfiscal.inf.br/mdfe")]
    public class rodoVeicTracaoCondutor
    {
        public string xNome { get; set; }
        public string CPF { get; set; }
    }

    [Serializable, XmlType(Namespace = "http://www.portalfiscal.inf.br/mdfe")]
    public class rodoValePedDisp
    {
        public string CNPJForn { get; set; }
        public string CNPJPg { get; set; }
        public string nCompra { get; set; }
    }
}

namespace EnotaMDFe.Modelos.MSW
{
    /// <summary>MDF-e schema versions the library knows.</summary>
    public enum versaoMDFeSefazSchema { mdfe }
}
