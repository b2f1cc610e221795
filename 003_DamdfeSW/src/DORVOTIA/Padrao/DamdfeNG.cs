/*
 * Builds the typed dsDamdfe DataSet that feeds the DAMDFE report from an already deserialized
 * mdfeProc. It fills one IdentificacaoMDFe row with emitter, header, additional-information,
 * access-key and protocol data, and one dadosEmitente row with the totals. For the road modal it
 * also fills one dadosModal row. Before that it turns the modal item into an XmlElement and reads
 * it back as a rodo object. The current thread's culture is switched to pt-BR and stays that way
 * after the call, so the date and number formatting below depend on it.
 */
using System;
using System.Xml;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using EnotaMDFe.Modelos.MSEFAZ.PL_MDFe_100a;
using Modelos;
using QuaneVia;

namespace DamdfeSW.DORVOTIA.Padrao
{
    //Classe que gera o DataSet
    public class DamdfeNG
    {

        public DamdfeNG() { }

        /// <summary>
        /// Fills each table with at most one row and returns the DataSet undisposed, so the caller
        /// owns it. It mutates the infModal.Item of the passed mdfeProc.
        /// </summary>
        public static dsDamdfe geraDamdfeDataSet(
            EnotaMDFe.Modelos.MSEFAZ.PL_MDFe_100a.mdfeProc MDFeProc,
            byte[] logotipo,
            TClienteWebR cliente)
        {
            dsDamdfe ds = new dsDamdfe();
            // The culture is only replaced when it differs, and it is never restored.
            if (Thread.CurrentThread.CurrentCulture.Name != "pt-BR")
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("pt-BR");
                Thread.CurrentThread.CurrentUICulture = CultureInfo.CreateSpecificCulture("pt-BR");
            }
            DataRow drIde = ds.Tables["IdentificacaoMDFe"].NewRow();

            #region Identificação do MDFe

            drIde["INCONDMDF"] = "1";
            drIde["emit_nome"] = MDFeProc.MDFe.infMDFe.emit.xNome;
            drIde["emit_cnpj"] = Conversao.StringToCNPJ(MDFeProc.MDFe.infMDFe.emit.CNPJ);
            drIde["emit_ie"] = MDFeProc.MDFe.infMDFe.emit.IE;
            drIde["emit_xLgr"] = MDFeProc.MDFe.infMDFe.emit.enderEmit.xLgr;
            drIde["emit_nro"] = MDFeProc.MDFe.infMDFe.emit.enderEmit.nro;
            drIde["emit_xBairro"] = MDFeProc.MDFe.infMDFe.emit.enderEmit.xBairro;
            drIde["emit_UF"] = MDFeProc.MDFe.infMDFe.emit.enderEmit.UF;
            drIde["emit_xMun"] = MDFeProc.MDFe.infMDFe.emit.enderEmit.xMun;

            drIde["logotipo"] = logotipo;

            // Drops the "Item" prefix from the enum member name, so a member named Item01 is
            // written as "01".
            drIde["mdfModelo"] = MDFeProc.MDFe.infMDFe.ide.mod.ToString().Replace("Item", "");
            drIde["mdfSerie"] = MDFeProc.MDFe.infMDFe.ide.serie;
            drIde["mdfNumero"] = MDFeProc.MDFe.infMDFe.ide.nMDF;
            // dhEmi is parsed under the pt-BR culture just set, then written in a fixed day-first
            // format with seconds.
            drIde["dhEmi"] = Convert.ToDateTime(MDFeProc.MDFe.infMDFe.ide.dhEmi).ToString("dd/MM/yyyy HH:mm:ss");
            drIde["procEmi"] = MDFeProc.MDFe.infMDFe.ide.procEmi;
            drIde["TPAMBHOMOLOGACAO"] = MDFeProc.MDFe.infMDFe.ide.tpAmb;
            string CodBarra = string.Empty;
            // CodigoBarraRodape is only assigned when infAdic exists; otherwise it stays DBNull.
            // When both texts are present the Fisco text comes first, and each part ends with a
            // line break.
            if (MDFeProc.MDFe.infMDFe.infAdic != null)
            {
                if (!string.IsNullOrEmpty(MDFeProc.MDFe.infMDFe.infAdic.infAdFisco))
                {
                    StringBuilder sbFisco = new StringBuilder();
                    sbFisco.Append("Informações adicionais de interesse do Fisco: ");
                    sbFisco.Append(MDFeProc.MDFe.infMDFe.infAdic.infAdFisco);
                    sbFisco.AppendLine();
                    CodBarra = sbFisco.ToString();
                }
                if (!string.IsNullOrEmpty(MDFeProc.MDFe.infMDFe.infAdic.infCpl))
                {
                    StringBuilder sbComplementar = new StringBuilder();
                    sbComplementar.Append("Informações complementares de interesse do contribuinte: ");
                    sbComplementar.Append(MDFeProc.MDFe.infMDFe.infAdic.infCpl);
                    sbComplementar.AppendLine();
                    CodBarra += sbComplementar.ToString();
                }
                drIde["CodigoBarraRodape"] = CodBarra;
            }

            // Strips the "MDFe" prefix and inserts a space after every four characters, for ten
            // insertions in all. For example, a 44-digit key becomes eleven groups of four joined
            // by ten spaces, 54 characters long. The key needs at least 40 characters, or Insert
            // throws ArgumentOutOfRangeException at the last step.
            string TempCodBarra = MDFeProc.MDFe.infMDFe.Id.Replace("MDFe", "");

            for (int i = 4; i < 50; i = i + 5)
            {
                TempCodBarra = TempCodBarra.Insert(i, " ");
            }
            drIde["mdfCodBarra"] = TempCodBarra;

            drIde["mdfProtocolo"] = MDFeProc.protMDFe.infProt.nProt + " " + MDFeProc.protMDFe.infProt.dhRecbto;

            #endregion

            ds.Tables["IdentificacaoMDFe"].Rows.Add(drIde);

            // Totais
            DataRow drTotais = ds.Tables["dadosEmitente"].NewRow();

            #region Totais
            drTotais["INCONDMDF"] = "1";
            // Each document count in tot is written to a dadosEmitente column. An empty or null
            // count is shown as "NÃO INFORMADO".
            drTotais["EmitenteNomeFantasia"] = !string.IsNullOrEmpty(MDFeProc.MDFe.infMDFe.tot.qCTe) ? MDFeProc.MDFe.infMDFe.tot.qCTe : "NÃO INFORMADO";
            drTotais["EmitenteEnderecoCompleto"] = !string.IsNullOrEmpty(MDFeProc.MDFe.infMDFe.tot.qCT) ? MDFeProc.MDFe.infMDFe.tot.qCT : "NÃO INFORMADO";
            drTotais["EmitenteEnderecoBairro"] = !string.IsNullOrEmpty(MDFeProc.MDFe.infMDFe.tot.qNFe) ? MDFeProc.MDFe.infMDFe.tot.qNFe : "NÃO INFORMADO";
            drTotais["EmitenteEnderecoMunicipio"] = !string.IsNullOrEmpty(MDFeProc.MDFe.infMDFe.tot.qNF) ? MDFeProc.MDFe.infMDFe.tot.qNF : "NÃO INFORMADO";
            // The XML decimal uses '.', so it is parsed invariant; N2 under pt-BR gives a dot for
            // thousands and a comma for decimals, for example 1234.5 becomes "1.234,50".
            drTotais["EmitenteEnderecoCEP"] = string.Format("{0:N2}", Convert.ToDecimal(MDFeProc.MDFe.infMDFe.tot.vCarga, CultureInfo.InvariantCulture));
            // Only units Item01 and Item02 are mapped; any other unit leaves EmitenteEnderecoUF as
            // DBNull.
            switch (MDFeProc.MDFe.infMDFe.tot.cUnid)
            {
                case TMDFeInfMDFeTotCUnid.Item01:
                    drTotais["EmitenteEnderecoUF"] = "KG";
                    break;
                case TMDFeInfMDFeTotCUnid.Item02:
                    drTotais["EmitenteEnderecoUF"] = "TON";
                    break;
            }
            ds.Tables["dadosEmitente"].Rows.Add(drTotais);
            #endregion

            // The modal item is serialized through dynamic dispatch, whatever its runtime type is.
            // It is then stored back as an XmlElement, so the OuterXml read in the road case
            // always finds an XmlElement.
            XmlDocument docModal = new XmlDocument();
            docModal.LoadXml(SerializacaoXml.Serializa((dynamic)MDFeProc.MDFe.infMDFe.infModal.Item));
            XmlElement element = docModal.DocumentElement;
            MDFeProc.MDFe.infMDFe.infModal.Item = element;

            #region Modal

            // Only modal Item01 is turned into a dadosModal row; any other modal leaves that table
            // empty.
            switch (MDFeProc.MDFe.infMDFe.ide.modal)
            {
                case TModalMD.Item01:
                    EnotaMDFe.Modelos.MSEFAZ.PL_MDFe_100a.Modal.rodo modalRodo =
                        (EnotaMDFe.Modelos.MSEFAZ.PL_MDFe_100a.Modal.rodo)
                        SerializacaoXml.Deserializa(
                        ((dynamic)MDFeProc.MDFe.infMDFe.infModal.Item).OuterXml, new EnotaMDFe.Modelos.MSEFAZ.PL_MDFe_100a.Modal.rodo());

                    // Modal
                    DataRow drModal = ds.Tables["dadosModal"].NewRow();

                    drModal["INCONDMDF"] = "1";

                    drModal["RodoRNTRC"] = modalRodo.RNTRC;

                    // The prefixed CIOT text is replaced by the owner's RNTRC further down when
                    // veicTracao.prop is present.
                    drModal["RodoCIOT"] = "CIOT: " + modalRodo.CIOT;

                    drModal["RodoPlaca"] = modalRodo.veicTracao.placa;

                    if (modalRodo.disp != null)
                    {
                        if (modalRodo.disp.Length > 0)
                        {
                            // Each entry appends its value plus " | " to the running column text,
                            // so the text ends with a trailing separator. The first append starts
                            // from DBNull, which string.Concat turns into an empty string.
                            foreach (var item in modalRodo.disp)
                            {
                                drModal["RodoVeicTracaoPlaca"] = string.Concat(drModal["RodoVeicTracaoPlaca"],
                                        Conversao.StringToCNPJ(item.CNPJForn), " | ");

                                drModal["RodoVeicTracaoRenavam"] = string.Concat(drModal["RodoVeicTracaoRenavam"],
                                        Conversao.StringToCNPJ(item.CNPJPg), " | ");

                                drModal["RodoVeicTracaoTara"] = string.Concat(drModal["RodoVeicTracaoTara"],
                                        item.nCompra, " | ");
                            }
                        }
                    }

                    if (modalRodo.veicTracao != null)
                    {
                        if (modalRodo.veicTracao.condutor != null)
                        {
                            if (modalRodo.veicTracao.condutor.Length > 0)
                            {
                                foreach (var condutor in modalRodo.veicTracao.condutor)
                                {
                                    // Driver names and CPFs build up in two parallel " |
                                    // "-separated lists, one entry per condutor, in array order.
                                    drModal["emit_nome"] = drModal["emit_nome"] + condutor.xNome + " | ";

                                    drModal["RodoCondutorCPF"] = drModal["RodoCondutorCPF"] + Conversao.StringToCPF(condutor.CPF) + " | ";
                                }
                            }
                        }

                        if (modalRodo.veicTracao.prop != null)
                        {
                            drModal["RodoCIOT"] = modalRodo.veicTracao.prop.RNTRC;
                        }
                    }
                    ds.Tables["dadosModal"].Rows.Add(drModal);
                    break;

                default:
                    break;
            }

            #endregion

            return ds;
        }
    }
}
