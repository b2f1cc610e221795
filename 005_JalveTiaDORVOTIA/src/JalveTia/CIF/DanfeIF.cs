using Modelos;
using System;

using System.Linq;
using System.Data;
using System.Reflection;
using System.Xml;
using System.IO;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using EnotaNFe;
using QuaneVia;
using EnotaNFe.Modelos.MSW;


namespace JalveTia.CIF
{
    public class DanfeIF
    {
        public DanfeIF() { }

        /// <summary>
        /// Builds a TClienteWebR from a TClienteWeb, copying only the application list, schema name
        /// and users, then delegates to the other overload.
        /// </summary>
        public string GeraDANFE(string xmlNota, byte[] clienteLogotipo, bool LogoInteiro, TClienteWeb cliente)
        {
            try
            {
                TClienteWebR cliR = new TClienteWebR()
                {
                    ListaAplicacoes = cliente.ListaAplicacoes,
                };

                if (cliR.NFe == null)
                {
                    cliR.NFe = new TProjetoNFe();
                }
                if (cliR.NFe.Schema == null)
                {
                    cliR.NFe.Schema = new TSchema();
                }
                // cliente.NFe.Schema must be non-null on the source client, otherwise a
                // NullReferenceException is wrapped as EvbeRen below.
                cliR.NFe.Schema.NomeSchema = cliente.NFe.Schema.NomeSchema;

                cliR.UsuariosCliente = cliente.UsuarioCliente;
            
                return GeraDANFE(xmlNota, clienteLogotipo, LogoInteiro, cliR);
            }
            catch (EvbeRen)
            {
                throw;
            }
            catch (Exception exErro)
            {
                throw new EvbeRen(
                    DireitosAutorais.CodProce,
                    exErro,
                    DireitosAutorais.COD_PROGRAMA_015_16,
                    DireitosAutorais.INFORME_SUPORTE_TECNICO,
                    "Erro na geração do Danfe");
            }
        }

        /// <summary>
        /// Gera um DANFE com o XML da nota fiscal e o Logotipo do Emitente
        /// </summary>
        /// <param name="xmlNota"></param>
        /// <param name="clienteLogotipo"></param>
        /// <param name="cliente"></param>
        /// <returns></returns>
        public string GeraDANFE(string xmlNota, byte[] clienteLogotipo, bool LogoInteiro, TClienteWebR cliente)
        {
            try
            {
                XmlDocument xml = new XmlDocument();
                // Carrega o XML
                xml.LoadXml(xmlNota);
                // pega a versão do Schema do XML 
                string schemaNFe = getVersaoSchemaXML(xml) != DireitosAutorais.VERSAO_SCHEMA ?
                                   (getVersaoSchemaXML(xml) == DireitosAutorais.VERSAO_SCHEMA_NT ? DireitosAutorais.SCHEMA_NT : DireitosAutorais.VERSAO_SCHEMA_BASE)
                                   : DireitosAutorais.SCHEMA_ATUAL;
                // Cria a instancia de Propriedades 
                ConsultasSW Propriedades = new ConsultasSW(schemaNFe, TipoEvento.PadraoRetorno);

                // The root element name picks the branch. A bare NFe root is deserialized into
                // NfeProc.NFe, and an event root replaces the whole NfeProc.
                if (xml.DocumentElement.Name == "NFe")
                {
                    NFeSW NFeRes = new NFeSW(schemaNFe);

                    Propriedades.NfeProc.NFe = SerializacaoXml.Deserializa(xmlNota, NFeRes.NFe);

                    string tipoToConvert = Conversao.EnumToString(Propriedades.NfeProc.NFe.infNFe.ide.tpNF, Conversao.dropDownListTipoDado.valor);

                    // Only entry notes (tpNF matching TpNF.Entrada) get tpEmis re-mapped through
                    // the VALIDA_TPNF description lookup.
                    if (tipoToConvert == TpNF.Entrada.ToString())
                    {
                        Propriedades.NfeProc.NFe.infNFe.ide.tpEmis = getEnumByItemValue(Propriedades.NfeProc.NFe.infNFe.ide.tpEmis, DireitosAutorais.VALIDA_TPNF);
                    }
                }
                else if (xml.DocumentElement.Name == DireitosAutorais.TEV_ENVENTO)
                {
                    Propriedades.NfeProc = SerializacaoXml.Deserializa(xmlNota, Propriedades.NfeProc);

                    // Only cancellation events are accepted. Any other event type is rejected with
                    // its own error code.
                    if (Propriedades.NfeProc.evento.infEvento.tpEvento != DireitosAutorais.TP_EVENTO_CANCELAMENTO)
                    {
                        throw new EvbeRen(
                           DireitosAutorais.COD_ERRO_EVENTO,
                           null,
                           DireitosAutorais.DESC_ERRO_EVENTO,
                           DireitosAutorais.INFORME_SUPORTE_XML,
                            "Tpdo tipo de xml diferente do danfe.");
                    }
                }
                else
                {
                    throw new EvbeRen(
                        DireitosAutorais.COD_ERRO_TIPO_XML,
                        null,
                        DireitosAutorais.DESC_ERRO_TIPO_XML,
                        DireitosAutorais.INFORME_SUPORTE_XML,
                        "O xml não é uma Nota Fiscal ou Evento de Cacelamento");
                }

                // Pega a pasta do diretoriuo onde está o DANFE
                Assembly assembly = Assembly.GetExecutingAssembly();
                Type tipoRelatorio = null, tipoLeiaute = null;

                // Only tpImp 0 and 1 resolve a report type. Any other value leaves tipoRelatorio
                // null, so CreateInstance throws and the generic catch wraps it as EvbeRen.
                int tipoImpressao = (int)Propriedades.NfeProc.NFe.infNFe.ide.tpImp;
                switch (tipoImpressao)
                {
                    case 0:
                    case 1:
                        // The issuer layout is keyed by the first 8 CNPJ characters: CNPJ
                        // "12345678000195" looks up DIR_DLL_CLIENTE + "12345678" + SUFIXO_DANFE. A
                        // CNPJ shorter than 8 characters throws.
                        tipoRelatorio = assembly.GetType(DireitosAutorais.DIR_DLL_CLIENTE + Propriedades.NfeProc.NFe.infNFe.emit.CNPJ.Substring(0, 8) + DireitosAutorais.SUFIXO_DANFE);
                        tipoLeiaute = assembly.GetType(DireitosAutorais.DIR_VIEWER_CLIENTE + Propriedades.NfeProc.NFe.infNFe.emit.CNPJ.Substring(0, 8) + DireitosAutorais.SUFIXO_VIEWER);

                        // Only a missing report type triggers the default pair. The viewer type is
                        // looked up on its own and is not checked here.
                        if (tipoRelatorio == null)
                        {
                            // tpNF 0 uses the default type name with no suffix. Any other tpNF
                            // appends the SUFIXO_SAIDA suffix.
                            string sufixo = ((int)Propriedades.NfeProc.NFe.infNFe.ide.tpNF) == 0 ? String.Empty : DireitosAutorais.SUFIXO_SAIDA;

                            tipoRelatorio = assembly.GetType(DireitosAutorais.DIR_DLL + sufixo);
                            tipoLeiaute = assembly.GetType(DireitosAutorais.LEIAUTE_PADRAO);
                        }
                        break;
                }

                // The resolved type must derive from ReportDocument and have a public
                // parameterless constructor.
                ReportDocument relatorio = (ReportDocument)Activator.CreateInstance(tipoRelatorio);

                // Carrega o logotipo
                DataSet dadosDanfe = (DataSet)tipoLeiaute.InvokeMember(DireitosAutorais.CARREGA_LOGOTIPO,
                                                                  BindingFlags.InvokeMethod,
                                                                  null,
                                                                  null,
                                                                  new object[] { Propriedades.NfeProc, clienteLogotipo, cliente });
                // Jogo o DataSet no report passado que é a Proposidades 
                relatorio.SetDataSource(dadosDanfe);
                 
                relatorio.SetParameterValue(DireitosAutorais.PARAM_LOGO_INTEIRO, LogoInteiro);
                // Gera o pdf
                MemoryStream pdf = (MemoryStream)relatorio.ExportToStream(ExportFormatType.PortableDocFormat);

                dadosDanfe.Dispose();

                // The PDF bytes are already in the MemoryStream, so the report can be released
                // before encoding.
                relatorio.Close();
                relatorio.Dispose();

                //retorna o pdf codificado
                return Convert.ToBase64String(pdf.ToArray());
            }
            catch (EvbeRen)
            {
                // EvbeRen passes through unchanged so its codes are not wrapped a second time.
                throw;
            }
            catch (TargetInvocationException exErro)
            {
                // InvokeMember wraps whatever the viewer method throws. This rethrows the viewer's
                // own exception as is, not as EvbeRen.
                throw exErro.InnerException;
            }
            catch (Exception exErro)
            {
                throw new EvbeRen(
                    DireitosAutorais.CodProce,
                    exErro,
                    DireitosAutorais.COD_PROGRAMA_015_16,
                    DireitosAutorais.INFORME_SUPORTE_TECNICO,
                    "Erro na geração do Danfe");
            }
        }


        /// <summary>
        /// Pega a versão do Schema do xml
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        public String getVersaoSchemaXML(XmlDocument xml)
        {
            // Reads the version from the first infNFe element in document order. A missing element
            // or attribute throws NullReferenceException.
            return xml.GetElementsByTagName("infNFe")[0].Attributes.GetNamedItem(DireitosAutorais.ATTR_VERSAO).Value;
        }

        /// <summary>
        /// Testa se o item que é passado do ennum existe na enum de nota fiscal
        /// </summary>
        /// <param name="itemEnum">Objeto itemEnum de nota fiscal fiscal</param>
        /// <param name="item">item de teste</param>
        /// <returns>valor do item, item item default ou null</returns>
        public static Object getEnumByItemValue(dynamic itemEnum, string item)
        {
            // A null, empty or whitespace item returns itemEnum unchanged.
            if ((item != null) && (item.Trim().Length > 0))
            {
                if ((itemEnum != null) && (itemEnum.GetType() != null))
                {
                    FieldInfo[] arr = itemEnum.GetType().GetFields();

                    foreach (FieldInfo ret in arr)
                    {
                        // A field with attributes is matched only by its description property and
                        // never by name. Fields without attributes are matched by name. Both
                        // comparisons are trimmed and case-insensitive.
                        object[] atr = ret.GetCustomAttributes(true);
                        if (atr.Length > 0)
                        {
                            foreach (object itr in atr)
                            {
                                PropertyInfo descripton = itr.GetType().GetProperty(DireitosAutorais.ARRT_DESC);
                                if (descripton != null)
                                {
                                    String valorRetorno = Convert.ToString(descripton.GetValue(itr, null));
                                    if (valorRetorno.ToLower().Trim() == item.ToLower().Trim())
                                    {
                                        // Enum members are static fields, so the instance argument
                                        // is ignored.
                                        return ret.GetValue(ret);
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (ret.Name.ToLower().Trim() == item.ToLower().Trim())
                            {
                                return ret.GetValue(ret);
                            }
                        }
                    }
                    // With no match, Enum.Parse is tried case-sensitively. It throws
                    // ArgumentException for an unknown name and accepts any numeric string.
                    return Enum.Parse(itemEnum.GetType(), item);
                }
            }
            return itemEnum;
        }

    }
}
