/*
 * Sends each DANFE NFC-e printing step (start, text, QR code, cut, bitmap, close) to the wrapper
 * for the printer brand chosen in the configuration. Each method switches on
 * configuracao.tipoImpressora(), calls that brand's wrapper and returns the int code it gives
 * back, or 0 when the type has no case. Bematech calls go to MP2032 in a 32-bit process and to
 * MP2064 in a 64-bit one. The class keeps no state between calls, so the configuration object is
 * the only shared input. Any exception is rethrown as DanfeNFCeException, with a message prefix
 * naming the step that failed.
 */
using DanfeNFCe.Bematech;
using DanfeNFCe.Daruma;
using DanfeNFCe.Epson;
using DanfeNFCe.Modelos;
using DanfeNFCe.Sweda;
using System;

namespace DanfeNFCe
{
    /// <summary>
    /// Every member is static, and the public constructor does nothing, so callers use the class
    /// name directly.
    /// </summary>
    class DanfeNFCePrinter
    {
        public DanfeNFCePrinter() { }

        /// <summary>
        /// Opens the printer and returns the brand's status code. WindowsPadrao returns 1 without
        /// calling anything, and a type with no case returns 0.
        /// </summary>
        internal static int iniciarImpressora(printerConfiguracao configuracao)
        {
            try
            {
                // Starting at 0 means a printer type without a matching case reports 0 to the
                // caller.
                int retorno = 0;
                switch(configuracao.tipoImpressora())
                {
                    case tipoImpressora.WindowsPadrao:
                        retorno = 1;
                        break;
                    case tipoImpressora.Bematech:
                        // Process bitness chooses the wrapper: a 32-bit process uses MP2032 and a
                        // 64-bit process uses MP2064.
                        if(!Environment.Is64BitProcess)
                        {
                            retorno = MP2032.configurarModelo(configuracao.parametros().modelo);
                            // This call overwrites the result of configurarModelo, so only the
                            // port result reaches the caller.
                            retorno = MP2032.iniciarPorta(configuracao.parametros().porta);
                        }
                        else if(Environment.Is64BitProcess)
                        {
                            retorno = MP2064.configurarModelo(configuracao.parametros().modelo);
                            retorno = MP2064.iniciarPorta(configuracao.parametros().porta);
                        }
                        break;
                    case tipoImpressora.Daruma:
                        retorno = DarumaDelegate.iniciarImpressora(); // Daruma
                        // The Daruma setup below runs only when the start call returned exactly 1;
                        // any other code is returned as is.
                        if (retorno != 1) { break; }

                        // Each boolean option is turned into the string "S" when true and "C" when
                        // false, as the Daruma calls expect.
                        DarumaDelegate.configurarGuilhotina(configuracao.parametros().guilhotina ? "S" : "C");
                        DarumaDelegate.configurarGaveta(configuracao.parametros().gaveta ? "S" : "C");
                        DarumaDelegate.configurarAvanco("0000");
                        break;
                    case tipoImpressora.Epson:
                        retorno = InterfaceEpsonNF.ConfiguraTaxaSerial(configuracao.parametros().velicidadeTaxa);
                        // A result below 1 from the serial rate setup returns at once, and the
                        // port is not opened. For example, 0 or -1 skips IniciaPorta.
                        if (retorno < 1) { break; }
                        retorno = InterfaceEpsonNF.IniciaPorta(configuracao.parametros().porta);

                        break;
                    case tipoImpressora.Sweda:
                        retorno = SwedaDelegate.iniciarImpressora(); ;
                        break;
                }

                return retorno;
            }
            catch(Exception ex)
            {
                // Only the message of the inner exception is kept; the exception object itself is
                // not attached to the new one.
                throw new DanfeNFCeException($"Não foi possivel iniciar a impressora. {ex.Message}");
            }
          
        }

        /// <summary>
        /// Prints one block of text. Bematech receives the font and the italic, underline, expanded
        /// and bold flags from parametros(). Daruma, Epson and Sweda first pass the text through
        /// their limpaTexto with the configuration. WindowsPadrao has no case here and returns 0.
        /// </summary>
        internal static int setTexto(string texto, printerConfiguracao configuracao)
        {
            try
            {
                int retorno = 0;
                switch(configuracao.tipoImpressora())
                {
                    case tipoImpressora.Bematech:
                        if(!Environment.Is64BitProcess)
                        {
                            retorno = MP2032.imprimirFormatado(texto, configuracao.parametros().fonte, configuracao.parametros().italico, configuracao.parametros().sublinhado, configuracao.parametros().expandido, configuracao.parametros().negrito);
                        }
                        else if(Environment.Is64BitProcess)
                        {
                            retorno = MP2064.imprimirFormatado(texto, configuracao.parametros().fonte, configuracao.parametros().italico, configuracao.parametros().sublinhado, configuracao.parametros().expandido, configuracao.parametros().negrito);
                        }
                        break;
                    case tipoImpressora.Daruma:
                        // The cleaned text replaces the argument, so the wrapper prints the
                        // processed version and not the raw input.
                        texto = DarumaDelegate.limpaTexto(texto, configuracao);
                        retorno = DarumaDelegate.imprimirTexto(texto, 0); // Daruma
                        break;
                    case tipoImpressora.Epson:
                        texto = EpsonDelegate.limpaTexto(texto, configuracao);
                        retorno = EpsonDelegate.imprimirTexto(texto); // Epson
                        break;
                    case tipoImpressora.Sweda:
                        texto = SwedaDelegate.limpaTexto(texto, configuracao);
                        retorno = SwedaDelegate.imprimirTexto(texto, 0); // Sweda
                        break;
                }

                return retorno;
            }
            catch (Exception ex)
            {
                throw new DanfeNFCeException($"Erro ao imprimir. {ex.Message}");
            }
         
        }

        /// <summary>
        /// Prints the QR code. margem is used only on the Bematech path, where a barcode setup call
        /// comes before the QR print. The other brands rebuild the payload with verificarQRCode and
        /// print the result as ordinary text.
        /// </summary>
        internal static int imprimirQRCode(string qrcode, int margem, printerConfiguracao configuracao)
        {
            try
            {
                int retorno = 0;
                switch(configuracao.tipoImpressora())
                {
                    case tipoImpressora.Bematech:
                        if(!Environment.Is64BitProcess)
                        {
                            // The numeric arguments are passed unchanged. The setup result is
                            // overwritten by the print call on the next line, so only the print
                            // result is returned.
                            retorno = MP2032Delegate.configurarCodigoBarras(162, 1, 0, 0, margem);
                            retorno = MP2032Delegate.imprimirQRCode(1, 4, 0, 2, 1, qrcode);
                        }
                        else
                        {
                            retorno = MP2064Delegate.configurarCodigoBarras(162, 1, 0, 0, margem);
                            retorno = MP2064Delegate.imprimirQRCode(1, 4, 0, 2, 1, qrcode);
                        }
                        break;
                    case tipoImpressora.Daruma:
                        // verificarQRCode receives Texto.QRCode_3 and 3 together with the payload,
                        // and its output is sent through the normal text path.
                        qrcode = DarumaDelegate.verificarQRCode(qrcode, Texto.QRCode_3, 3);
                        retorno = DarumaDelegate.imprimirTexto(qrcode, 0); // Daruma
                        break;
                    case tipoImpressora.Epson:
                        qrcode = EpsonDelegate.verificarQRCode(qrcode, Texto.QRCode_3, 3);
                        retorno = EpsonDelegate.imprimirTexto(qrcode); // Epson
                        break;
                    case tipoImpressora.Sweda:
                        qrcode = SwedaDelegate.verificarQRCode(qrcode, Texto.QRCode_3, 3);
                        retorno = SwedaDelegate.imprimirTexto(qrcode, 0); // Sweda
                        break;
                }

                return retorno;
            }
            catch (Exception ex)
            {
                throw new DanfeNFCeException($"Erro ao imprimir QRCode. {ex.Message}");
            }
       
        }

        /// <summary>
        /// Cuts the paper. Bematech and Epson receive tipoAcionamento directly. Daruma turns it
        /// into a string with definirModo and prints that string. Sweda ignores tipoAcionamento and
        /// prints the text "0".
        /// </summary>
        internal static int imprimirGuilhotina(int tipoAcionamento, printerConfiguracao configuracao)
        {
            try
            {
                int retorno = 0;
                switch(configuracao.tipoImpressora())
                {
                    case tipoImpressora.Bematech:
                        if(!Environment.Is64BitProcess)
                        {
                            retorno = MP2032Delegate.cortarGuilhotina(tipoAcionamento);
                        }
                        else if(Environment.Is64BitProcess)
                        {
                            retorno = MP2064Delegate.cortarGuilhotina(tipoAcionamento);
                        }
                        break;
                    case tipoImpressora.Daruma:
                        var modo = DarumaDelegate.definirModo(tipoAcionamento);
                        retorno = DarumaDelegate.imprimirTexto(modo, 0); // Daruma
                        break;
                    case tipoImpressora.Epson:
                        retorno = EpsonDelegate.cortaPapel(tipoAcionamento); // Epson                    
                        break;
                    case tipoImpressora.Sweda:
                        // The same text call is made for every tipoAcionamento value, so the Sweda
                        // result never depends on that argument.
                        retorno = SwedaDelegate.imprimirTexto("0", 0); // Sweda
                        break;
                }

                return retorno;
            }
            catch (Exception ex)
            {
                throw new DanfeNFCeException($"Erro ao acionar a guilhotina. {ex.Message}");
            }
         
        }

        /// <summary>
        /// Prints an image from a file path. The 32-bit and 64-bit Bematech paths differ: the
        /// 32-bit call takes the path and sizes in one step, while the 64-bit path loads the bitmap
        /// into memory first and then prints it.
        /// </summary>
        internal static int imprimirBitmap(string caminhoBitmap, printerConfiguracao configuracao)
        {
            try
            {
                int retorno = 0;
                switch(configuracao.tipoImpressora())
                {
                    case tipoImpressora.Bematech:
                        if(!Environment.Is64BitProcess)
                        {
                            retorno = MP2032Delegate.imprimirBitmap(caminhoBitmap, 50, 50, 0);
                        }
                        else if(Environment.Is64BitProcess)
                        {
                            // The memory load result is replaced by the print result, so a load
                            // failure is only seen if the print call also reports it.
                            retorno = MP2064Delegate.configuraBitmapMemoria(caminhoBitmap);
                            retorno = MP2064Delegate.imprimirBitmap(0, "C");

                        }
                        break;
                    case tipoImpressora.Daruma:
                        // Daruma and Epson receive the path through logo calls, and their return
                        // code is passed back unchanged.
                        retorno = DarumaDelegate.enviarBitmapLogo(caminhoBitmap);
                        break;
                    case tipoImpressora.Epson:
                        retorno = EpsonDelegate.AdicionarLogotipo(caminhoBitmap, 0, 0, 0); // Epson
                        break;
                    case tipoImpressora.Sweda:
                        retorno = SwedaDelegate.imprimirBitmap(caminhoBitmap);

                        break;
                }

                return retorno;
            }
            catch (Exception ex)
            {
                throw new DanfeNFCeException($"Erro ao imprimir bitmap. {ex.Message}");
            }
      
        }

        /// <summary>
        /// Closes the printer. WindowsPadrao returns 1 without any call, as iniciarImpressora does.
        /// </summary>
        internal static int fecharImpressora(printerConfiguracao configuracao)
        {
            try
            {
                int retorno = 0;
                switch (configuracao.tipoImpressora())
                {
                    case tipoImpressora.WindowsPadrao:
                        retorno = 1;
                        break;
                    case tipoImpressora.Bematech:
                        if(!Environment.Is64BitProcess)
                        {
                            retorno = MP2032Delegate.fecharimpressora();
                        }
                        else if(Environment.Is64BitProcess)
                        {
                            retorno = MP2064Delegate.fecharimpressora();
                        }
                        break;
                    // No Daruma call is made here, so this case returns the initial value 0.
                    case tipoImpressora.Daruma:
                        
                        break;
                    case tipoImpressora.Epson:
                        retorno = EpsonDelegate.fechara(); // Epson
                        break;
                    case tipoImpressora.Sweda:
                        retorno = SwedaDelegate.fecharPorta(); // Sweda
                        break;
                }

                return retorno;
            } catch(Exception ex)
            {
                // Any failure in a wrapper becomes DanfeNFCeException with a close-specific prefix
                // followed by the original message.
                throw new DanfeNFCeException($"Erro ao fechar impressora. {ex.Message}");
            }
         
        }
    }
}
