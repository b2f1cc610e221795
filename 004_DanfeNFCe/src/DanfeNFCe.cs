/*
 * Turns an NFC-e XML string into a consumer receipt, either as text and commands for a thermal
 * printer or as a PDF rendered from a local report. imprimirNFCe walks the NFe and protNFe
 * elements once and fills small model objects: header, items, totals, payments, consumer,
 * access-key data and QR code fields. It hands them all to imprimir, which chooses the output path
 * from printerTipoImpressora. The thermal path calls the imprimir* block writers in receipt order,
 * each building fixed-width lines and sending them through DanfeNFCePrinter; the report path fills
 * a DanfeA4DataSet through getDanfeDataSet. The static field tam, set from printerCharPerLine at
 * the start of imprimirNFCe, is the line width every formatter reads, while getConfiguracao builds
 * per-type settings and iniciarImpressora and fecharImpressora delegate to the printer layer's
 * methods of the same names.
 */
using System;
using System.IO;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Security.Cryptography;
using System.Xml;
using System.Windows.Forms;

using QRCodeLib.Codec;

using EnotaNFCe.Modelos.MSW.DatasetSW;

using Microsoft.Reporting.WinForms;

using QuaneVia;
using Printing = DanfeNFCe.DanfeNFCePrinter;
using printerConfiguracaoMetodos = DanfeNFCe.DanfeNFCePrinter;

using DanfeNFCe.Modelos;

namespace DanfeNFCe {
   /// <summary>
   /// Every member is static, and the formatting methods overwrite fields of the model objects they
   /// receive, so a second formatting pass over the same objects would add prefixes such as "CNPJ:
   /// " again. Printing and printerConfiguracaoMetodos are two aliases for the same
   /// DanfeNFCePrinter class.
   /// </summary>
   public class DanfeNFCe {
      /// <summary>
      /// Current receipt line width in characters. It is static, so it is shared by all calls in
      /// the process and holds whatever the most recent imprimirNFCe set; every txtCenter call and
      /// padding computation below reads it.
      /// </summary>
      private static int tam = 0;

      /// <summary>
      /// Delegates to the printer layer. An EvbeRen from there is rethrown as is; any other
      /// exception is wrapped in an EvbeRen whose message starts with "DanfeNFCe.Impressora() - ".
      /// </summary>
      public static int iniciarImpressora(printerConfiguracao configuracao) {
         try {
            return Printing.iniciarImpressora(configuracao);
         } catch (EvbeRen e) {
            throw e;
         } catch (Exception s) {
            throw new EvbeRen("DanfeNFCe.Impressora() - " + s.Message);
         }
      }
      /// <summary>
      /// Parses the NFC-e XML into the receipt models and prints or renders them. Returns the PDF
      /// bytes for the WindowsPadrao type and null for the thermal types. Failures that reach this
      /// level always leave as an EvbeRen: the method's own checks throw one directly, and any
      /// other exception, such as malformed XML, a null configuration or a date or decimal that
      /// cannot be parsed, is wrapped with its message.
      /// </summary>
      public static byte[] imprimirNFCe(string xmlNfce, string siteSefaz, string idTokenEmitente, string TokenEmitente, string logoEmitente, printerConfiguracao configuracao, Boolean print = true) {
         try {
            // A null or empty XML string skips to the final else and throws the "conteúdo do XML"
            // EvbeRen.
            if (!string.IsNullOrEmpty(xmlNfce)) {
               // printerConfiguracao is read through dynamic, so a settings object without
               // printerCharPerLine fails at run time. That failure surfaces as the EvbeRen
               // from the outer catch.
               if (((dynamic)configuracao.configuracao).printerCharPerLine <= 0) throw new EvbeRen("DanfeNFCe.imprimirNFCe() - Configuração da impressora inválida!" + Environment.NewLine + "A propriedade printerCharPerLine da impressora deve ser maior que zero.");

               // The width comes from the printer-specific settings object; the defaults built by
               // getConfiguracao give 48, 56 or 57 depending on the type, and 57 for
               // WindowsPadrao.
               tam = ((dynamic)configuracao.configuracao).printerCharPerLine;
               // With print false the width shrinks by one, so a 57-column setting formats every
               // block at 56 columns for this call, and tam keeps that value until the next call
               // sets it again.
               if (!print) tam -= 1;

               // LoadXml throws XmlException on malformed text, which the outer catch turns into
               // an EvbeRen.
               var xDoc = new XmlDocument(); xDoc.LoadXml(xmlNfce);

               if (xDoc != null && xDoc.HasChildNodes) {
                  // These accumulators are filled by the walk below and passed together to
                  // imprimir: divisao3 collects one printProduto per det element and divisao4Pag
                  // one printProdutoFormaPgto per pag element.
                  var cabecalho = new printCabecalho();
                  var divisao3 = new ArrayList();

                  var rodape = new printProdutoRodape();
                  var divisao4Pag = new ArrayList();
                  // infCpl starts empty, so an NFC-e without an infCpl element gets no
                  // complementary text block.
                  var infCpl = "";

                  var tributo = new printTributo();
                  var nfce = new printConsultaNFCe();
                  var consumidor = new printConsumidor();
                  var qrcode = new printQRCode();

                  // vTotalNF holds vNF and vTotalPago the sum of every vPag; their difference
                  // becomes the change line after the walk.
                  decimal vTotalNF = 0.00m;
                  decimal vTotalPago = 0.00m;

                  // GetElementsByTagName searches the whole document, so NFe and protNFe are found
                  // whether they are the root or nested in another element. Only the first match
                  // of each list is read.
                  var lstNFCe = xDoc.GetElementsByTagName("NFe");
                  var lstProt = xDoc.GetElementsByTagName("protNFe");

                  if (lstNFCe != null && lstNFCe.Count > 0 && lstNFCe[0].HasChildNodes)
                  {
                     #region Montagem da NFCe

                     // Only two children of NFe are read, infNFe and Signature; any other child is
                     // ignored.
                     foreach (XmlNode noNFCe in lstNFCe[0].ChildNodes) {

                        if (noNFCe.Name == (@"infNFe")) {
                           if (noNFCe.HasChildNodes)
                           {
                              // The Id attribute becomes the access key after every "NFe"
                              // substring is removed, so "NFe" followed by digits leaves only the
                              // digits. The same key feeds the printed key and the chNFe QR code
                              // parameter.
                              foreach (XmlAttribute noAtribute in noNFCe.Attributes) {
                                 if (noAtribute.Name == (@"Id")) {
                                    nfce.chNFE = noAtribute.Value.Replace("NFe", "");
                                    qrcode.chNFe = nfce.chNFE;
                                 }
                              }

                              // Each child of infNFe is matched by name in the if/else chain
                              // below, and elements with other names are skipped. ide, emit, det
                              // and total throw an EvbeRen when present but empty, while an empty
                              // dest, pag or infAdic is accepted without output.
                              foreach (XmlNode noInf in noNFCe.ChildNodes) {
                                 #region -> ide - Compromisso Nota fiscal

                                 if (noInf.Name == (@"ide")) {
                                    if (noInf.HasChildNodes)
                                    {
                                       foreach (XmlNode noIde in noInf.ChildNodes) {
                                          // Each read takes the value of the element's first
                                          // child, its text node, and falls back to an empty
                                          // string when the element is empty; the same pattern
                                          // repeats for every field below.
                                          if (noIde.Name == @"nNF") nfce.nNF = noIde.FirstChild != null ? noIde.FirstChild.Value : "";
                                          if (noIde.Name == @"serie") nfce.serie_ = noIde.FirstChild != null ? noIde.FirstChild.Value : "";
                                          if (noIde.Name == @"dhEmi") {
                                             nfce.dhEmi = noIde.FirstChild != null ? noIde.FirstChild.Value : "";
                                             // The QR code keeps the raw XML timestamp, which
                                             // imprimirQRCode later hex-encodes, while the printed
                                             // value is reformatted; the copy must come first
                                             // because the next assignment overwrites nfce.dhEmi.
                                             qrcode.dhEmi = nfce.dhEmi;
                                             // Convert.ToDateTime parses with the thread culture.
                                             // A value it cannot read throws, and the whole call
                                             // fails as an EvbeRen.
                                             nfce.dhEmi = Convert.ToDateTime(nfce.dhEmi).ToString("dd/MM/yyyy HH:mm:ss");
                                          }
                                          if (noIde.Name == @"tpEmis") {
                                             nfce.contingencia = noIde.FirstChild != null ? noIde.FirstChild.Value : "";
                                             // Only tpEmis "9" produces the contingency banner;
                                             // any other value leaves an empty string, which
                                             // imprimirConsultaNFCe and the dataset skip.
                                             nfce.contingencia = nfce.contingencia == "9" ? "EMITIDA EM CONTINGÊNCIA" : "";
                                          }
                                          if (noIde.Name == @"tpAmb") {
                                             qrcode.tpAmb = noIde.FirstChild != null ? noIde.FirstChild.Value : "";
                                             // tpAmb is kept raw for the QR code, and only the
                                             // value "2" sets the homologation banner.
                                             nfce.homologacao = qrcode.tpAmb == "2" ? "EMITIDA EM AMBIENTE DE HOMOLOGAÇÃO - SEM VALOR FISCAL" : "";
                                          }
                                       }
                                    }
                                    else
                                    {
                                       throw new EvbeRen("DanfeNFCe.imprimirNFCe() - Conteúdo do(s) Tag(s) <ide> inválido(s)!");
                                    }
                                 }
                                 #endregion

                                 #region -> emit - Dados do Emitente

                                 else if (noInf.Name == (@"emit")) {
                                    if (noInf.HasChildNodes)
                                    {
                                       foreach (XmlNode noEmit in noInf.ChildNodes) {
                                          // CNPJ and CPF share one field, so whichever appears
                                          // later wins; the header later prefixes it with "CNPJ: "
                                          // in either case.
                                          if (noEmit.Name == (@"CNPJ") || noEmit.Name == (@"CPF")) cabecalho.emit_CNPJ = noEmit.FirstChild != null ? noEmit.FirstChild.Value : "";
                                          else if (noEmit.Name == (@"xNome")) cabecalho.emit_xNome = noEmit.FirstChild != null ? noEmit.FirstChild.Value : "";
                                          else if (noEmit.Name == (@"IE")) cabecalho.emit_IE = noEmit.FirstChild != null ? noEmit.FirstChild.Value : "";
                                          else if (noEmit.Name == @"enderEmit") {
                                             if (noEmit.HasChildNodes)
                                             {
                                                // Address parts missing from enderEmit stay unset
                                                // here; imprimirCabecalho and getDanfeDataSet turn
                                                // null parts into empty strings before measuring
                                                // lengths.
                                                foreach (XmlNode noEnder in noEmit.ChildNodes) {
                                                   if (noEnder.Name == "xLgr") cabecalho.emit_xLgr = noEnder.FirstChild != null ? noEnder.FirstChild.Value : "";
                                                   else if (noEnder.Name == "nro") cabecalho.emit_nro = noEnder.FirstChild != null ? noEnder.FirstChild.Value : "";
                                                   else if (noEnder.Name == "xCpl") cabecalho.emit_xCpl = noEnder.FirstChild != null ? noEnder.FirstChild.Value : "";
                                                   else if (noEnder.Name == "xBairro") cabecalho.emit_xBairro = noEnder.FirstChild != null ? noEnder.FirstChild.Value : "";
                                                   else if (noEnder.Name == "xMun") cabecalho.emit_xMun = noEnder.FirstChild != null ? noEnder.FirstChild.Value : "";
                                                   else if (noEnder.Name == "UF") cabecalho.emit_UF = noEnder.FirstChild != null ? noEnder.FirstChild.Value : "";
                                                }
                                             }
                                             else
                                             {
                                                throw new EvbeRen("DanfeNFCe.imprimirNFCe() - Conteúdo do(s) Tag(s) <enderEmit> inválido(s)!");
                                             }
                                          }
                                       }
                                    }
                                    else
                                    {
                                       throw new EvbeRen("DanfeNFCe.imprimirNFCe() - Conteúdo do(s) Tag(s) <emit> inválido(s)!");
                                    }
                                 }
                                 #endregion

                                 #region -> dest - Dados do Destinatario

                                 else if ((noInf.Name == "dest")) {
                                    if (noInf.HasChildNodes)
                                    {
                                       foreach (XmlNode noDest in noInf.ChildNodes) {
                                          if (noDest.Name == @"CNPJ" || noDest.Name == @"CPF") {
                                             consumidor.dest_CNPJCPF = noDest.FirstChild != null ? noDest.FirstChild.Value : "";
                                             // The consumer document also becomes the cDest QR
                                             // parameter; with no dest element cDest stays unset
                                             // and is left out of both the URL and the hash.
                                             qrcode.cDest = consumidor.dest_CNPJCPF;
                                          }
                                          else if (noDest.Name == @"xNome") consumidor.dest_xNome = noDest.FirstChild != null ? noDest.FirstChild.Value : "";
                                          else if (noDest.Name == @"enderDest") {
                                             if (noDest.HasChildNodes)
                                             {
                                                foreach (XmlNode noEnder in noDest.ChildNodes) {
                                                   if (noEnder.Name == "xLgr") consumidor.dest_xLgr = noEnder.FirstChild != null ? noEnder.FirstChild.Value : "";
                                                   else if (noEnder.Name == "nro") consumidor.dest_nro = noEnder.FirstChild != null ? noEnder.FirstChild.Value : "";
                                                   else if (noEnder.Name == "xCpl") consumidor.dest_xCpl = noEnder.FirstChild != null ? noEnder.FirstChild.Value : "";
                                                   else if (noEnder.Name == "xBairro") consumidor.dest_xBairro = noEnder.FirstChild != null ? noEnder.FirstChild.Value : "";
                                                   else if (noEnder.Name == "xMun") consumidor.dest_xMun = noEnder.FirstChild != null ? noEnder.FirstChild.Value : "";
                                                   else if (noEnder.Name == "UF") consumidor.dest_UF = noEnder.FirstChild != null ? noEnder.FirstChild.Value : "";
                                                }
                                             }
                                             else
                                             {
                                                throw new EvbeRen("DanfeNFCe.imprimirNFCe() - Conteúdo do(s) Tag(s) <enderDest> inválido(s)!");
                                             }
                                          }
                                       }
                                    }
                                 }

                                 #endregion

                                 #region -> det - Dados dos Itens

                                 else if (noInf.Name == (@"det")) {
                                    if (noInf.HasChildNodes)
                                    {
                                       // One printProduto is created per det element and added to
                                       // divisao3 after its prod child is read, so the item count
                                       // printed later equals the number of non-empty det
                                       // elements.
                                       var item = new printProduto();

                                       foreach (XmlAttribute noAtribute in noInf.Attributes)
                                       {
                                          if (noAtribute.Name == (@"nItem")) {
                                             item.det_nItem = noAtribute.Value;
                                             // nItem is left-padded with zeros to three digits:
                                             // "7" becomes "007" and "12" becomes "012"; longer
                                             // values stay as they are.
                                             item.det_nItem = !string.IsNullOrEmpty(item.det_nItem) ? item.det_nItem.PadLeft(3, '0') : "";
                                          }
                                       }

                                       foreach (XmlNode noInfNFCe in noInf.ChildNodes)
                                       {
                                          if (noInfNFCe.Name == (@"prod"))
                                          {
                                             if (noInfNFCe.HasChildNodes)
                                             {
                                                foreach (XmlNode noProd in noInfNFCe.ChildNodes)
                                                {
                                                   // Every prod field is checked independently;
                                                   // quantity and money values pass through
                                                   // Utils.FormatarValor, while cProd, xProd and uCom
                                                   // are kept as read.
                                                   if (noProd.Name == (@"cProd")) item.prod_cProd = noProd.FirstChild != null ? noProd.FirstChild.Value : "";
                                                   if (noProd.Name == (@"xProd")) item.prod_xProd = noProd.FirstChild != null ? noProd.FirstChild.Value : "";
                                                   if (noProd.Name == (@"uCom")) item.prod_uCom = noProd.FirstChild != null ? noProd.FirstChild.Value : "";
                                                   if (noProd.Name == (@"qCom")) {
                                                      item.prod_qCom = noProd.FirstChild != null ? noProd.FirstChild.Value : "";
                                                      item.prod_qCom = Utils.FormatarValor(item.prod_qCom);
                                                   }
                                                   if (noProd.Name == (@"vUnCom")) {
                                                      item.prod_vUnCom = noProd.FirstChild != null ? noProd.FirstChild.Value : "";
                                                      item.prod_vUnCom = Utils.FormatarValor(item.prod_vUnCom);
                                                   }
                                                   if (noProd.Name == (@"vProd")) {
                                                      item.prod_vProd = noProd.FirstChild != null ? noProd.FirstChild.Value : "";
                                                      item.prod_vProd = Utils.FormatarValor(item.prod_vProd);
                                                   }
                                                   // vDesc and vOutro are optional per item; when
                                                   // absent they stay unset and imprimirItem adds no
                                                   // discount or surcharge row.
                                                   if (noProd.Name == (@"vDesc")) {
                                                      item.prod_vDesc = noProd.FirstChild != null ? noProd.FirstChild.Value : "";
                                                      item.prod_vDesc = Utils.FormatarValor(item.prod_vDesc);
                                                   }
                                                   if (noProd.Name == (@"vOutro")) {
                                                      item.prod_vOutro = noProd.FirstChild != null ? noProd.FirstChild.Value : "";
                                                      item.prod_vOutro = Utils.FormatarValor(item.prod_vOutro);
                                                   }
                                                }
                                             }
                                             else
                                             {
                                                throw new EvbeRen("DanfeNFCe.imprimirNFCe() - Conteúdo do(s) Tag(s) <prod> inválido(s)!");
                                             }
                                          }
                                       }

                                       // An item whose det has no prod child is still added, with
                                       // its text fields unset; imprimirItem then throws on the
                                       // first padding call and that item's rows are dropped by
                                       // its catch.
                                       divisao3.Add(item);
                                    }
                                    else
                                    {
                                       throw new EvbeRen("DanfeNFCe.imprimirNFCe() - Conteúdo do(s) Tag(s) <det> inválido(s)!");
                                    }
                                 }

                                 #endregion

                                 #region -> total - Totais da NFCe

                                 else if (noInf.Name == (@"total")) {
                                    if (noInf.HasChildNodes)
                                    {
                                       foreach (XmlNode noTotal in noInf.ChildNodes)
                                       {
                                          if (noTotal.Name == @"ICMSTot")
                                          {
                                             if (noTotal.HasChildNodes)
                                             {
                                                foreach (XmlNode noICMSTot in noTotal.ChildNodes)
                                                {
                                                   if (noICMSTot.Name == @"vNF") {
                                                      // vNF is used three ways: parsed into vTotalNF for
                                                      // the change, copied raw into the QR code vNF
                                                      // parameter, and only then replaced by its
                                                      // FormatarValor form for printing, so the raw text
                                                      // is captured before the rewrite.
                                                      rodape.LineValorTotal = noICMSTot.FirstChild != null ? noICMSTot.FirstChild.Value : "";
                                                      // Parsing uses the invariant culture, so "45.50"
                                                      // reads as 45.50 whatever the thread culture is;
                                                      // empty or malformed text throws and the call fails
                                                      // with an EvbeRen.
                                                      vTotalNF = Convert.ToDecimal(rodape.LineValorTotal, CultureInfo.InvariantCulture);
                                                      qrcode.vNF = rodape.LineValorTotal;
                                                      rodape.LineValorTotal = Utils.FormatarValor(rodape.LineValorTotal);
                                                   }
                                                   // vICMS is used only as a QR code parameter, taken
                                                   // raw from the XML.
                                                   if (noICMSTot.Name == @"vICMS") qrcode.vICMS = noICMSTot.FirstChild != null ? noICMSTot.FirstChild.Value : "";
                                                   if (noICMSTot.Name == @"vTotTrib") {
                                                      // vTotTrib stays unset when the XML has no such
                                                      // element, and imprimirTributo then fails on its
                                                      // length and prints no tax line.
                                                      tributo.vTotTrib = noICMSTot.FirstChild != null ? noICMSTot.FirstChild.Value : "";
                                                      tributo.vTotTrib = Utils.FormatarValor(tributo.vTotTrib);
                                                   }
                                                }
                                             }
                                             else
                                             {
                                                throw new EvbeRen("DanfeNFCe.imprimirNFCe() - Conteúdo do(s) Tag(s) <ICMSTot> inválido(s)!");
                                             }
                                          }
                                       }
                                    }
                                    else
                                    {
                                       throw new EvbeRen("DanfeNFCe.imprimirNFCe() - Conteúdo do(s) Tag(s) <total> inválido(s)!");
                                    }
                                 }

                                 #endregion

                                 #region -> pag – Pagamento

                                 else if (noInf.Name == @"pag")
                                 {
                                    if (noInf.HasChildNodes)
                                    {
                                       // One payment entry is built per pag element. If a pag
                                       // holds several tPag or vPag children directly, the last of
                                       // each wins for the printed row, while every vPag is added
                                       // to vTotalPago.
                                       var detPag = new printProdutoFormaPgto();

                                       foreach (XmlNode noPag in noInf.ChildNodes)
                                       {
                                          if (noPag.Name == (@"tPag"))
                                          {
                                             detPag.tPag = noPag.FirstChild != null ? noPag.FirstChild.Value : "";
                                             // The code is replaced by a label from tipoPagamento
                                             // before printing.
                                             detPag.tPag = tipoPagamento(detPag.tPag);
                                          }
                                          if (noPag.Name == "vPag")
                                          {
                                             detPag.vPag = noPag.FirstChild != null ? noPag.FirstChild.Value : "";
                                             // The XML decimal is parsed invariantly, as vNF is.
                                             // Its only use is the change computed after parsing.
                                             vTotalPago += Convert.ToDecimal(detPag.vPag, CultureInfo.InvariantCulture);
                                             detPag.vPag = Utils.FormatarValor(detPag.vPag);
                                          }
                                       }

                                       // Every non-empty pag adds an entry even when it had no
                                       // tPag or vPag, leaving those fields unset.
                                       divisao4Pag.Add(detPag);
                                    }
                                 }

                                 #endregion

                                 #region -> infAdic - Informacoes Adicionais

                                 else if (noInf.Name == @"infAdic")
                                 {
                                    if (noInf.HasChildNodes)
                                    {
                                       foreach (XmlNode noInfAdic in noInf.ChildNodes)
                                       {
                                          // Only infCpl is taken from infAdic; a later infCpl
                                          // overwrites an earlier one.
                                          if (noInfAdic.Name == @"infCpl") infCpl = noInfAdic.FirstChild != null ? noInfAdic.FirstChild.Value : "";
                                       }
                                    }
                                 }

                                 #endregion
                              }
                           }
                           else
                           {
                              throw new EvbeRen("DanfeNFCe.imprimirNFCe() - Conteúdo do(s) Tag(s) <infNFe> inválido(s)!");
                           }
                        }

                        // The signature is read only for its DigestValue, which becomes the QR
                        // code digVal parameter; a Signature, SignedInfo or Reference that is
                        // present but empty throws an EvbeRen.
                        if (noNFCe.Name == (@"Signature")) {
                           if (noNFCe.HasChildNodes) {
                              foreach (XmlNode noSignature in noNFCe.ChildNodes) {
                                 if (noSignature.Name == (@"SignedInfo")) {
                                    if (noSignature.HasChildNodes)
                                    {
                                       foreach (XmlNode noSignedInfo in noSignature.ChildNodes) {
                                          if (noSignedInfo.Name == @"Reference") {
                                             if (noSignedInfo.HasChildNodes)
                                             {
                                                foreach (XmlNode noReference in noSignedInfo.ChildNodes) {
                                                   if (noReference.Name == @"DigestValue") qrcode.digVal = noReference.FirstChild != null ? noReference.FirstChild.Value : "";
                                                }
                                             }
                                             else
                                             {
                                                throw new EvbeRen("DanfeNFCe.imprimirNFCe() - Conteúdo do(s) Tag(s) <Reference> inválido(s)!");
                                             }
                                          }
                                       }
                                    }
                                    else
                                    {
                                       throw new EvbeRen("DanfeNFCe.imprimirNFCe() - Conteúdo do(s) Tag(s) <SignedInfo> inválido(s)!");
                                    }
                                 }
                              }
                           }
                           else {
                              throw new EvbeRen("DanfeNFCe.imprimirNFCe() - Conteúdo do(s) Tag(s) <Signature> inválido(s)!");
                           }
                        }
                     }

                     #endregion
                  }
                  else
                  {
                     throw new EvbeRen("DanfeNFCe.imprimirNFCe() - Conteúdo do(s) Tag(s) <NFe> inválido(s)!");
                  }

                  #region Montagem do Protocolo

                  // protNFe is optional: without it nProt and dhRecbto stay unset and no protocol
                  // line is printed. Unlike infNFe, empty elements here do not throw.
                  if (lstProt != null && lstProt.Count > 0 && lstProt[0].HasChildNodes)
                  {
                     foreach (XmlNode noProt in lstProt[0].ChildNodes) {
                        if (noProt.Name == @"infProt") {
                           if (noProt.HasChildNodes)
                           {
                              foreach (XmlNode noInfProt in noProt.ChildNodes) {
                                 if (noInfProt.Name == "dhRecbto") {
                                    qrcode.dhRecbto = noInfProt.FirstChild != null ? noInfProt.FirstChild.Value : "";
                                    // The receipt timestamp is reformatted to dd/MM/yyyy HH:mm:ss
                                    // through the same culture-dependent parse as dhEmi.
                                    qrcode.dhRecbto = Convert.ToDateTime(qrcode.dhRecbto).ToString("dd/MM/yyyy HH:mm:ss");
                                 }
                                 if (noInfProt.Name == "nProt") qrcode.nProt = noInfProt.FirstChild != null ? noInfProt.FirstChild.Value : "";
                              }
                           }
                        }
                     }
                  }

                  #endregion

                  cabecalho.emit_Logo = logoEmitente;
                  // Item count as text, for example "3" for three det elements, later
                  // right-aligned by imprimirItemRodape.
                  rodape.LineTotalItens = divisao3.Count.ToString();
                  // ToArray(Type) copies the entries into a typed array; only
                  // printProdutoFormaPgto objects are ever added to divisao4Pag, so the cast
                  // holds.
                  rodape.LineFormaPagtoRodape = (printProdutoFormaPgto[])divisao4Pag.ToArray(typeof(printProdutoFormaPgto));

                  // Change is set only when at least one pag was read and the payments exceed vNF.
                  // For example vNF 45.50 and one vPag 50.00 give 4.50, formatted with "N2" under
                  // the thread culture before Utils.FormatarMoeda; paying exactly the total or
                  // less leaves LineTroco unset.
                  if (divisao4Pag.Count > 0) if (vTotalPago - vTotalNF > 0) rodape.LineTroco = Utils.FormatarMoeda((vTotalPago - vTotalNF).ToString("N2"), true);

                  nfce.siteSefaz = siteSefaz;
                  // The same site address is printed as the consultation address and used as the
                  // QR code URL base, to which imprimirQRCode appends "?" and the parameters.
                  qrcode.urlQRCode = siteSefaz;
                  // nVersao is fixed at "100" and, with the token id and CSC from the caller,
                  // completes the QR code fields.
                  qrcode.nVersao = "100";
                  qrcode.cIdToken = idTokenEmitente;
                  qrcode.CSC = TokenEmitente;

                  // All models are handed over at once; imprimir decides between the thermal
                  // writers and the report dataset.
                  return imprimir(cabecalho, divisao3, rodape, infCpl, divisao4Pag, tributo, nfce, consumidor, qrcode, configuracao, print);
               }
               else
               {
                  throw new EvbeRen("DanfeNFCe.imprimirNFCe() - Deve ser especificado o formato XML da NFCe!");
               }
            }
            else
            {
               throw new EvbeRen("DanfeNFCe.imprimirNFCe() - O conteúdo do XML não pode ser inválido!");
            }

         } catch (EvbeRen e) {
            throw e;
         } catch (Exception s) {
            throw new EvbeRen("DanfeNFCe.imprimirNFCe() - " + s.Message);
         }
      }

      /// <summary>
      /// Dispatches on printerTipoImpressora. The four thermal types share one sequence of block
      /// writers in receipt order and return null; WindowsPadrao builds the dataset, renders a PDF
      /// and returns its bytes; a null configuration or any other type falls through to the final
      /// return null with no output. The print flag is only consulted in the WindowsPadrao branch.
      /// </summary>
      private static byte[] imprimir(printCabecalho divisao1, ArrayList divisao3, printProdutoRodape divisao4
                                   , string infCpl, ArrayList divisao4Pag, printTributo divisao5
                                   , printConsultaNFCe divisao6, printConsumidor divisao7, printQRCode divisao8
                                   , printerConfiguracao configuracao
                                   , Boolean print = true) {
         ReportViewer reportDanfeNFCe = null;
         try {
            if (configuracao != null) {
               switch (configuracao.printerTipoImpressora) {
                  case tipoImpressora.Bematech:
                  case tipoImpressora.Daruma:
                  case tipoImpressora.Epson:
                  case tipoImpressora.Sweda:
                     // Each writer catches its own exceptions, so a failing block is dropped and
                     // the remaining blocks still print.
                     imprimirCabecalho(divisao1, configuracao);
                     imprimirInformacao(configuracao);
                     imprimirItemCabecalho(configuracao);

                     // Items print in the order their det elements appear in the XML.
                     foreach (printProduto divisao in divisao3) imprimirItem(divisao, configuracao);

                     imprimirItemRodape(divisao4, configuracao);

                     // The complementary text block is attempted only when infCpl was found;
                     // imprimirInfCpl further requires printerInformacaoPagamento.
                     if (!string.IsNullOrEmpty(infCpl)) imprimirInfCpl(infCpl, configuracao);

                     imprimirTributo(divisao5, configuracao);
                     imprimirConsultaNFCe(divisao6, configuracao);
                     imprimirConsumidor(divisao7, configuracao);
                     // imprimirQRCode also prints the protocol line, so that line follows the QR
                     // code on paper.
                     imprimirQRCode(divisao8, configuracao);
                     imprimirDivulgacao(configuracao);

                     // Blank lines before the cut come from quebraLinhaFinal.
                     imprimirQuebraLinha(configuracao);
                     imprimirCortarTotal(configuracao);

                     // The thermal path returns no bytes; its output has already gone through the
                     // printer layer.
                     return null;
                  case tipoImpressora.WindowsPadrao:

                     // getDanfeDataSet also switches the calling thread's culture to pt-BR, which
                     // stays in effect after this call returns.
                     EnotaNFCe.Modelos.MSW.DatasetSW.DanfeA4DataSet DanfeA4DataSet = getDanfeDataSet(divisao1, divisao3, divisao4, infCpl, divisao4Pag, divisao5, divisao6, divisao7, divisao8, configuracao);

                     var rDataSource = new ReportDataSource(); reportDanfeNFCe = new ReportViewer();

                     // The data source names must match the dataset names inside the report
                     // definition; the items and payment tables are registered under names that
                     // LocalReport_SubreportProcessing looks up again.
                     rDataSource.Name = "DanfeA4DataSet_DanfeA4_Result"; rDataSource.Value = DanfeA4DataSet.Tables["DanfeA4_Result"];

                     reportDanfeNFCe.LocalReport.DataSources.Add(rDataSource);
                     reportDanfeNFCe.LocalReport.DataSources.Add(new ReportDataSource("DanfeA4DataSet_DanfeA4_elm_Result", DanfeA4DataSet.Tables["DanfeA4_elm_Result"]));
                     reportDanfeNFCe.LocalReport.DataSources.Add(new ReportDataSource("DanfeA4DataSet_DanfeA4_pag_Result", DanfeA4DataSet.Tables["DanfeA4_pag_Result"]));

                     // A relative path, so where the report file is found depends on the process
                     // working directory.
                     reportDanfeNFCe.LocalReport.ReportPath = "../Lib/DanfeA4.rdlc";
                     reportDanfeNFCe.LocalReport.EnableExternalImages = true;

                     // Subreports receive their data only through this event, so without the
                     // handler they would have no rows.
                     reportDanfeNFCe.LocalReport.SubreportProcessing += new SubreportProcessingEventHandler(LocalReport_SubreportProcessing);
                     reportDanfeNFCe.RefreshReport();

                     // The handler shows the print dialog only when print is true and rendering
                     // raised no exception, then passes the LocalReport to Utils.Delete.
                     reportDanfeNFCe.RenderingComplete += new RenderingCompleteEventHandler((sender, e) => {
                        if (e.Exception == null && print)
                        {
                           ((ReportViewer)sender).PrintDialog();
                        }
                        if (((ReportViewer)sender) != null && ((ReportViewer)sender).LocalReport != null) Utils.Delete(((ReportViewer)sender).LocalReport);
                     });

                     // Render("PDF") produces the document from LocalReport directly; these bytes
                     // are the method's result, whatever the viewer's own rendering does.
                     return reportDanfeNFCe.LocalReport.Render("PDF");
               }

            }
         } catch {
            // Any failure first passes the report to Utils.Delete, ignoring errors from that step,
            // then rethrows with throw; so the exception reaches imprimirNFCe unchanged, where it
            // is wrapped as an EvbeRen.
            try { if (reportDanfeNFCe != null && reportDanfeNFCe.LocalReport != null) Utils.Delete(reportDanfeNFCe.LocalReport); } catch { }
            throw;
         }

         return null;
      }
      /// <summary>
      /// Supplies data to subreports: the one at "../Lib/DanfeA4_evt.rdlc" gets the item rows,
      /// every other subreport gets the payment table, both taken by name from the parent report's
      /// data sources registered in imprimir.
      /// </summary>
      private static void LocalReport_SubreportProcessing(object sender, SubreportProcessingEventArgs e) {
         if (string.Equals(e.ReportPath, "../Lib/DanfeA4_evt.rdlc")) e.DataSources.Add(new ReportDataSource("DanfeA4DataSet_DanfeA4_elm_Result", ((LocalReport)sender).DataSources["DanfeA4DataSet_DanfeA4_elm_Result"].Value));
         else e.DataSources.Add(new ReportDataSource("DanfeA4DataSet_DanfeA4_pag_Result", ((LocalReport)sender).DataSources["DanfeA4DataSet_DanfeA4_pag_Result"].Value));
      }
      /// <summary>
      /// Mirror of iniciarImpressora: delegates closing to the printer layer and wraps exceptions
      /// other than EvbeRen with the same "DanfeNFCe.Impressora() - " prefix.
      /// </summary>
      public static int fecharImpressora(printerConfiguracao configuracao) {
         try {
            return Printing.fecharImpressora(configuracao);
         } catch (EvbeRen e) {
            throw e;
         } catch (Exception s) {
            throw new EvbeRen("DanfeNFCe.Impressora() - " + s.Message);
         }
      }
      /// <summary>
      /// Builds a configuration with fixed values for one printer type. quebraLinha becomes
      /// printerQuebraLinha for three of the types; imprimirInfCpl becomes
      /// printerInformacaoPagamento, which gates the complementary text both on paper and in the
      /// report footer. tipoImpressora.Perto and unknown values return null, which imprimirNFCe
      /// then rejects with an EvbeRen when it reads the settings.
      /// </summary>
      public static printerConfiguracao getConfiguracao(tipoImpressora tipo, Boolean quebraLinha = true, Boolean imprimirInfCpl = false) {
         var config = new printerConfiguracao();
         config.printerInformacaoPagamento = imprimirInfCpl;

         switch (tipo) {
            case tipoImpressora.WindowsPadrao:
               var config1 = new printerConfiguracaoWindowsPadrao();
               config.printerTipoImpressora = tipoImpressora.WindowsPadrao;
               // Only the width is set for WindowsPadrao; getDanfeDataSet uses tam for its padding
               // and reads no printerQuebraLinha.
               config1.printerCharPerLine = 57;
               config.configuracao = config1;
               break;
            case tipoImpressora.Bematech:
               var configB = new printerConfiguracaoBematech();
               config.printerTipoImpressora = tipoImpressora.Bematech;
               // printerLinesBetweenProducts is the value getEspacamento places in its
               // line-spacing command before each block.
               config.printerLinesBetweenProducts = 20;
               // This class itself reads only printerCharPerLine, printerQuebraLinha and
               // quebraLinhaFinal from the settings object; the other fields set here are stored
               // for the printer layer.
               configB.printerModel = "MP-4200 TH";
               configB.modelo = 7;
               configB.sizeProduct = 1;
               configB.hardScan = 0;
               configB.typePrinter = 0;
               configB.printerDensity = 0;
               configB.codePage = 0;
               configB.printerQuebraLinha = quebraLinha;
               configB.printerCharPerLine = 48;
               configB.lineSpacing = 65;
               config.configuracao = configB;
               break;
            case tipoImpressora.Daruma:
               var config2 = new printerConfiguracaoDaruma();
               config.printerTipoImpressora = tipoImpressora.Daruma;
               config.printerLinesBetweenProducts = 20;
               config2.printerCharPerLine = 57;
               config2.printerQuebraLinha = quebraLinha;
               // quebraLinhaFinal is the number of blank lines imprimirQuebraLinha emits before
               // the cut: 4 when quebraLinha is true, 3 otherwise. No other case here sets it.
               config2.quebraLinhaFinal = (quebraLinha ? 4 : 3);
               config2.printerCut = false;
               config2.printerLineSpacing = 1;
               config.configuracao = config2;
               break;
            case tipoImpressora.Epson:
               var config3 = new printerConfiguracaoEpson();
               config.printerTipoImpressora = tipoImpressora.Epson;
               config.printerLinesBetweenProducts = 45;
               config3.velicidadeTaxa = 115200;
               config3.modelPrinter = "MP-4200 TH";
               config3.printerCharPerLine = 56;
               config3.printerCut = false;
               config3.printerLineSpacing = 1;
               config3.printerQuebraLinha = quebraLinha;
               config.configuracao = config3;
               break;
            case tipoImpressora.Sweda:
               var config5 = new printerConfiguracaoSweda();
               config.printerTipoImpressora = tipoImpressora.Sweda;
               // This type always gets printerQuebraLinha false and no printerLinesBetweenProducts
               // here; imprimirCabecalho chooses its spacing sequence from that value, and
               // getEspacamento adds nothing for this type.
               config5.printerQuebraLinha = false;
               config5.printerCharPerLine = 56;
               config5.printerCut = false;
               config5.printerLineSpacing = 1;
               config.configuracao = config5;
               break;
            case tipoImpressora.Perto:
            default:
               // A null result means imprimirNFCe cannot read printerCharPerLine and fails with an
               // EvbeRen.
               config = null;
               break;
         }

         return config;
      }

      /// <summary>
      /// Prints the optional logo, then the emitter name, document line or lines and address line
      /// or lines, each centered on tam. Adds the "CNPJ: " and "IE: " prefixes to the model in
      /// place.
      /// </summary>
      internal static void imprimirCabecalho(printCabecalho cabecalho, printerConfiguracao configuracao) {
         try {
            // Parametrizacao impressora 
            var strline = "";
            var command = getEspacamento(configuracao);

            if (!string.IsNullOrEmpty(cabecalho.emit_Logo)) Printing.imprimirBitmap(cabecalho.emit_Logo, configuracao);

            if (configuracao != null) {
               // For this one printer type the spacing setup is sent once here, as its own
               // sequence built from printerLinesBetweenProducts or a fixed fallback, since
               // getEspacamento returns nothing for it.
               if (configuracao.printerTipoImpressora == tipoImpressora.Sweda) {
                  if (configuracao.printerLinesBetweenProducts > 0) {
                     printerConfiguracaoMetodos.setTexto(string.Concat("\u001b6", configuracao.printerLinesBetweenProducts, "\u001a"), configuracao);
                  } else {
                     printerConfiguracaoMetodos.setTexto("\u001b6\u0040", configuracao);
                  }
               }
            }

            cabecalho.emit_CNPJ = "CNPJ: " + cabecalho.emit_CNPJ;
            cabecalho.emit_IE = "IE: " + cabecalho.emit_IE;

            // CNPJ and IE share a line when their combined length with " / " is below tam;
            // otherwise the IE moves to a second line. For example "CNPJ: " plus 14 digits (20)
            // and "IE: " plus 12 digits (16) give 39, under 48, so one line.
            int tamDocumento = cabecalho.emit_CNPJ.Length + " / ".Length + cabecalho.emit_IE.Length;
            var txtDocumento = cabecalho.emit_CNPJ + (tamDocumento < tam ? (!string.IsNullOrEmpty(cabecalho.emit_IE) ? " / " + cabecalho.emit_IE : "") : "");
            // When the combined length is above tam, the IE alone forms this second line, centered
            // like the first.
            var txtDocumento2 = tamDocumento > tam ? cabecalho.emit_IE : "";

            if (cabecalho.emit_xLgr == null) cabecalho.emit_xLgr = "";
            if (cabecalho.emit_nro == null) cabecalho.emit_nro = "";
            if (cabecalho.emit_xCpl == null) cabecalho.emit_xCpl = "";
            if (cabecalho.emit_xBairro == null) cabecalho.emit_xBairro = "";
            if (cabecalho.emit_xMun == null) cabecalho.emit_xMun = "";
            if (cabecalho.emit_UF == null) cabecalho.emit_UF = "";

            // The address is wrapped onto two lines by a running length: each part with its
            // separator goes on the first line while the cumulative length stays below tam, and on
            // the second once it exceeds it. The count only grows, so once a part spills every
            // later part follows it, and separators are counted even for empty parts.
            var txtEndereco = cabecalho.emit_xLgr;
            var txtEndereco2 = "";

            int tamEndereco = cabecalho.emit_xLgr.Length + ", ".Length + cabecalho.emit_nro.Length;
            txtEndereco += tamEndereco < tam ? (!string.IsNullOrEmpty(cabecalho.emit_nro) ? ", " + cabecalho.emit_nro : "") : "";
            txtEndereco2 += tamEndereco > tam ? (!string.IsNullOrEmpty(cabecalho.emit_nro) ? ", " + cabecalho.emit_nro : "") : "";

            tamEndereco += " - ".Length + cabecalho.emit_xCpl.Length;
            txtEndereco += tamEndereco < tam ? (!string.IsNullOrEmpty(cabecalho.emit_xCpl) ? " - " + cabecalho.emit_xCpl : "") : "";
            txtEndereco2 += tamEndereco > tam ? (!string.IsNullOrEmpty(cabecalho.emit_xCpl) ? " - " + cabecalho.emit_xCpl : "") : "";

            tamEndereco += " - ".Length + cabecalho.emit_xBairro.Length;
            txtEndereco += tamEndereco < tam ? (!string.IsNullOrEmpty(cabecalho.emit_xBairro) ? " - " + cabecalho.emit_xBairro : "") : "";
            txtEndereco2 += tamEndereco > tam ? (!string.IsNullOrEmpty(cabecalho.emit_xBairro) ? " - " + cabecalho.emit_xBairro : "") : "";

            tamEndereco += " - ".Length + cabecalho.emit_xMun.Length;
            txtEndereco += tamEndereco < tam ? (!string.IsNullOrEmpty(cabecalho.emit_xMun) ? " - " + cabecalho.emit_xMun : "") : "";
            txtEndereco2 += tamEndereco > tam ? (!string.IsNullOrEmpty(cabecalho.emit_xMun) ? " - " + cabecalho.emit_xMun : "") : "";

            tamEndereco += " / ".Length + cabecalho.emit_UF.Length;
            txtEndereco += tamEndereco < tam ? (!string.IsNullOrEmpty(cabecalho.emit_UF) ? " / " + cabecalho.emit_UF : "") : "";
            txtEndereco2 += tamEndereco > tam ? (!string.IsNullOrEmpty(cabecalho.emit_UF) ? " / " + cabecalho.emit_UF : "") : "";

            // Centered lines get left padding only; txtCenter returns text equal to or longer than
            // tam unchanged.
            strline = strline + txtCenter(cabecalho.emit_xNome, tam) + "\r\n";

            if (!string.IsNullOrEmpty(txtDocumento)) strline = strline + txtCenter(txtDocumento, tam) + "\r\n";
            if (!string.IsNullOrEmpty(txtDocumento2)) strline = strline + txtCenter(txtDocumento2, tam) + "\r\n";
            // The trailing CRLF after the address lines depends on printerQuebraLinha, read
            // dynamically; a settings type without that member throws, and the catch drops the
            // whole header block.
            if (!string.IsNullOrEmpty(txtEndereco)) strline = strline + txtCenter(txtEndereco, tam) + (((dynamic)configuracao.configuracao).printerQuebraLinha ? "\r\n" : "");
            if (!string.IsNullOrEmpty(txtEndereco2)) strline = strline + txtCenter(txtEndereco2, tam) + (((dynamic)configuracao.configuracao).printerQuebraLinha ? "\r\n" : "");

            // The spacing prefix from getEspacamento precedes the block text in a single setTexto
            // call; every block writer follows this pattern.
            printerConfiguracaoMetodos.setTexto(command + strline, configuracao);

         } catch (Exception) { }
      }
      /// <summary>
      /// Prints the fixed consumer-notice block between two dashed rules of tam characters. Lines
      /// longer than tam are sent unpadded, as txtCenter leaves them.
      /// </summary>
      internal static void imprimirInformacao(printerConfiguracao configuracao) {

         try {
            // Parametrizacao impressora 
            var strline = "";
            var command = getEspacamento(configuracao);

            strline = strline + txtCenter("".PadLeft(tam, '-'), tam) + "\r\n";
            strline = strline + txtCenter(@"DOCUMENTO DESTINADO A CONSUMIDOR FINAL  E NÃO GERA DIREITO A CRÉDITO FISCAL", tam) + "\r\n";
            strline = strline + txtCenter(@"A CONSULTA AUTENTICIDADE DEVE SER VIA LEITOR QRCODE OU VIA SITE DA ", tam) + "\r\n";
            strline = strline + txtCenter(@"SEFAZ E SERÁ ARMAZENADO POR 5 (CINCO) ANOS", tam) + "\r\n";
            strline = strline + txtCenter("".PadLeft(tam, '-'), tam) + (((dynamic)configuracao.configuracao).printerQuebraLinha ? "\r\n" : "");

            printerConfiguracaoMetodos.setTexto(command + strline, configuracao);

         } catch (Exception) { }
      }
      /// <summary>
      /// Prints the item column header. Its second row right-aligns "VLR.TOT.ITEM": at tam 48 the
      /// two labels take 22 and 12 characters, so 14 spaces go between them and the row fills
      /// exactly 48.
      /// </summary>
      internal static void imprimirItemCabecalho(printerConfiguracao configuracao) {

         try {
            // Parametrizacao impressora 
            var strline = "";

            var command = getEspacamento(configuracao);

            strline = strline + txtCenter(@"DETALHE DA COMPRA", tam) + "\r\n";
            strline = strline + txtCenter("".PadLeft(tam, '-'), tam) + "\r\n";
            strline = strline + "#   CODIGO   DESCRICAO\r\n";
            strline = strline + "QTDE UN X VLR.UNITARIO";
            // The gap is tam minus both labels, so a tam below 34 gives PadLeft a negative width,
            // which throws and drops the whole header block.
            strline = strline + "".PadLeft(tam - ("QTDE UN X VLR.UNITARIO".Length + "VLR.TOT.ITEM".Length), ' ') + "VLR.TOT.ITEM\r\n";
            strline = strline + txtCenter("".PadLeft(tam, '-'), tam) + (((dynamic)configuracao.configuracao).printerQuebraLinha ? "\r\n" : "");

            printerConfiguracaoMetodos.setTexto(command + strline, configuracao);

         } catch (Exception) { }
      }
      /// <summary>
      /// Formats one item as two fixed-width rows plus optional discount and surcharge rows. At tam
      /// 48, row one is nItem (4), code (14) and description (30); row two is a space, quantity
      /// (7), unit (7), "X", unit price (18) and total (14), again 48. Each field is padded then
      /// cut, so longer values are truncated, and the model fields are overwritten with their
      /// padded forms.
      /// </summary>
      internal static void imprimirItem(printProduto produto, printerConfiguracao configuracao) {
         try {
            // Parametrizacao impressora 
            int maxNCM = 4, maxCFOP = 14;
            // The description takes what the first row leaves: tam 57 gives 39, tam 48 gives 30.
            int maxDesc = tam - (maxNCM + maxCFOP);
            int maxUnidade = 7, maxInteiro = 7, maxDecimal = 18;
            // maxProduto is the total column's width before trimming: 48 - 32 = 16, of which 14
            // characters are kept below.
            int maxProduto = tam - (maxUnidade + maxInteiro + maxDecimal);
            var strline = "";
            var command = getEspacamento(configuracao);

            produto.det_nItem = produto.det_nItem.PadRight(maxNCM, ' ').Substring(0, maxNCM);
            produto.prod_cProd = produto.prod_cProd.PadRight(maxCFOP, ' ').Substring(0, maxCFOP);
            produto.prod_xProd = produto.prod_xProd.PadRight(maxDesc, ' ').Substring(0, maxDesc);
            produto.prod_qCom = produto.prod_qCom.PadRight(maxUnidade, ' ').Substring(0, maxUnidade);
            produto.prod_uCom = produto.prod_uCom.PadRight(maxInteiro, ' ').Substring(0, maxInteiro);
            // Two spaces are prepended to the unit price before it is padded and cut to 18
            // characters, so at most its first 16 characters print.
            produto.prod_vUnCom = produto.prod_vUnCom.PadLeft(produto.prod_vUnCom.Length + 2, ' ').PadRight(maxDecimal, ' ').Substring(0, maxDecimal);
            // Right-aligns the item total and keeps its last maxProduto - 2 characters: the value
            // is left-padded, reversed, cut and reversed back. At tam 48 a 5-character total is
            // padded with 11 spaces to 16, and 9 spaces plus the value survive, 14 in all.
            produto.prod_vProd = Reverse(Reverse(produto.prod_vProd.PadLeft(maxProduto, ' ')).Substring(0, maxProduto - "  ".Length));

            if (!string.IsNullOrEmpty(produto.prod_vDesc)) {
               // The discount row ends with "-" and the value at column tam: label, Utils.Apenas
               // of the already padded item number, then filler spaces. If label and value
               // together exceed tam, PadRight gets a negative width, throws, and the catch drops
               // the whole item.
               produto.prod_vDesc = string.Concat(new string[] {
                  "Desconto item ", Utils.Apenas(produto.det_nItem), ": ",
                  "".PadRight(tam - (("Desconto item " + Utils.Apenas(produto.det_nItem) + ": ").Length + ("-" + produto.prod_vDesc).Length), ' '),
                  "-", produto.prod_vDesc });
            }
            if (!string.IsNullOrEmpty(produto.prod_vOutro)) {
               // Same layout as the discount row, with "+" and the surcharge value.
               produto.prod_vOutro = string.Concat(new string[] {
                  "Acrescimo item ", Utils.Apenas(produto.det_nItem), ": ",
                  "".PadRight(tam - (("Acrescimo item " + Utils.Apenas(produto.det_nItem) + ": ").Length + ("+" + produto.prod_vOutro).Length), ' '),
                  "+", produto.prod_vOutro });
            }

            strline = string.Concat(new string[] { strline, produto.det_nItem, produto.prod_cProd, produto.prod_xProd, "\r\n" });
            strline = string.Concat(new string[] { strline, " ", produto.prod_qCom, produto.prod_uCom, "X", produto.prod_vUnCom, produto.prod_vProd });

            if (!string.IsNullOrEmpty(produto.prod_vDesc)) strline = strline + "\r\n" + produto.prod_vDesc;
            if (!string.IsNullOrEmpty(produto.prod_vOutro)) strline = strline + "\r\n" + produto.prod_vOutro;

            // No dashed rule separates items; only the optional CRLF ends each one.
            strline = strline + (((dynamic)configuracao.configuracao).printerQuebraLinha ? "\r\n" : "");

            printerConfiguracaoMetodos.setTexto(command + strline, configuracao);

         } catch (Exception) { }
      }
      /// <summary>
      /// Prints the totals block: item count, total value, the payment table and the change, each
      /// with label on the left and value right-aligned to tam. For example "TOTAL DE ITENS" (14)
      /// with "3" at tam 48 gets 33 spaces. A missing total value or payment field makes a padding
      /// call throw, and the whole block is skipped.
      /// </summary>
      internal static void imprimirItemRodape(printProdutoRodape rodape, printerConfiguracao configuracao) {
         try {
            // Parametrizacao impressora 
            var strline = "";
            var command = getEspacamento(configuracao);

            rodape.LineTotalItens = "TOTAL DE ITENS" + "".PadLeft(tam - (rodape.LineTotalItens.Length + "TOTAL DE ITENS".Length), ' ') + rodape.LineTotalItens;
            // The total line uses the same layout: "VALOR TOTAL R$" (14 characters) on the left
            // and the formatted vNF on the right.
            rodape.LineValorTotal = "VALOR TOTAL R$" + "".PadLeft(tam - (rodape.LineValorTotal.Length + "VALOR TOTAL R$".Length), ' ') + rodape.LineValorTotal;

            if (!string.IsNullOrEmpty(rodape.LineTroco)) rodape.LineTroco = "TROCO R$" + "".PadLeft(tam - (rodape.LineTroco.Length + "TROCO R$".Length), ' ') + rodape.LineTroco;

            // Each payment's tPag is rewritten into its full row, label plus filler plus vPag, and
            // the print loop below emits that field.
            for (int i = 0; i < rodape.LineFormaPagtoRodape.Length; i++) {
               var formaPagto = rodape.LineFormaPagtoRodape[i];
               formaPagto.tPag = formaPagto.tPag + "".PadLeft(tam - (formaPagto.vPag.Length + formaPagto.tPag.Length), ' ') + formaPagto.vPag;
            }

            strline = strline + txtCenter("".PadLeft(tam, '-'), tam) + "\r\n";
            strline = strline + rodape.LineTotalItens + "\r\n";
            strline = strline + rodape.LineValorTotal + "\r\n";

            if (rodape.LineFormaPagtoRodape != null && rodape.LineFormaPagtoRodape.Length > 0) {
               // The payment header puts "FORMA DE PAGAMENTO" (18) on the left and "VALOR PAGO R$"
               // (13) on the right; at tam 48 there are 17 spaces between them.
               strline = strline + "FORMA DE PAGAMENTO" + "".PadLeft(tam - "VALOR PAGO R$".Length - "FORMA DE PAGAMENTO".Length, ' ') + "VALOR PAGO R$\r\n";

               foreach (var formaPagtoRodape in rodape.LineFormaPagtoRodape) strline = strline + formaPagtoRodape.tPag + "\r\n";
            }

            if (!string.IsNullOrEmpty(rodape.LineTroco)) strline = strline + rodape.LineTroco + "\r\n";

            strline = strline + txtCenter("".PadLeft(tam, '-'), tam) + (((dynamic)configuracao.configuracao).printerQuebraLinha ? "\r\n" : "");

            printerConfiguracaoMetodos.setTexto(command + strline, configuracao);

         } catch (Exception) { }
      }
      /// <summary>
      /// Prints the approximate-tax line, "Valor aprox. dos tributos R$" (28 characters) with the
      /// value right-aligned to tam, then a rule. If no vTotTrib was read, the Length call throws
      /// and nothing of this block prints.
      /// </summary>
      internal static void imprimirTributo(printTributo tributo, printerConfiguracao configuracao) {
         try {
            // Parametrizacao impressora 
            var infAdicional = @"Valor aprox. dos tributos R$";
            var strline = "";
            var command = getEspacamento(configuracao);

            tributo.vTotTrib = infAdicional + "".PadLeft(tam - (tributo.vTotTrib.Length + infAdicional.Length), ' ') + tributo.vTotTrib;
            strline = strline + tributo.vTotTrib + "\r\n";
            strline = strline + txtCenter("".PadLeft(tam, '-'), tam) + (((dynamic)configuracao.configuracao).printerQuebraLinha ? "\r\n" : "");

            printerConfiguracaoMetodos.setTexto(command + strline, configuracao);

         } catch (Exception) { }
      }
      /// <summary>
      /// Prints the complementary text as received, without centering or wrapping to tam, and only
      /// when printerInformacaoPagamento is set.
      /// </summary>
      internal static void imprimirInfCpl(string frase, printerConfiguracao configuracao) {
         try {
            if (configuracao != null && configuracao.printerInformacaoPagamento) {
               var strline = "";
               var command = getEspacamento(configuracao);

               strline = strline + frase + "\r\n";
               strline = strline + txtCenter("".PadLeft(tam, '-'), tam) + (((dynamic)configuracao.configuracao).printerQuebraLinha ? "\r\n" : "");

               printerConfiguracaoMetodos.setTexto(command + strline, configuracao);
            }
         } catch (Exception) { }
      }
      /// <summary>
      /// Prints the optional contingency and homologation banners, the number, series and issue
      /// line, the consultation address and the access key in groups.
      /// </summary>
      internal static void imprimirConsultaNFCe(printConsultaNFCe nfce, printerConfiguracao configuracao) {
         try {
            // Parametrizacao impressora 
            var strline = "";
            var command = getEspacamento(configuracao);

            nfce.nNF = "Número: " + nfce.nNF;
            nfce.serie_ = "Série: " + nfce.serie_;
            nfce.dhEmi = "Emissão: " + nfce.dhEmi;

            // An empty pattern splits between every character, giving one element per character
            // plus empty ends, which the loop skips. A space goes before each character that
            // follows a multiple of four, so "12345678" becomes "1234 5678" and a key of n
            // characters gains (n-1)/4 spaces.
            Regex regex = new Regex("");
            string[] txtLinhas = regex.Split(nfce.chNFE);

            nfce.chNFE = "";
            for (int i = 0; i < txtLinhas.Length; i++) {
               if (i < txtLinhas.Length - 1) {
                  if (!string.IsNullOrEmpty(txtLinhas[i])) {
                     var chave = nfce.chNFE.Replace(" ", "");

                     if (chave.Length > 0 && (chave.Length % 4 == 0)) nfce.chNFE = nfce.chNFE + " ";
                     nfce.chNFE = nfce.chNFE + txtLinhas[i];
                  }
               }
            }

            if (!string.IsNullOrEmpty(nfce.contingencia)) strline = strline + txtCenter(nfce.contingencia, tam) + "\r\n";
            if (!string.IsNullOrEmpty(nfce.homologacao)) strline = strline + txtCenter(nfce.homologacao, tam) + "\r\n";

            // Number, series and issue time share one line, two spaces apart; if it is longer than
            // tam it is sent uncentered.
            var txtNumeroSerie = string.Concat(new string[] { nfce.nNF, "  ", nfce.serie_, "  ", nfce.dhEmi });
            strline = strline + txtCenter(txtNumeroSerie, tam) + "\r\n";
            strline = strline + txtCenter("Via do Consumidor", tam) + "\r\n";
            strline = strline + txtCenter("Consulte pela Chave de Acesso em:", tam) + "\r\n";
            strline = strline + txtCenter(nfce.siteSefaz, tam) + "\r\n";
            strline = strline + txtCenter("CHAVE DE ACESSO", tam) + "\r\n";
            strline = strline + txtCenter(nfce.chNFE, tam) + "\r\n";
            strline = strline + txtCenter("".PadLeft(tam, '-'), tam) + (((dynamic)configuracao.configuracao).printerQuebraLinha ? "\r\n" : "");

            printerConfiguracaoMetodos.setTexto(command + strline, configuracao);

         } catch (Exception) { }
      }
      /// <summary>
      /// Prints the consumer block when a document was read: the document line with the name
      /// appended and truncated to fit, then the address split over two lines as for the emitter.
      /// Without a document it prints only "CONSUMIDOR NÃO IDENTIFICADO", even if a name or address
      /// was read.
      /// </summary>
      internal static void imprimirConsumidor(printConsumidor consumidor, printerConfiguracao configuracao) {
         try {

            // Parametrizacao impressora 
            var strline = "";
            var command = getEspacamento(configuracao);

            if (!string.IsNullOrEmpty(consumidor.dest_CNPJCPF)) {
               consumidor.dest_CNPJCPF = "CONSUMIDOR CNPJ/CPF: " + consumidor.dest_CNPJCPF;

               // Room left for the name: "CONSUMIDOR CNPJ/CPF: " has 21 characters, so an 11-digit
               // CPF at tam 48 gives 48 - (32 + 3) = 13 name characters. A negative result makes
               // Substring throw and the block is skipped.
               int maxNome = tam - (consumidor.dest_CNPJCPF.Length + " - ".Length);
               consumidor.dest_CNPJCPF = consumidor.dest_CNPJCPF + (!string.IsNullOrEmpty(consumidor.dest_xNome) ? " - " + consumidor.dest_xNome.Substring(0, maxNome > consumidor.dest_xNome.Length ? consumidor.dest_xNome.Length : maxNome) : "");

               if (consumidor.dest_xLgr == null) consumidor.dest_xLgr = "";
               if (consumidor.dest_nro == null) consumidor.dest_nro = "";
               if (consumidor.dest_xCpl == null) consumidor.dest_xCpl = "";
               if (consumidor.dest_xBairro == null) consumidor.dest_xBairro = "";
               if (consumidor.dest_xMun == null) consumidor.dest_xMun = "";
               if (consumidor.dest_UF == null) consumidor.dest_UF = "";

               var padLogradouro = consumidor.dest_xLgr;
               var padLogradouro2 = "";

               int tamEndereco = consumidor.dest_xLgr.Length + ", ".Length + consumidor.dest_nro.Length;
               padLogradouro += tamEndereco < tam ? (!string.IsNullOrEmpty(consumidor.dest_nro) ? ", " + consumidor.dest_nro : "") : "";
               padLogradouro2 += tamEndereco > tam ? (!string.IsNullOrEmpty(consumidor.dest_nro) ? ", " + consumidor.dest_nro : "") : "";

               tamEndereco += " - ".Length + consumidor.dest_xCpl.Length;
               padLogradouro += tamEndereco < tam ? (!string.IsNullOrEmpty(consumidor.dest_xCpl) ? " - " + consumidor.dest_xCpl : "") : "";
               padLogradouro2 += tamEndereco > tam ? (!string.IsNullOrEmpty(consumidor.dest_xCpl) ? " - " + consumidor.dest_xCpl : "") : "";

               tamEndereco += " - ".Length + consumidor.dest_xBairro.Length;
               padLogradouro += tamEndereco < tam ? (!string.IsNullOrEmpty(consumidor.dest_xBairro) ? " - " + consumidor.dest_xBairro : "") : "";
               padLogradouro2 += tamEndereco > tam ? (!string.IsNullOrEmpty(consumidor.dest_xBairro) ? " - " + consumidor.dest_xBairro : "") : "";

               tamEndereco += " - ".Length + consumidor.dest_xMun.Length;
               padLogradouro += tamEndereco < tam ? (!string.IsNullOrEmpty(consumidor.dest_xMun) ? " - " + consumidor.dest_xMun : "") : "";
               padLogradouro2 += tamEndereco > tam ? (!string.IsNullOrEmpty(consumidor.dest_xMun) ? " - " + consumidor.dest_xMun : "") : "";

               tamEndereco += " / ".Length + consumidor.dest_UF.Length;
               padLogradouro += tamEndereco < tam ? (!string.IsNullOrEmpty(consumidor.dest_UF) ? " / " + consumidor.dest_UF : "") : "";
               padLogradouro2 += tamEndereco > tam ? (!string.IsNullOrEmpty(consumidor.dest_UF) ? " / " + consumidor.dest_UF : "") : "";

               strline = strline + txtCenter("CONSUMIDOR", tam) + "\r\n";
               strline = strline + txtCenter(consumidor.dest_CNPJCPF, tam) + "\r\n";
               if (!string.IsNullOrEmpty(padLogradouro)) strline = strline + txtCenter(padLogradouro, tam) + "\r\n";
               if (!string.IsNullOrEmpty(padLogradouro2)) strline = strline + txtCenter(padLogradouro2, tam) + "\r\n";
               strline = strline + txtCenter("".PadLeft(tam, '-'), tam) + (((dynamic)configuracao.configuracao).printerQuebraLinha ? "\r\n" : "");
            }
            else {
               strline = strline + txtCenter("CONSUMIDOR NÃO IDENTIFICADO", tam) + "\r\n";
               strline = strline + txtCenter("".PadLeft(tam, '-'), tam) + (((dynamic)configuracao.configuracao).printerQuebraLinha ? "\r\n" : "");
            }

            printerConfiguracaoMetodos.setTexto(command + strline, configuracao);

         } catch (Exception) { }
      }
      /// <summary>
      /// Prints the QR code heading, builds the consultation URL with its hash parameter, sends it
      /// to the printer as a QR code, then prints the protocol line if a number was read. The
      /// qrcode model is rewritten in place, so running getQRCode on the same object afterwards
      /// would encode and prefix the parameters a second time.
      /// </summary>
      internal static void imprimirQRCode(printQRCode qrcode, printerConfiguracao configuracao) {
         try {
            // The size passed to the printer is heightQrCode * modulesizeQrCode / tam in integer
            // arithmetic: 575 * 21 = 12075, so tam 48 gives 251 and tam 56 gives 215.
            int heightQrCode = 575, modulesizeQrCode = 21;

            // Parametrizacao impressora 
            var strline = "";
            var command = getEspacamento(configuracao);

            strline = strline + txtCenter(@"CONSULTA VIA LEITOR DE QR CODE", tam);

            printerConfiguracaoMetodos.setTexto(command + strline, configuracao);

            qrcode.urlQRCode = qrcode.urlQRCode + "?";
            // dhEmi and digVal are sent as the hex of their UTF-8 bytes with BitConverter's dashes
            // removed, so "AB" becomes "4142". A null value throws here, and then neither the QR
            // code nor the protocol line prints.
            qrcode.dhEmi = BitConverter.ToString(Encoding.UTF8.GetBytes(qrcode.dhEmi)).Replace("-", "");
            qrcode.digVal = BitConverter.ToString(Encoding.UTF8.GetBytes(qrcode.digVal)).Replace("-", "");

            // Each parameter becomes "name=value" or empty; empty ones are left out of both the
            // hash input and the URL below.
            qrcode.chNFe = string.IsNullOrEmpty(qrcode.chNFe) ? "" : "chNFe=" + qrcode.chNFe;
            qrcode.nVersao = !string.IsNullOrEmpty(qrcode.nVersao) ? "nVersao=" + qrcode.nVersao : "";
            qrcode.tpAmb = !string.IsNullOrEmpty(qrcode.tpAmb) ? "tpAmb=" + qrcode.tpAmb : "";
            qrcode.cDest = !string.IsNullOrEmpty(qrcode.cDest) ? "cDest=" + qrcode.cDest : "";
            qrcode.dhEmi = !string.IsNullOrEmpty(qrcode.dhEmi) ? "dhEmi=" + qrcode.dhEmi : "";
            qrcode.vNF = !string.IsNullOrEmpty(qrcode.vNF) ? "vNF=" + qrcode.vNF : "";
            qrcode.vICMS = !string.IsNullOrEmpty(qrcode.vICMS) ? "vICMS=" + qrcode.vICMS : "";
            qrcode.digVal = !string.IsNullOrEmpty(qrcode.digVal) ? "digVal=" + qrcode.digVal : "";
            qrcode.cIdToken = !string.IsNullOrEmpty(qrcode.cIdToken) ? "cIdToken=" + qrcode.cIdToken : "";

            // Hash input: the parameters joined by "&" in a fixed order, with the CSC appended
            // directly after the cIdToken value, without a separator. The URL below repeats the
            // same parameters without the CSC, so the CSC affects only the hash.
            qrcode.cHashQRCode = string.Concat(new string[] {
               qrcode.chNFe,
               !string.IsNullOrEmpty(qrcode.nVersao) ? "&" + qrcode.nVersao : "",
               !string.IsNullOrEmpty(qrcode.tpAmb) ? "&" + qrcode.tpAmb : "",
               !string.IsNullOrEmpty(qrcode.cDest) ? "&" + qrcode.cDest : "",
               !string.IsNullOrEmpty(qrcode.dhEmi) ? "&" + qrcode.dhEmi : "",
               !string.IsNullOrEmpty(qrcode.vNF) ? "&" + qrcode.vNF : "",
               !string.IsNullOrEmpty(qrcode.vICMS) ? "&" + qrcode.vICMS : "",
               !string.IsNullOrEmpty(qrcode.digVal) ? "&" + qrcode.digVal : "",
               !string.IsNullOrEmpty(qrcode.cIdToken) ? "&" + qrcode.cIdToken + qrcode.CSC : "" });
            // The hash is the lowercase hex SHA-1 of the input's ASCII bytes, 40 characters, added
            // as the last parameter.
            qrcode.cHashQRCode = "cHashQRCode=" + CalculateSHA1Hash(qrcode.cHashQRCode);

            // URL form: base address, "?", the parameters joined by "&", then "&cHashQRCode=" and
            // the hash.
            strline = string.Concat(new string[] {
               qrcode.urlQRCode,
               qrcode.chNFe,
               !string.IsNullOrEmpty(qrcode.nVersao) ? "&" + qrcode.nVersao : "",
               !string.IsNullOrEmpty(qrcode.tpAmb) ? "&" + qrcode.tpAmb : "",
               !string.IsNullOrEmpty(qrcode.cDest) ? "&" + qrcode.cDest : "",
               !string.IsNullOrEmpty(qrcode.dhEmi) ? "&" + qrcode.dhEmi : "",
               !string.IsNullOrEmpty(qrcode.vNF) ? "&" + qrcode.vNF : "",
               !string.IsNullOrEmpty(qrcode.vICMS) ? "&" + qrcode.vICMS : "",
               !string.IsNullOrEmpty(qrcode.digVal) ? "&" + qrcode.digVal : "",
               !string.IsNullOrEmpty(qrcode.cIdToken) ? "&" + qrcode.cIdToken : "",
               "&",
               qrcode.cHashQRCode });

            // The optional CRLF becomes part of the string passed to the QR code call.
            strline = strline + (((dynamic)configuracao.configuracao).printerQuebraLinha ? "\r\n" : "");

            // Sent through the printer layer's QR call rather than setTexto, so no spacing prefix
            // goes with it.
            Printing.imprimirQRCode(strline, heightQrCode * modulesizeQrCode / tam, configuracao);

            // Protocol line: the number and the formatted receipt time, centered, then a rule;
            // omitted when no nProt was read.
            if (!string.IsNullOrEmpty(qrcode.nProt)) {
               qrcode.nProt = string.Concat("Protocolo de autorização: ", qrcode.nProt, " ", qrcode.dhRecbto);

               strline = "";
               strline = strline + txtCenter(qrcode.nProt, tam) + "\r\n";
               strline = strline + txtCenter("".PadLeft(tam, '-'), tam) + (((dynamic)configuracao.configuracao).printerQuebraLinha ? "\r\n" : "");

               printerConfiguracaoMetodos.setTexto(command + strline, configuracao);
            }
         } catch (Exception) { }
      }
      /// <summary>
      /// Builds the same URL as imprimirQRCode, ending in CRLF, for the report's QR image, and
      /// rewrites the model the same way. Any exception, such as a null dhEmi or digVal, makes it
      /// return null instead of throwing.
      /// </summary>
      internal static string getQRCode(printQRCode qrcode) {
         try {
            var strline = "";

            qrcode.urlQRCode = qrcode.urlQRCode + "?";
            qrcode.dhEmi = BitConverter.ToString(Encoding.UTF8.GetBytes(qrcode.dhEmi)).Replace("-", "");
            qrcode.digVal = BitConverter.ToString(Encoding.UTF8.GetBytes(qrcode.digVal)).Replace("-", "");

            qrcode.chNFe = string.IsNullOrEmpty(qrcode.chNFe) ? "" : "chNFe=" + qrcode.chNFe;
            qrcode.nVersao = !string.IsNullOrEmpty(qrcode.nVersao) ? "nVersao=" + qrcode.nVersao : "";
            qrcode.tpAmb = !string.IsNullOrEmpty(qrcode.tpAmb) ? "tpAmb=" + qrcode.tpAmb : "";
            qrcode.cDest = !string.IsNullOrEmpty(qrcode.cDest) ? "cDest=" + qrcode.cDest : "";
            qrcode.dhEmi = !string.IsNullOrEmpty(qrcode.dhEmi) ? "dhEmi=" + qrcode.dhEmi : "";
            qrcode.vNF = !string.IsNullOrEmpty(qrcode.vNF) ? "vNF=" + qrcode.vNF : "";
            qrcode.vICMS = !string.IsNullOrEmpty(qrcode.vICMS) ? "vICMS=" + qrcode.vICMS : "";
            qrcode.digVal = !string.IsNullOrEmpty(qrcode.digVal) ? "digVal=" + qrcode.digVal : "";
            qrcode.cIdToken = !string.IsNullOrEmpty(qrcode.cIdToken) ? "cIdToken=" + qrcode.cIdToken : "";

            qrcode.cHashQRCode = string.Concat(new string[] {
               qrcode.chNFe,
               !string.IsNullOrEmpty(qrcode.nVersao) ? "&" + qrcode.nVersao : "",
               !string.IsNullOrEmpty(qrcode.tpAmb) ? "&" + qrcode.tpAmb : "",
               !string.IsNullOrEmpty(qrcode.cDest) ? "&" + qrcode.cDest : "",
               !string.IsNullOrEmpty(qrcode.dhEmi) ? "&" + qrcode.dhEmi : "",
               !string.IsNullOrEmpty(qrcode.vNF) ? "&" + qrcode.vNF : "",
               !string.IsNullOrEmpty(qrcode.vICMS) ? "&" + qrcode.vICMS : "",
               !string.IsNullOrEmpty(qrcode.digVal) ? "&" + qrcode.digVal : "",
               !string.IsNullOrEmpty(qrcode.cIdToken) ? "&" + qrcode.cIdToken + qrcode.CSC : "" });
            qrcode.cHashQRCode = "cHashQRCode=" + CalculateSHA1Hash(qrcode.cHashQRCode);

            strline = string.Concat(new string[] {
               qrcode.urlQRCode,
               qrcode.chNFe,
               !string.IsNullOrEmpty(qrcode.nVersao) ? "&" + qrcode.nVersao : "",
               !string.IsNullOrEmpty(qrcode.tpAmb) ? "&" + qrcode.tpAmb : "",
               !string.IsNullOrEmpty(qrcode.cDest) ? "&" + qrcode.cDest : "",
               !string.IsNullOrEmpty(qrcode.dhEmi) ? "&" + qrcode.dhEmi : "",
               !string.IsNullOrEmpty(qrcode.vNF) ? "&" + qrcode.vNF : "",
               !string.IsNullOrEmpty(qrcode.vICMS) ? "&" + qrcode.vICMS : "",
               !string.IsNullOrEmpty(qrcode.digVal) ? "&" + qrcode.digVal : "",
               !string.IsNullOrEmpty(qrcode.cIdToken) ? "&" + qrcode.cIdToken : "",
               "&",
               qrcode.cHashQRCode,
               "\r\n" });

            return strline;
         } catch (Exception) {
            // A null result reaches the QR encoder in getDanfeDataSet, whose surrounding try then
            // leaves the QRCode column unset if encoding fails.
            return null;
         }
      }
      /// <summary>
      /// Prints one fixed centered line after the QR code block, followed by CRLF when
      /// printerQuebraLinha is set.
      /// </summary>
      internal static void imprimirDivulgacao(printerConfiguracao configuracao) {

         try {
            // Parametrizacao impressora
            var txt = "Informacoes Adicionais em www.divulgacao.example";
            var strline = "";
            var command = getEspacamento(configuracao);

            strline = strline + txtCenter(txt, tam) + (((dynamic)configuracao.configuracao).printerQuebraLinha ? "\r\n" : "");

            printerConfiguracaoMetodos.setTexto(command + strline, configuracao);

         } catch (Exception) {
         }
      }
      /// <summary>
      /// Emits quebraLinhaFinal blank lines before the cut. A settings object without that
      /// member throws, and the lines are then skipped.
      /// </summary>
      internal static void imprimirQuebraLinha(printerConfiguracao configuracao) {
         try {
            // Parametrizacao impressora 
            string strline = "";
            // A quebraLinhaFinal of 4 builds four CRLF pairs; zero or a negative value builds
            // none, and then nothing is sent.
            for (int i = 0; i < ((dynamic)configuracao.configuracao).quebraLinhaFinal; i++) strline = strline + "\r\n";

            if (strline != "") {
               printerConfiguracaoMetodos.setTexto(strline, configuracao);
            }

         } catch (Exception) {
         }
      }
      /// <summary>
      /// Sends the cut through the printer layer; errors are ignored, so a failed cut does not fail
      /// the receipt.
      /// </summary>
      internal static void imprimirCortarTotal(printerConfiguracao configuracao) {

         try {
            Printing.imprimirGuilhotina(1, configuracao);
         } catch (Exception) { }

      }

      /// <summary>
      /// Turns a payment code into a label. The code is first passed through Utils.Apenas and
      /// compared with the listed two-character codes; any other value is returned in that
      /// processed form, and null or empty input is returned unchanged.
      /// </summary>
      private static string tipoPagamento(string tPag)
      {
         if (!string.IsNullOrEmpty(tPag))
         {
            tPag = Utils.Apenas(tPag);

            switch (tPag)
            {
               case "01": { tPag = "Dinheiro"; break; }
               case "02": { tPag = "Cheque"; break; }
               case "03": { tPag = "Cartao de Credito"; break; }
               case "04": { tPag = "Cartao de Debito"; break; }
               case "05": { tPag = "Cartão da Loja"; break; }
               case "10": { tPag = "Vale Alim."; break; }
               case "11": { tPag = "Vale Presente"; break; }
               case "16": { tPag = "Dep. Bancario"; break; }
               case "17": { tPag = "Una PIX Transf."; break; }
               case "99": { tPag = "Outros"; break; }
            }
         }

         return tPag;
      }

      /// <summary>
      /// Centers by adding (tamanho - length) / 2 spaces on the left only, with integer division;
      /// 30 characters at width 48 get 9 spaces. Text as long as or longer than tamanho is returned
      /// as is, and null text throws.
      /// </summary>
      private static string txtCenter(string texto, int tamanho) {
         var messsageWithCenter = "";

         if (tamanho - texto.Length > 0) messsageWithCenter = ("".PadLeft((tamanho - texto.Length) / 2, ' ') + texto);
         else messsageWithCenter = texto;

         return messsageWithCenter;
      }
      /// <summary>
      /// SHA-1 over the ASCII bytes of input, written as lowercase hex with two characters per
      /// byte. ASCIIEncoding replaces characters outside ASCII with "?" before hashing.
      /// </summary>
      private static string CalculateSHA1Hash(string input) {
         SHA1 sha1 = SHA1Managed.Create();
         ASCIIEncoding encoding = new ASCIIEncoding();
         byte[] stream = null;
         StringBuilder sb = new StringBuilder();
         stream = sha1.ComputeHash(encoding.GetBytes(input));

         foreach (byte b in stream)
            sb.Append(b.ToString("x2"));

         return sb.ToString();
      }
      /// <summary>
      /// Prefix for each block: the characters 27 and 51, ESC and "3", the ESC/POS line-spacing
      /// command, followed by one character holding printerLinesBetweenProducts, or 20 when that is
      /// not positive. Returns an empty string for a null configuration and for the one type whose
      /// spacing imprimirCabecalho sends itself.
      /// </summary>
      private static string getEspacamento(printerConfiguracao configuracao) {
         string command = "";
         if (configuracao != null) {
            if (configuracao.printerTipoImpressora != tipoImpressora.Sweda) {
               if (configuracao.printerLinesBetweenProducts > 0) command = string.Concat(Convert.ToChar(27), Convert.ToChar(51), Convert.ToChar(configuracao.printerLinesBetweenProducts));
               else command = string.Concat(Convert.ToChar(27), Convert.ToChar(51), Convert.ToChar(20));
            }
         }
         return command;
      }
      /// <summary>
      /// Fills the report dataset for WindowsPadrao: one DanfeA4_Result row holding header, logo,
      /// QR image, consultation, tax, protocol, consumer, item header and footer, and one
      /// DanfeA4_elm_Result row per item. The text follows the thermal layout but joins lines with
      /// "\n" and leaves the consultation and consumer text uncentered. Most sections have their
      /// own try, so a failing section leaves its columns unset; errors outside them are rethrown
      /// wrapped in an Exception.
      /// </summary>
      private static EnotaNFCe.Modelos.MSW.DatasetSW.DanfeA4DataSet getDanfeDataSet(printCabecalho cabecalho, ArrayList divisao3, printProdutoRodape rodape, string infCpl, ArrayList divisao4Pag, printTributo tributo, printConsultaNFCe nfce, printConsumidor consumidor, printQRCode pQrCode, printerConfiguracao configuracao) {

         EnotaNFCe.Modelos.MSW.DatasetSW.DanfeA4DataSet ds = new EnotaNFCe.Modelos.MSW.DatasetSW.DanfeA4DataSet();
         try {

            // The thread culture is set to pt-BR and not restored, so later culture-dependent
            // parsing and formatting on the calling thread, such as Convert.ToDateTime in a
            // following imprimirNFCe, uses pt-BR.
            if (Thread.CurrentThread.CurrentCulture.Name != "pt-BR") {
               Thread.CurrentThread.CurrentCulture = new CultureInfo("pt-BR");
               Thread.CurrentThread.CurrentUICulture = CultureInfo.CreateSpecificCulture("pt-BR");
            }

            DataRow t2 = ds.Tables["DanfeA4_Result"].NewRow();

            #region Cabecalho
            var strline = "";

            cabecalho.emit_CNPJ = "CNPJ: " + cabecalho.emit_CNPJ;
            cabecalho.emit_IE = "IE: " + cabecalho.emit_IE;

            // Same two-line document and address split as imprimirCabecalho, measured against tam,
            // but the lines are joined with "\n" and stored instead of printed.
            int tamDocumento = cabecalho.emit_CNPJ.Length + " / ".Length + cabecalho.emit_IE.Length;
            var txtDocumento = cabecalho.emit_CNPJ + (tamDocumento < tam ? (!string.IsNullOrEmpty(cabecalho.emit_IE) ? " / " + cabecalho.emit_IE : "") : "");
            var txtDocumento2 = tamDocumento > tam ? cabecalho.emit_IE : "";

            if (cabecalho.emit_xLgr == null) cabecalho.emit_xLgr = "";
            if (cabecalho.emit_nro == null) cabecalho.emit_nro = "";
            if (cabecalho.emit_xCpl == null) cabecalho.emit_xCpl = "";
            if (cabecalho.emit_xBairro == null) cabecalho.emit_xBairro = "";
            if (cabecalho.emit_xMun == null) cabecalho.emit_xMun = "";
            if (cabecalho.emit_UF == null) cabecalho.emit_UF = "";

            var txtEndereco = cabecalho.emit_xLgr;
            var txtEndereco2 = "";

            int tamEndereco = cabecalho.emit_xLgr.Length + ", ".Length + cabecalho.emit_nro.Length;
            txtEndereco += tamEndereco < tam ? (!string.IsNullOrEmpty(cabecalho.emit_nro) ? ", " + cabecalho.emit_nro : "") : "";
            txtEndereco2 += tamEndereco > tam ? (!string.IsNullOrEmpty(cabecalho.emit_nro) ? ", " + cabecalho.emit_nro : "") : "";

            tamEndereco += " - ".Length + cabecalho.emit_xCpl.Length;
            txtEndereco += tamEndereco < tam ? (!string.IsNullOrEmpty(cabecalho.emit_xCpl) ? " - " + cabecalho.emit_xCpl : "") : "";
            txtEndereco2 += tamEndereco > tam ? (!string.IsNullOrEmpty(cabecalho.emit_xCpl) ? " - " + cabecalho.emit_xCpl : "") : "";

            tamEndereco += " - ".Length + cabecalho.emit_xBairro.Length;
            txtEndereco += tamEndereco < tam ? (!string.IsNullOrEmpty(cabecalho.emit_xBairro) ? " - " + cabecalho.emit_xBairro : "") : "";
            txtEndereco2 += tamEndereco > tam ? (!string.IsNullOrEmpty(cabecalho.emit_xBairro) ? " - " + cabecalho.emit_xBairro : "") : "";

            tamEndereco += " - ".Length + cabecalho.emit_xMun.Length;
            txtEndereco += tamEndereco < tam ? (!string.IsNullOrEmpty(cabecalho.emit_xMun) ? " - " + cabecalho.emit_xMun : "") : "";
            txtEndereco2 += tamEndereco > tam ? (!string.IsNullOrEmpty(cabecalho.emit_xMun) ? " - " + cabecalho.emit_xMun : "") : "";

            // The UF separator here is "/" without spaces, two characters shorter than in
            // imprimirCabecalho, so near the limit the wrap point can differ from the printed
            // header.
            tamEndereco += "/".Length + cabecalho.emit_UF.Length;
            txtEndereco += tamEndereco < tam ? (!string.IsNullOrEmpty(cabecalho.emit_UF) ? "/" + cabecalho.emit_UF : "") : "";
            txtEndereco2 += tamEndereco > tam ? (!string.IsNullOrEmpty(cabecalho.emit_UF) ? "/" + cabecalho.emit_UF : "") : "";

            strline = strline + txtCenter(cabecalho.emit_xNome, tam);
            if (!string.IsNullOrEmpty(txtDocumento)) strline = strline + "\n" + txtCenter(txtDocumento, tam);
            if (!string.IsNullOrEmpty(txtDocumento2)) strline = strline + "\n" + txtCenter(txtDocumento2, tam);
            if (!string.IsNullOrEmpty(txtEndereco)) strline = strline + "\n" + txtCenter(txtEndereco, tam);
            if (!string.IsNullOrEmpty(txtEndereco2)) strline = strline + "\n" + txtCenter(txtEndereco2, tam);

            // The header text goes into the xNome column, and Ordem is 1 for the single main row.
            t2["xNome"] = strline;
            t2["Ordem"] = 1;
            #endregion

            #region Logo e QRCode
            try {
               if (cabecalho.emit_Logo != null) {
                  if (File.Exists(cabecalho.emit_Logo)) {
                     using (var ms = new MemoryStream()) {
                        // The logo is loaded from the file path and re-encoded as PNG bytes. A
                        // missing file leaves Logo unset, while a file that cannot be loaded
                        // throws out of this try, so the QR code is skipped as well.
                        Image.FromFile(cabecalho.emit_Logo).Save(ms, ImageFormat.Png);
                        ms.Flush();
                        // ToArray copies the PNG bytes out before the stream is disposed.
                        t2["Logo"] = ms.ToArray();
                     }
                  }
               }

               // QR image for the report: byte mode, error correction level M, scale 3 and version
               // 0, encoding the getQRCode string with Encoding.Default; its PNG bytes go to the
               // QRCode column.
               var encoder = new QRCodeEncoder();
               encoder.QRCodeEncodeMode = QRCodeEncoder.ENCODE_MODE.BYTE;
               encoder.QRCodeScale = 3;
               encoder.QRCodeVersion = 0;
               encoder.QRCodeErrorCorrect = QRCodeEncoder.ERROR_CORRECTION.M;

               Image imagemQrCode = encoder.Encode(getQRCode(pQrCode), Encoding.Default);
               using (var ms = new MemoryStream()) {
                  imagemQrCode.Save(ms, ImageFormat.Png);
                  ms.Flush();
                  t2["QRCode"] = ms.ToArray();
               }
            } catch (Exception) { }
            #endregion

            #region Consulta, Tributos e Protocolo
            try {
               nfce.nNF = "Número: " + nfce.nNF;
               nfce.serie_ = "Série: " + nfce.serie_;
               nfce.dhEmi = "Emissão: " + nfce.dhEmi;

               Regex regex = new Regex("");
               // Same four-character grouping of the access key as imprimirConsultaNFCe.
               string[] txtLinhas = regex.Split(nfce.chNFE);

               nfce.chNFE = "";
               for (int i = 0; i < txtLinhas.Length; i++) {
                  if (i < txtLinhas.Length - 1) {
                     if (!string.IsNullOrEmpty(txtLinhas[i])) {
                        var chave = nfce.chNFE.Replace(" ", "");

                        if (chave.Length > 0 && (chave.Length % 4 == 0)) nfce.chNFE = nfce.chNFE + " ";
                        nfce.chNFE = nfce.chNFE + txtLinhas[i];
                     }
                  }
               }

               strline = "";
               // Banners come first when present, each on its own line, followed by the number
               // line and the fixed consultation text.
               if (!string.IsNullOrEmpty(nfce.contingencia)) strline = strline + nfce.contingencia + "\n";
               if (!string.IsNullOrEmpty(nfce.homologacao)) strline = strline + nfce.homologacao + "\n";
               strline = string.Concat(new string[] { strline, nfce.nNF, "  ", nfce.serie_, "  ", nfce.dhEmi, "\n" });
               strline = strline + "Via do Consumidor\n";
               strline = strline + "Consulte pela Chave de Acesso em:\n";
               strline = strline + nfce.siteSefaz + "\n";
               strline = strline + "CHAVE DE ACESSO\n";
               strline = strline + nfce.chNFE;

               // The whole consultation text goes into the nNF column, and the formatted tax value
               // into vTotTrib as is.
               t2["nNF"] = strline;
               t2["vTotTrib"] = tributo.vTotTrib;

               if (!string.IsNullOrEmpty(pQrCode.nProt)) {
                  // The protocol text is stored only when a number was read; otherwise the column
                  // stays unset.
                  t2["Protocolo"] = string.Concat("Protocolo de autorização: ", pQrCode.nProt, " ", pQrCode.dhRecbto);
               }
            } catch (Exception) { }
            #endregion

            #region Consumidor
            try {
               strline = "";
               if (!string.IsNullOrEmpty(consumidor.dest_CNPJCPF)) {
                  consumidor.dest_CNPJCPF = "CONSUMIDOR CNPJ/CPF: " + consumidor.dest_CNPJCPF;

                  // Same name truncation and two-line address split as imprimirConsumidor,
                  // measured against tam.
                  int maxNome = tam - (consumidor.dest_CNPJCPF.Length + " - ".Length);
                  consumidor.dest_CNPJCPF = consumidor.dest_CNPJCPF + (!string.IsNullOrEmpty(consumidor.dest_xNome) ? " - " + consumidor.dest_xNome.Substring(0, maxNome > consumidor.dest_xNome.Length ? consumidor.dest_xNome.Length : maxNome) : "");

                  if (consumidor.dest_xLgr == null) consumidor.dest_xLgr = "";
                  if (consumidor.dest_nro == null) consumidor.dest_nro = "";
                  if (consumidor.dest_xCpl == null) consumidor.dest_xCpl = "";
                  if (consumidor.dest_xBairro == null) consumidor.dest_xBairro = "";
                  if (consumidor.dest_xMun == null) consumidor.dest_xMun = "";
                  if (consumidor.dest_UF == null) consumidor.dest_UF = "";

                  var padLogradouro = consumidor.dest_xLgr;
                  var padLogradouro2 = "";

                  int tamDestino = consumidor.dest_xLgr.Length + ", ".Length + consumidor.dest_nro.Length;
                  padLogradouro += tamDestino < tam ? (!string.IsNullOrEmpty(consumidor.dest_nro) ? ", " + consumidor.dest_nro : "") : "";
                  padLogradouro2 += tamDestino > tam ? (!string.IsNullOrEmpty(consumidor.dest_nro) ? ", " + consumidor.dest_nro : "") : "";

                  tamDestino += " - ".Length + consumidor.dest_xCpl.Length;
                  padLogradouro += tamDestino < tam ? (!string.IsNullOrEmpty(consumidor.dest_xCpl) ? " - " + consumidor.dest_xCpl : "") : "";
                  padLogradouro2 += tamDestino > tam ? (!string.IsNullOrEmpty(consumidor.dest_xCpl) ? " - " + consumidor.dest_xCpl : "") : "";

                  tamDestino += " - ".Length + consumidor.dest_xBairro.Length;
                  padLogradouro += tamDestino < tam ? (!string.IsNullOrEmpty(consumidor.dest_xBairro) ? " - " + consumidor.dest_xBairro : "") : "";
                  padLogradouro2 += tamDestino > tam ? (!string.IsNullOrEmpty(consumidor.dest_xBairro) ? " - " + consumidor.dest_xBairro : "") : "";

                  tamDestino += " - ".Length + consumidor.dest_xMun.Length;
                  padLogradouro += tamDestino < tam ? (!string.IsNullOrEmpty(consumidor.dest_xMun) ? " - " + consumidor.dest_xMun : "") : "";
                  padLogradouro2 += tamDestino > tam ? (!string.IsNullOrEmpty(consumidor.dest_xMun) ? " - " + consumidor.dest_xMun : "") : "";

                  tamDestino += " / ".Length + consumidor.dest_UF.Length;
                  padLogradouro += tamDestino < tam ? (!string.IsNullOrEmpty(consumidor.dest_UF) ? " / " + consumidor.dest_UF : "") : "";
                  padLogradouro2 += tamDestino > tam ? (!string.IsNullOrEmpty(consumidor.dest_UF) ? " / " + consumidor.dest_UF : "") : "";

                  strline = strline + "CONSUMIDOR";
                  strline = strline + "\n" + consumidor.dest_CNPJCPF;
                  if (!string.IsNullOrEmpty(padLogradouro)) strline = strline + "\n" + padLogradouro;
                  if (!string.IsNullOrEmpty(padLogradouro2)) strline = strline + "\n" + padLogradouro2;
               }
               else {
                  strline = strline + "CONSUMIDOR NÃO IDENTIFICADO";
               }
               t2["Consumidor"] = strline;
            } catch {
            }
            #endregion

            #region Cabecalho dos Itens
            strline = "";
            strline = strline + "#   CODIGO   DESCRICAO\r\n";
            strline = strline + "QTDE UN X VLR.UNITARIO";
            strline = strline + "".PadLeft(tam - ("QTDE UN X VLR.UNITARIO".Length + "VLR.TOT.ITEM".Length), ' ') + "VLR.TOT.ITEM";
            // The item column header is stored in the xMun column; at tam 57 the gap between the
            // two labels on its second row is 23 spaces.
            t2["xMun"] = strline;
            #endregion

            #region Rodape
            try {
               strline = "";
               // Footer lines use the same right-aligned layout as imprimirItemRodape; the
               // complementary text is appended after a rule only when printerInformacaoPagamento
               // is set and infCpl is present.
               rodape.LineTotalItens = "TOTAL DE ITENS" + "".PadLeft(tam - (rodape.LineTotalItens.Length + "TOTAL DE ITENS".Length), ' ') + rodape.LineTotalItens;
               rodape.LineValorTotal = "VALOR TOTAL R$" + "".PadLeft(tam - (rodape.LineValorTotal.Length + "VALOR TOTAL R$".Length), ' ') + rodape.LineValorTotal;

               if (!string.IsNullOrEmpty(rodape.LineTroco)) rodape.LineTroco = "TROCO R$" + "".PadLeft(tam - (rodape.LineTroco.Length + "TROCO R$".Length), ' ') + rodape.LineTroco;

               for (int i = 0; i < rodape.LineFormaPagtoRodape.Length; i++) {
                  var formaPagto = rodape.LineFormaPagtoRodape[i];
                  formaPagto.tPag = formaPagto.tPag + "".PadLeft(tam - (formaPagto.vPag.Length + formaPagto.tPag.Length), ' ') + formaPagto.vPag;
               }

               strline = strline + rodape.LineTotalItens;
               strline = strline + "\n" + rodape.LineValorTotal;

               if (rodape.LineFormaPagtoRodape != null && rodape.LineFormaPagtoRodape.Length > 0) {
                  strline = strline + "\nFORMA DE PAGAMENTO" + "".PadLeft(tam - "VALOR PAGO R$".Length - "FORMA DE PAGAMENTO".Length, ' ') + "VALOR PAGO R$";

                  foreach (var formaPagtoRodape in rodape.LineFormaPagtoRodape) strline = strline + "\n" + formaPagtoRodape.tPag;
               }

               if (!string.IsNullOrEmpty(rodape.LineTroco)) strline = strline + "\n" + rodape.LineTroco;

               if (configuracao != null && configuracao.printerInformacaoPagamento && !string.IsNullOrEmpty(infCpl)) {
                  strline = strline + "\r\n" + txtCenter("".PadLeft(tam, '-'), tam) + "\r\n";
                  strline = strline + infCpl;
               }

               t2["Rodape"] = strline;
            } catch (Exception) { }
            #endregion

            // The main row is added after every section has been attempted, so it exists even when
            // some columns stayed unset.
            ds.Tables["DanfeA4_Result"].Rows.Add(t2);

            #region Itens
            foreach (printProduto produto in divisao3) {
               try {
                  // Each item row carries Ordem 1 and its text, two to four lines, in xProd.
                  DataRow dR = ds.Tables["DanfeA4_elm_Result"].NewRow();
                  dR["Ordem"] = 1;

                  // Report item widths differ from the thermal ones: at tam 57 the description
                  // gets 57 - 20 - 2 = 35 characters and the total 57 - 38 - 5 = 14. A tam too
                  // small for these sums gives negative widths, which throw and drop the item.
                  int maxItem = 8, maxCodigo = 12;
                  int maxDescricao = tam - (maxItem + maxCodigo) - 2;
                  int maxQuantidade = 8, maxUnidade = 5, maxValorUnitario = 25;
                  int maxValorTotal = tam - (maxQuantidade + maxUnidade + maxValorUnitario) - 5;
                  strline = "";

                  produto.det_nItem = produto.det_nItem.PadRight(maxItem, ' ').Substring(0, maxItem);
                  produto.prod_cProd = produto.prod_cProd.PadRight(maxCodigo, ' ').Substring(0, maxCodigo);
                  produto.prod_xProd = produto.prod_xProd.PadRight(maxDescricao, ' ').Substring(0, maxDescricao);
                  produto.prod_qCom = produto.prod_qCom.PadRight(maxQuantidade, ' ').Substring(0, maxQuantidade);
                  produto.prod_uCom = produto.prod_uCom.PadRight(maxUnidade, ' ').Substring(0, maxUnidade);
                  produto.prod_vUnCom = produto.prod_vUnCom.PadRight(maxValorUnitario, ' ').Substring(0, maxValorUnitario);
                  produto.prod_vProd = produto.prod_vProd.PadLeft(maxValorTotal, ' ').Substring(0, maxValorTotal);

                  if (!string.IsNullOrEmpty(produto.prod_vDesc)) {
                     produto.prod_vDesc = string.Concat(new string[] {
                        "Desconto item ", Utils.Apenas(produto.det_nItem), ": ",
                        "".PadRight(tam - (("Desconto item " + Utils.Apenas(produto.det_nItem) + ": ").Length + ("-" + produto.prod_vDesc).Length), ' '),
                        "-", produto.prod_vDesc });
                  }
                  if (!string.IsNullOrEmpty(produto.prod_vOutro)) {
                     produto.prod_vOutro = string.Concat(new string[] {
                        "Acrescimo item ", Utils.Apenas(produto.det_nItem), ": ",
                        "".PadRight(tam - (("Acrescimo item " + Utils.Apenas(produto.det_nItem) + ": ").Length + ("+" + produto.prod_vOutro).Length), ' '),
                        "+", produto.prod_vOutro });
                  }

                  strline = string.Concat(strline, produto.det_nItem, produto.prod_cProd, produto.prod_xProd);
                  // Items render as two rows joined by "\n", the second starting with a space and
                  // using " X  " between unit and unit price.
                  strline = string.Concat(new string[] { strline, "\n ", produto.prod_qCom, produto.prod_uCom, " X  ", produto.prod_vUnCom, produto.prod_vProd });

                  if (!string.IsNullOrEmpty(produto.prod_vDesc)) strline = strline + "\n" + produto.prod_vDesc;
                  if (!string.IsNullOrEmpty(produto.prod_vOutro)) strline = strline + "\n" + produto.prod_vOutro;

                  dR["xProd"] = strline;

                  // Each item is added inside its own try, so an item that fails to format is left
                  // out while the others remain.
                  ds.Tables["DanfeA4_elm_Result"].Rows.Add(dR);
               } catch (Exception) { }
            }
            #endregion

         } catch (Exception e) { throw new Exception("DanfeNFCe.getDanfeDataSet() - Erro ao montar os dados do DANFE.", e); }

         // The dataset is returned even when some sections were left unset by their catches.
         return ds;
      }

      /// <summary>
      /// Reverses the UTF-16 code units of s; imprimirItem uses it twice to keep the rightmost
      /// characters of a padded value.
      /// </summary>
      private static string Reverse(string s) {
         char[] charArray = s.ToCharArray();
         Array.Reverse(charArray);
         return new string(charArray);
      }

   }
}
