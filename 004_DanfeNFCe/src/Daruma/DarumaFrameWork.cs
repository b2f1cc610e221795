using DanfeNFCe.Modelos;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace DanfeNFCe.Daruma
{
    /// <summary>
    /// Static P/Invoke declarations for DarumaFrameWork.dll, plus helpers that build Daruma tag
    /// markup and turn its return codes into text. The DLL must be findable by the Windows DLL
    /// search at the first call, or every entry point throws DllNotFoundException.
    /// </summary>
    class DarumaFrameWork
    {
        /// <summary>
        /// No CharSet is given, so every String parameter in this class is marshalled as an ANSI
        /// string by default.
        /// </summary>
        [DllImport("DarumaFrameWork.dll")]
        public static extern int eDefinirProduto_Daruma(String sProduto);

        /// <summary>
        /// szRetorno is filled by the native side, so the caller must create the StringBuilder with
        /// enough capacity for the value read.
        /// </summary>
        [DllImport("DarumaFrameWork.dll")]
        public static extern int regRetornaValorChave_DarumaFramework(String sProduto, String sChave, StringBuilder szRetorno);

        /// <summary>
        /// Envia o arquivo de imagem para a impressora.
        /// </summary>
        /// <param name="stArqOrigem">*.bmp a ser enviada.</param>
        /// <returns>Código de retorno (0 = sucesso, <0 = falha). Ver parte 2 do manual.</returns>
        [DllImport("DarumaFrameWork.dll")]
        public static extern int iEnviarBMP_DUAL_DarumaFramework(String stArqOrigem);

        /// <summary>
        /// Imprime o arquivo de texto.
        /// </summary>
        /// <param name="stPath">Caminho do *.txt a ser impresso.</param>
        /// <returns>Código de retorno (0 = sucesso, <0 = falha). Ver parte 2 do manual.</returns>
        [DllImport("DarumaFrameWork.dll")]
        public static extern int iImprimirArquivo_DUAL_DarumaFramework(String stPath);

        /// <summary>
        /// Aciona a gaveta de dinheiro que está conectada na impressora.
        /// </summary>
        /// <returns>Código de retorno (0 = sucesso, <0 = falha). Ver parte 2 do manual.</returns>
        [DllImport("DarumaFrameWork.dll")]
        public static extern int iAcionarGaveta_DUAL_DarumaFramework();

        /// <summary>
        /// Verifica o status de abertura da gaveta de dinheiro que
        /// está conectada na impressora.
        /// </summary>
        /// <param name="iStatusGaveta">Status da gaveta: 1 = Aberta, 2 = Fechada. </param>
        /// <returns>Código de retorno (0 = sucesso, <0 = falha). Ver parte 2 do manual.</returns>
        [DllImport("DarumaFrameWork.dll")]
        public static extern int rStatusGaveta_DUAL_DarumaFramework(ref int iStatusGaveta);

        /// <summary>
        /// Consulta o status de documentação da impressora.
        /// </summary>
        /// <returns>Código de retorno (0 = sucesso, <0 = falha). Ver parte 2 do manual.</returns>
        [DllImport("DarumaFrameWork.dll")]
        public static extern int rStatusDocumento_DUAL_DarumaFramework();

        /// <summary>
        /// Consulta o status da impressora.
        /// </summary>
        /// <returns>Código de retorno (0 = sucesso, <0 = falha). Ver parte 2 do manual.</returns>
        [DllImport("DarumaFrameWork.dll")]
        public static extern int rStatusImpressora_DUAL_DarumaFramework();

        /// <summary>
        /// Consulta o status da impressora.
        /// </summary>
        /// <param name="stIndice">Obter informações do status corrente do documento: 0 = Padrão, 1 = Status das cooperativas, 2 = Status do autenticador, 3 = Status do scanner, 4 = Status dos sensores</param>
        /// <param name="stTipoRetorno">Indica o retorno esperado. Tamanho máximo 10 caracteres: HEXADECIMAL = Retorno esperado em Hexadecimal, DECIMAL = Retorno esperado em Decimal, BINARIO = Retorno esperado em Binário, 0x0 = 1 caracter em Hexadecimal, 00 = 2 caracteres em Decimal, 0x000000 = 3 caracteres em Hexadecimal, 000 = 3 caracteres em Decimal, 00000000 = 8 caracteres em Decimal</param>
        /// <param name="rRetorno">Retorno esperado de acordo com a necessidade</param>
        /// <returns>Código de retorno (0 = sucesso, <0 = falha). Ver parte 2 do manual.</returns>
        [DllImport("DarumaFrameWork.dll")]
        public static extern int rConsultaStatusImpressora_DUAL_DarumaFramework(String stIndice, String stTipoRetorno, StringBuilder rRetorno);

        /// <summary>
        /// The reg* functions take their setting as a string, not a number, even where the value is
        /// numeric.
        /// </summary>
        [DllImport("DarumaFrameWork.dll")]
        public static extern int regVelocidade_DUAL_DarumaFramework(String stParametro);

        [DllImport("DarumaFrameWork.dll")]
        public static extern int regTermica_DUAL_DarumaFramework(String stParametro);

        [DllImport("DarumaFrameWork.dll")]
        public static extern int regTabulacao_DUAL_DarumaFramework(String stParametro);

        [DllImport("DarumaFrameWork.dll")]
        public static extern int regPortaComunicacao_DUAL_DarumaFramework(String stParametro);

        [DllImport("DarumaFrameWork.dll")]
        public static extern int regModoGaveta_DUAL_DarumaFramework(String stParametro);

        [DllImport("DarumaFrameWork.dll")]
        public static extern int regLinhasGuilhotina_DUAL_DarumaFramework(String stParametro);

        [DllImport("DarumaFrameWork.dll")]
        public static extern int regEnterFinal_DUAL_DarumaFramework(String stParametro);

        [DllImport("DarumaFrameWork.dll")]
        public static extern int regAguardarProcesso_DUAL_DarumaFramework(String stParametro);

        /// <summary>
        /// iTam is passed alongside the text as a separate int, so it can differ from
        /// stTexto.Length.
        /// </summary>
        [DllImport("DarumaFrameWork.dll")]
        public static extern int iImprimirTexto_DUAL_DarumaFramework(String stTexto, int iTam);

        [DllImport("DarumaFrameWork.dll")]
        public static extern int iAutenticarDocumento_DUAL_DarumaFramework(String stTexto, String stLocal, String stTimeOut);

        [DllImport("DarumaFrameWork.dll")]
        public static extern int regCodePageAutomatico_DUAL_DarumaFramework(String stParametro);

        [DllImport("DarumaFrameWork.dll")]
        public static extern int regZeroCortado_DUAL_DarumaFramework(String stParametro);

        [DllImport("DarumaFrameWork.dll")]
        public static extern int rStatusGuilhotina_DUAL_DarumaFramework();

        /// <summary>
        /// Imprime o arquivo de imagem para a impressora.
        /// </summary>
        /// <param name="stArqOrigem">Caminho do *.bmp a ser impresso.</param>
        /// <returns>Código de retorno (0 = sucesso, <0 = falha). Ver parte 2 do manual.</returns>
        [DllImport("DarumaFrameWork.dll")]
        public static extern int iImprimirBMP_DUAL_DarumaFramework(String stArqOrigem);

        //#########
        // QR-Code
        //#########

        [DllImport("DarumaFrameWork.dll")]
        public static extern int eGerarQrCodeArquivo_DUAL_DarumaFramework(String stPath, //Caminho do *.bmp a ser gerado.
                                                                          String stCodigo);   // Código a ser impresso em QR Code.

        [DllImport("DarumaFrameWork.dll")]
        public static extern int eBuscarPortaVelocidade_DUAL_DarumaFramework();

        [DllImport("DarumaFrameWork.dll")]
        public static extern int iConfigurarGuilhotina_DUAL_DarumaFramework(string iHabilitar, string iQtdeLinha);

        /// <summary>
        /// Wraps texto in Daruma formatting tags chosen by the settings in configuracao.
        /// configuracao.configuracao must hold a printerConfiguracaoDaruma: the cast through
        /// dynamic is resolved at run time, so a null or another brand's object fails only when
        /// this runs.
        /// </summary>
        public static string getTextoLayout(string texto, printerConfiguracao configuracao)
        {
            String result = texto;

            // At most one of these three branches applies. A printerCharPerLine outside 1 to 3
            // (including the default 0) adds no tag here.
            if (((printerConfiguracaoDaruma)(dynamic)configuracao.configuracao).printerCharPerLine == 1)
                result = "<enableEmphasized>" + result + "</disableEmphasized>";
            else if (((printerConfiguracaoDaruma)(dynamic)configuracao.configuracao).printerCharPerLine == 2)
                result = "<enableExpanded>" + result + "</disableExpanded>";
            else if (((printerConfiguracaoDaruma)(dynamic)configuracao.configuracao).printerCharPerLine == 3)
                result = "<enableBold>" + result + "</disableBold>";

            // Each later check wraps the result built so far, so later tags end up outermost. With
            // negrito = 1 and italico = 1, "A" becomes
            // "<enableItalic><enableBold>A</disableBold></disableItalic>".
            if (((printerConfiguracaoDaruma)(dynamic)configuracao.configuracao).negrito == 1)
                result = "<enableBold>" + result + "</disableBold>";

            if (((printerConfiguracaoDaruma)(dynamic)configuracao.configuracao).italico == 1)
                result = "<enableItalic>" + result + "</disableItalic>";

            if (((printerConfiguracaoDaruma)(dynamic)configuracao.configuracao).sublinhado == 1)
                result = "<enableUnderline>" + result + "</disableUnderline>";

            // A setting is applied only when it equals 1 exactly. Any other value, such as 2, adds
            // nothing.
            if (((printerConfiguracaoDaruma)(dynamic)configuracao.configuracao).expandido == 1)
                result = "<enableExpanded>" + result + "</disableExpanded>";

            return result;
        }

        /// <summary>
        /// Builds the QR-code markup string that is later sent to the printer, on a line of its own:
        /// &lt;QrCodeRetorno modo="qualidade" Tamanho="modulo" Code="qrcode" /&gt;. modulo is written
        /// as decimal text, so 4 becomes Tamanho="4".
        /// </summary>
        public static string getQRCode(string qrcode, string qualidade, int modulo)
        {
            string result = "";

            result = "<QrCodeRetorno modo=\"" + qualidade + "\"";
            result += " Tamanho=\"" + Convert.ToString(modulo) + "\"";
            result += " Code=\"" + qrcode + "\"";
            result = "\n" + result + " />";

            return result;
        }

        /// <summary>
        /// Returns the cutter markup for tipoAcionamento 0 or 1. Any other value leaves result
        /// empty, so only "&lt;Guilhotina&gt;&lt;/Guilhotina&gt;" is returned.
        /// </summary>
        public static string getGuilhotina(int tipoAcionamento)
        {
            string result = "";

            if (tipoAcionamento == 0)
            {
                result = "<Sangria Modo=\"0\" Comandos=\"00\" Quantidade=\"12\" />";
            }
            else if (tipoAcionamento == 1)
            {
                result = "<Sangria Modo=\"1\" Comandos=\"00\" Quantidade=\"0\" />";
            }

            result = "<Guilhotina>" + result + "</Guilhotina>";

            return result;
        }

        /// <summary>
        /// Traduz os números de retorno da impressora para uma mensagem.
        /// Traduce numbers back from the printer to a message.
        /// </summary>
        /// <param name="iRetorno">Código de retorno do erro. (0 = sucesso, <0 = falha). Ver no Manual PDF</param>
        /// <returns>Mensagem erro</returns>
        public static string NaoFiscal_Mostrar_Retorno(int iRetorno)
        {
            string result = String.Empty;
            // This list has to match the switch cases below. A code added to only one place either
            // gets the not-found text or an empty string. The | operator evaluates every
            // comparison, which changes nothing here because the comparisons have no side effects.
            if ((iRetorno == 0) | (iRetorno == 1) | (iRetorno == -1) | (iRetorno == -2) | (iRetorno == -3)
                    | (iRetorno == -4) | (iRetorno == -8) | (iRetorno == -9) | (iRetorno == -10) | (iRetorno == -11)
                    | (iRetorno == -27) | (iRetorno == -50) | iRetorno == -51 | iRetorno == -52)
            {
                switch (iRetorno)
                {
                    case 0:
                        // The parts of each message are joined with no line breaks, so the whole
                        // text comes out as one line separated only by the "->" markers.
                        result = "Retorno -> 0 = OK" +
                                   "-> Descrição: O comando foi executado com sucesso. Isto significa que a impressora imprimiu o que foi enviado!" +
                                   "-> Causa possível: Impressora corretamente configurada na porta/baudrate informada." +
                                   "-> Solução: Impressora imprimiu corretamente.";
                        break;

                    case 1:
                        result = "Retorno -> 1) = Status do documento autenticado." +
                                   "-> Descrição: O protocolo executado somente criar versão para sua marca #modelo# -------------------------------------- ";
                        break;

                    case -1:
                        result = "Retorno -> (-1) = Falha no comunicação com a impressora." +
                                   "-> Descrição: É o erro mais encontrado na integração. Significa que a impressora não conseguiu encontrar o DLL conversor que processa o comando ESC/POS da Epson." +
                                   "-> Causa possível: PC: Se C:\\Windows\\System32\\DarumaFrameWork.dll não for encontrada; " +
                                   "Impressora: Firmware incompatível, ausência de porta ou monitor da porta da impressora." +
                                   "-> Solução: Instalar ServiceTools-2.0.32.msi. Reativar a porta monitora (a impressora reinicia) ou atualizar o Firmware." +
                                   "OBS: Lembrar que a impressora muda a porta.";
                        break;

                    case -2:
                        result = "Retorno -> (-2) = Falha na execução na função." +
                                   "-> Descrição: A conversão aconteceu, mas a DLL de LOG estava em modo Read Only." +
                                   "-> Causa possível: DLL do LOG estava bloqueada." +
                                   "-> Solução: Teoricamente não acontece.";
                        break;

                    case -3:
                        result = "Retorno -> (-3) = Buffer de protocolo ou aplicativo muito grande." +
                                   "-> Descrição: Daruma cedeu a técnica para o compilador criar o DLL do conversor.";
                        break;

                    case -4:
                        result = "Retorno -> (-4) = Tags unitárias somente são imprimíveis\\processadas via iImprimirTexto()." +
                                   "-> Descrição: As tags de justificar, fonte, tamanho, negrito, itálico e sublinhado devem ser interpretadas somente pelo protocolo iImprimirTexto()." +
                                   "-> Causa possível: Chamada dos métodos -> demaisFuncoes_DarumaFramework > ComooTX." +
                                   "-> Solução: Converter o código factivel da impressora nas tags aceitas.";
                        break;

                    case -8:
                        result = "Retorno -> (-8) = Ausência de DLL modelesconhecido, configurarErroImpressoraAuto, ou rede." +
                                   "-> Descrição: Não existe o arquivo conhecido pelo Windows DarumaFramework.dll.";
                        break;

                    case -9:
                        result = "Retorno -> (-9) = Status do documento não autenticado, aguardando inserção manual." +
                                   "-> Descrição: A impressora autenticadora necessita ser preenchida pelo usuário." +
                                   "-> Causa possível: CNR vazio no Documento_Inserir -> ´´." +
                                   "-> Solução: Pedir para o cliente digitar um número correto.";
                        break;
                    case -10:
                        result = "Retorno -> (-10) = Erro ao obter o Handle do documento." +
                                   "-> Descrição: Houve um erro interno na impressora." +
                                   "-> Causa possível: Erro interno Daruma, tentativa de execução do comando persistente atingiu 3 vezes." +
                                   "-> Solução: Utilizar a função (demaisFuncoes_DarumaFramework > configurarTagIr). Outras causas: Firmware e/ou monitor da porta incompatível.";
                        break;

                    case -27:
                        result = "Retorno -> (-27) = Falha nas configurações registo da Daruma." +
                                   "-> Descrição: Não existe ou é bloqueado por hackers o Registro da Daruma em Win32." +
                                   "-> Causa possível: Primeira vez rodando DarumaFrameWork e falta de direitos de root." +
                                   "-> Solução: Executar como administrador." +
                                   "-> Observação DRIVER-BEMATECH: Só é utilizado uma das funções porta do Bematech.";
                        break;

                    case -50:
                        result = "Retorno -> (-50) = Falha no código de ativação da Daruma." +
                                   "-> Descrição: Você está em um país que não é Brasil e nem Portugal." +
                                   "-> Causa possível: Executado do país incorreto ou não foi feito o download e configurado corretamente o plugin na Google Marketplace do Android." +
                                   "-> Solução: Reconfigurar DarMobility." +
                                   "-> Observação DRIVER-BEMATECH: Só é utilizado uma das funções porta do Bematech.";
                        break;
                    case -51:
                        result = "Retorno -> (-51) = Erro de abertura e fechamento da comunicação pela porta USB nas impressoras da linha TankSystem DarumaFramework.dll Lite" +
                                   "-> Descrição: Erro de abertura e fechamento da comunicação pela porta USB nas impressoras da linha TankSystem" +
                                   "-> Causa possível: A porta USB está fechada, necessita reinstalar dll DarumaFramework.dll" +
                                   "-> Solução: Copiar novamente a dll da pasta SDKWindows ou do pacote atualizado. /n ";
                        break;
                    case -52:
                        result = "Retorno -> (-52) = Erro WIN32." +
                                   "-> Descrição: Consulte a lista de códigos de erro do Windows.";
                        break;
                }
            }
            else
            {
                // Any code not in the list above ends here, including positive codes other than 1.
                result = "Codigo de erro não encontrado! -> Error_code not found!";
            }

            return result;
        }
    }
}
