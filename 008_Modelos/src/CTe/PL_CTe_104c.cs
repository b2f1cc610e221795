/*
 * XmlSerializer model for a processed CT-e, where cteProc holds the document (CTe, infCte) and its
 * authorization (protCTe, infProt); CTeConsultasSW creates this root for
 * "versao_schema_alternativa". Every type sits in the portalfiscal cte namespace. Leaf values are
 * strings, so dates, amounts and codes arrive exactly as written and parsing is left to the
 * reader. Two members carry a choice: parties tell CNPJ from CPF through ItemElementName, and the
 * ICMS group stores one of seven classes in an object-typed Item.
 */
using System;
using System.Xml.Serialization;

// CT-e layout 1.04 (PL_CTe_104c), the members the DACTE reads; other elements are skipped.
namespace EnotaCTe.Modelos.MSEFAZ.PL_CTe_104c
{
    /// <summary>
    /// Deserialize accepts only a root element named cteProc in the cte namespace; any other root
    /// throws InvalidOperationException.
    /// </summary>
    [Serializable, XmlType(Namespace = "http://www.portalfiscal.inf.br/cte")]
    [XmlRoot("cteProc", Namespace = "http://www.portalfiscal.inf.br/cte", IsNullable = false)]
    public class cteProc
    {
        public TCTe CTe { get; set; }
        /// <summary>
        /// Null when the input has no protCTe element, so readers must check it before reaching
        /// infProt.
        /// </summary>
        public TProtCTe protCTe { get; set; }
        /// <summary>
        /// Kept as written; the serializer does not check it against this layout.
        /// </summary>
        [XmlAttribute] public string versao { get; set; }
    }

    [Serializable, XmlType(Namespace = "http://www.portalfiscal.inf.br/cte")]
    public class TCTe
    {
        public TCTeInfCte infCte { get; set; }
    }

    [Serializable, XmlType(Namespace = "http://www.portalfiscal.inf.br/cte")]
    public class TCTeInfCte
    {
        public TCTeInfCteIde ide { get; set; }
        public TCTeInfCteEmit emit { get; set; }
        /// <summary>
        /// Four roles share TCTeInfCteParte, and each one is null when its element is absent.
        /// </summary>
        public TCTeInfCteParte rem { get; set; }
        public TCTeInfCteParte exped { get; set; }
        public TCTeInfCteParte receb { get; set; }
        public TCTeInfCteParte dest { get; set; }
        public TCTeInfCteVPrest vPrest { get; set; }
        public TCTeInfCteImp imp { get; set; }
        public TCTeInfCteInfCTeNorm infCTeNorm { get; set; }
        [XmlAttribute] public string versao { get; set; }
        /// <summary>
        /// Read from the Id attribute of infCte; DataType ID only marks it as xs:ID, and the member
        /// stays a plain string.
        /// </summary>
        [XmlAttribute(DataType = "ID")] public string Id { get; set; }
    }

    [Serializable, XmlType(Namespace = "http://www.portalfiscal.inf.br/cte")]
    public class TCTeInfCteIde
    {
        /// <summary>
        /// All identification fields are strings, so a value such as "0012" keeps its leading
        /// zeros.
        /// </summary>
        public string CFOP { get; set; }
        public string natOp { get; set; }
        public string mod { get; set; }
        public string serie { get; set; }
        public string nCT { get; set; }
        /// <summary>
        /// Not parsed to DateTime, so any timezone offset or fraction in the text is kept as
        /// written.
        /// </summary>
        public string dhEmi { get; set; }
        public string tpAmb { get; set; }
        public string modal { get; set; }
        public string xMunIni { get; set; }
        public string UFIni { get; set; }
        public string xMunFim { get; set; }
        public string UFFim { get; set; }
        /// <summary>
        /// toma03 and toma4 are separate members; when the XML has only one of them, the other
        /// stays null, so check both.
        /// </summary>
        public TCTeInfCteIdeToma03 toma03 { get; set; }
        /// <summary>
        /// Reuses the shared party type, and the taker's address arrives in enderToma.
        /// </summary>
        public TCTeInfCteParte toma4 { get; set; }
    }

    [Serializable, XmlType(Namespace = "http://www.portalfiscal.inf.br/cte")]
    public class TCTeInfCteIdeToma03
    {
        public string toma { get; set; }
    }

    [Serializable, XmlType(Namespace = "http://www.portalfiscal.inf.br/cte")]
    public class TCTeInfCteEmit
    {
        /// <summary>
        /// The emitter has a plain CNPJ member, without the CPF choice the parties have.
        /// </summary>
        public string CNPJ { get; set; }
        public string IE { get; set; }
        public string xNome { get; set; }
        public string xFant { get; set; }
        public TEndereco enderEmit { get; set; }
    }

    /// <summary>
    /// rem, exped, receb, dest and toma4: CNPJ carries either the CNPJ or the CPF element.
    /// </summary>
    [Serializable, XmlType(Namespace = "http://www.portalfiscal.inf.br/cte")]
    public class TCTeInfCteParte
    {
        /// <summary>
        /// Reading sets ItemElementName to the element actually found. Writing uses ItemElementName
        /// to name the element, and because CNPJ is the enum's zero value, a new instance writes
        /// CNPJ unless it is set.
        /// </summary>
        [XmlElement("CNPJ", typeof(string)), XmlElement("CPF", typeof(string)), XmlChoiceIdentifier("ItemElementName")]
        public string CNPJ { get; set; }
        [XmlIgnore] public ItemChoiceType ItemElementName { get; set; }
        public string IE { get; set; }
        public string xNome { get; set; }
        public string xFant { get; set; }
        public string fone { get; set; }
        /// <summary>
        /// Address elements are matched by name, so an enderReme child fills enderReme and the
        /// other four stay null.
        /// </summary>
        public TEndereco enderReme { get; set; }
        public TEndereco enderExped { get; set; }
        public TEndereco enderReceb { get; set; }
        public TEndereco enderDest { get; set; }
        public TEndereco enderToma { get; set; }
        public string email { get; set; }
    }

    /// <summary>
    /// Member names must equal the element names CNPJ and CPF, because XmlChoiceIdentifier maps
    /// elements to enum members by name. IncludeInSchema false keeps the enum out of generated
    /// schemas.
    /// </summary>
    [Serializable, XmlType(Namespace = "http://www.portalfiscal.inf.br/cte", IncludeInSchema = false)]
    public enum ItemChoiceType { CNPJ, CPF }

    [Serializable, XmlType(Namespace = "http://www.portalfiscal.inf.br/cte")]
    public class TEndereco
    {
        public string xLgr { get; set; }
        public string nro { get; set; }
        public string xCpl { get; set; }
        public string xBairro { get; set; }
        public string cMun { get; set; }
        public string xMun { get; set; }
        public string CEP { get; set; }
        public string UF { get; set; }
        public string cPais { get; set; }
        public string xPais { get; set; }
    }

    [Serializable, XmlType(Namespace = "http://www.portalfiscal.inf.br/cte")]
    public class TCTeInfCteVPrest
    {
        /// <summary>
        /// Amounts stay as text with a dot as the decimal separator. Parsing "1500.00" under pt-BR
        /// culture reads the dot as a group separator and gives 150000, so parse with
        /// InvariantCulture.
        /// </summary>
        public string vTPrest { get; set; }
        public string vRec { get; set; }
        /// <summary>
        /// Each Comp element sits directly under vPrest with no wrapper, and together they fill
        /// this array in document order.
        /// </summary>
        [XmlElement("Comp")] public TCTeInfCteVPrestComp[] Comp { get; set; }
    }

    [Serializable, XmlType(Namespace = "http://www.portalfiscal.inf.br/cte")]
    public class TCTeInfCteVPrestComp
    {
        public string xNome { get; set; }
        public string vComp { get; set; }
    }

    [Serializable, XmlType(Namespace = "http://www.portalfiscal.inf.br/cte")]
    public class TCTeInfCteImp
    {
        /// <summary>
        /// The element is named ICMS but typed TImp; the actual tax group sits one level down in
        /// Item.
        /// </summary>
        public TImp ICMS { get; set; }
        public string infAdFisco { get; set; }
    }

    [Serializable, XmlType(Namespace = "http://www.portalfiscal.inf.br/cte")]
    public class TImp
    {
        /// <summary>
        /// The child element's name picks the class, so ICMS20 yields a TImpICMS20. Callers must
        /// type-test Item, which stays null when no listed element is present.
        /// </summary>
        [XmlElement("ICMS00", typeof(TImpICMS00)), XmlElement("ICMS20", typeof(TImpICMS20)), XmlElement("ICMS45", typeof(TImpICMS45)),
         XmlElement("ICMS60", typeof(TImpICMS60)), XmlElement("ICMS90", typeof(TImpICMS90)), XmlElement("ICMSOutraUF", typeof(TImpICMSOutraUF)),
         XmlElement("ICMSSN", typeof(TImpICMSSN))]
        public object Item { get; set; }
    }

    /// <summary>
    /// CST is an enum, so a code other than the one declared for the group makes Deserialize throw
    /// InvalidOperationException.
    /// </summary>
    [Serializable, XmlType(Namespace = "http://www.portalfiscal.inf.br/cte")]
    public class TImpICMS00 { public TImpICMS00CST CST { get; set; } public string vBC { get; set; } public string pICMS { get; set; } public string vICMS { get; set; } }
    [Serializable, XmlType(Namespace = "http://www.portalfiscal.inf.br/cte")]
    public class TImpICMS20 { public TImpICMS20CST CST { get; set; } public string pRedBC { get; set; } public string vBC { get; set; } public string pICMS { get; set; } public string vICMS { get; set; } }
    [Serializable, XmlType(Namespace = "http://www.portalfiscal.inf.br/cte")]
    public class TImpICMS45 { public TImpICMS45CST CST { get; set; } }
    [Serializable, XmlType(Namespace = "http://www.portalfiscal.inf.br/cte")]
    public class TImpICMS60 { public TImpICMS60CST CST { get; set; } public string vBCSTRet { get; set; } public string vICMSSTRet { get; set; } public string pICMSSTRet { get; set; } public string vCred { get; set; } }
    [Serializable, XmlType(Namespace = "http://www.portalfiscal.inf.br/cte")]
    public class TImpICMS90 { public TImpICMS90CST CST { get; set; } public string pRedBC { get; set; } public string vBC { get; set; } public string pICMS { get; set; } public string vICMS { get; set; } public string vCred { get; set; } }
    [Serializable, XmlType(Namespace = "http://www.portalfiscal.inf.br/cte")]
    public class TImpICMSOutraUF { public TImpICMSOutraUFCST CST { get; set; } public string pRedBCOutraUF { get; set; } public string vBCOutraUF { get; set; } public string pICMSOutraUF { get; set; } public string vICMSOutraUF { get; set; } }
    [Serializable, XmlType(Namespace = "http://www.portalfiscal.inf.br/cte")]
    public class TImpICMSSN { public TImpICMSSNIndSN indSN { get; set; } }

    /// <summary>
    /// XmlEnum supplies the wire text because member names cannot start with a digit; this group
    /// accepts only "00".
    /// </summary>
    [Serializable, XmlType(Namespace = "http://www.portalfiscal.inf.br/cte")]
    public enum TImpICMS00CST { [XmlEnum("00")] Item00 }
    [Serializable, XmlType(Namespace = "http://www.portalfiscal.inf.br/cte")]
    public enum TImpICMS20CST { [XmlEnum("20")] Item20 }
    /// <summary>
    /// One class covers three codes: "40", "41" and "51" map to Item40, Item41 and Item51.
    /// </summary>
    [Serializable, XmlType(Namespace = "http://www.portalfiscal.inf.br/cte")]
    public enum TImpICMS45CST { [XmlEnum("40")] Item40, [XmlEnum("41")] Item41, [XmlEnum("51")] Item51 }
    [Serializable, XmlType(Namespace = "http://www.portalfiscal.inf.br/cte")]
    public enum TImpICMS60CST { [XmlEnum("60")] Item60 }
    [Serializable, XmlType(Namespace = "http://www.portalfiscal.inf.br/cte")]
    public enum TImpICMS90CST { [XmlEnum("90")] Item90 }
    /// <summary>
    /// Uses the same code "90" as ICMS90; the two are told apart only by element name, not by CST.
    /// </summary>
    [Serializable, XmlType(Namespace = "http://www.portalfiscal.inf.br/cte")]
    public enum TImpICMSOutraUFCST { [XmlEnum("90")] Item90 }
    [Serializable, XmlType(Namespace = "http://www.portalfiscal.inf.br/cte")]
    public enum TImpICMSSNIndSN { [XmlEnum("1")] Item1 }

    [Serializable, XmlType(Namespace = "http://www.portalfiscal.inf.br/cte")]
    public class TCTeInfCteInfCTeNorm
    {
        public TCTeInfCteInfCTeNormInfCarga infCarga { get; set; }
    }

    [Serializable, XmlType(Namespace = "http://www.portalfiscal.inf.br/cte")]
    public class TCTeInfCteInfCTeNormInfCarga
    {
        public string vCarga { get; set; }
        public string proPred { get; set; }
        public string xOutCat { get; set; }
        /// <summary>
        /// Each infQ element repeats directly under infCarga and fills this array in document
        /// order.
        /// </summary>
        [XmlElement("infQ")] public TCTeInfCteInfCTeNormInfCargaInfQ[] infQ { get; set; }
    }

    [Serializable, XmlType(Namespace = "http://www.portalfiscal.inf.br/cte")]
    public class TCTeInfCteInfCTeNormInfCargaInfQ
    {
        public string cUnid { get; set; }
        public string tpMed { get; set; }
        public string qCarga { get; set; }
    }

    [Serializable, XmlType(Namespace = "http://www.portalfiscal.inf.br/cte")]
    public class TProtCTe
    {
        public TProtCTeInfProt infProt { get; set; }
        [XmlAttribute] public string versao { get; set; }
    }

    [Serializable, XmlType(Namespace = "http://www.portalfiscal.inf.br/cte")]
    public class TProtCTeInfProt
    {
        public string tpAmb { get; set; }
        public string chCTe { get; set; }
        public string dhRecbto { get; set; }
        public string nProt { get; set; }
        public string cStat { get; set; }
        public string xMotivo { get; set; }
    }
}
