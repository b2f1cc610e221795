/*
 * Holds the text constants of the NFS-e library: service host, content origins, RPS file naming,
 * PDF and file error messages, printing arguments and logo formats. Many messages are split into
 * pieces, one ending in '<' before a path and another starting with '>' after it, so a caller
 * concatenates prefix, path and suffix into one message. Identical texts appear under several
 * names, so changing one constant leaves the others as they were.
 */
namespace ZenvoVo.ObrarixRSLibrary.Strings
{
    /// <summary>Textos e constantes da biblioteca da NFS-e (ObrarixRSLibrary).</summary>
    public static class Strings
    {
        // Serviços
        public const string ENDERECO_HOST = "servidor.example";
        /// <summary>
        /// An alternative to ENDERECO_HOST, given as a numeric address.
        /// </summary>
        public const string ENDERECO_IP = "203.0.113.54";
        public const string PADRAO_ERRO_RETORNO = "<Erro>";

        // Origem do conteúdo
        public const string FONTE_SEFAZR_ARQUIVO = "arquivo";
        /// <summary>
        /// Together with FONTE_SEFAZR_ARQUIVO, these are the two origin values named in
        /// FONTE_SEFAZR_INVALIDA; both are lowercase, and 'conteudo' has no accent.
        /// </summary>
        public const string FONTE_SEFAZR_VARIAVEL = "conteudo";
        public const string FONTE_SEFAZR_VAZIA = "Caminho do arquivo ou conteúdo não pode estar vazio.";
        public const string FONTE_SEFAZR_INVALIDA = "Origem inválida. Informe arquivo ou conteudo.";
        public const string ERRO_CERTIFICADO_NAO_SELECIONADO = "Certificado digital não foi carregado na biblioteca.";
        public const string ARQUIVO_LOTE = "Caminho do arquivo ou conteúdo da consulta inválido. ";
        public const string ARQUIVO_LOTE_EMISSAO = "Caminho do arquivo ou conteúdo do lote de RPS inválido. ";

        // RPS
        public const string NFSE_XML_ARQUIVO = ".xml";
        /// <summary>
        /// A second extension besides NFSE_XML_ARQUIVO; both include the leading dot, unlike the
        /// logo formats further down.
        /// </summary>
        public const string NFSE_XML_ARQUIVO2 = ".txt";
        public const string TAG_NUMERO_RPS = "Numero";
        public const string PATH_RPS = "RPS_";
        public const string SUFIXO_BARRA = "\\";
        /// <summary>
        /// Both separators are kept because a path may end in either a backslash or a forward
        /// slash.
        /// </summary>
        public const string SUFIXO_BARRA_02 = "/";
        /// <summary>
        /// Closes a '&lt;'-ended prefix after the path; SUFIXO_ERRO_LEITURA closes it the same way
        /// and adds a hint about UTF-8.
        /// </summary>
        public const string SUFIXO_CAMINHO = ">.";
        public const string SUFIXO_ERRO_LEITURA = ">. Verifique se o arquivo é um XML em UTF-8.";
        public const string ERRO_RPS_CAMINHO_ARQUIVO_VAZIO = "XML do RPS não pode estar vazio.";
        public const string ERRO_RPS_GERAR = "Erro ao gerar o RPS: ";
        /// <summary>
        /// Same text as MENSAGEM_GERAR_PDF_RPS, but the two are separate constants.
        /// </summary>
        public const string ERRO_IMPRIMIR_DANFE_STREAM = "Erro ao gerar o PDF do RPS.";
        public const string ERRO_CONSULTA_STATUS_LOG2 = "Não foi possível ler o XML do RPS. Conteúdo recebido:";
        public const string ERRO_CONSULTAR_WEBSERVICE = "Não foi possível obter os dados do cliente.";
        public const string MENSAGEM_GERAR_PDF_RPS = "Erro ao gerar o PDF do RPS.";
        /// <summary>
        /// Same text as MENSAGEM_ERRO_PERMITIR_02 and DEFAULT_SOLUCAO_EXCEPTION.
        /// </summary>
        public const string SOLUCAO_PADRAO_RPS = "Contate o suporte.";
        public const string SOLUCAO_LER_XML_RPS = "Verifique se o XML do RPS está correto.";
        /// <summary>
        /// Nearly the same text as SOLUCAO_ACESSO_PDF_02, which only adds 'nesses casos'.
        /// </summary>
        public const string SOLUCAO_GERAR_PDF_RPS = "Talvez seja um processo mais seguro executar uma função que retorne o pdf como array de bytes.";
        public const string SOLUCAO_CONSULTAR_WEBSERVICE = "Verifique o certificado digital e a conexão com o serviço.";

        // PDF
        public const string ERRO_PDF_GERAR_CAMINHO_VAZIO = "Path não informado.";
        /// <summary>
        /// The backslashes are escaped, so the message shows drive:\pasta\subpasta\arquivo.pdf with
        /// single backslashes.
        /// </summary>
        public const string PARAM_CAMINHO_PDF_EXEMPLO = "O parâmetro <Path> deve ser da forma \"drive:\\pasta\\subpasta\\arquivo.pdf\" ou o diretório.";
        public const string MENSAGEM_CAMINHO_PDF_VAZIO = "O parâmetro <Path> não foi preenchido.";
        public const string SOLUCAO_CAMINHO_PDF_VAZIO = "Informe no parâmetro <Path> onde o PDF será gravado.";
        public const string DIRETORIO_PDF_NAO_ENCONTRADO = "Não foi possível encontrar o diretório <";
        public const string SOLUCAO_DIRETORIO_PDF = "Esta rotina não cria diretórios: crie o diretório ou indique outro.";
        /// <summary>
        /// Pairs with SOLUCAO_ACESSO_PDF, which starts with '&gt;.', so prefix + path + suffix
        /// gives one full sentence.
        /// </summary>
        public const string ERRO_ACESSO_PDF = "Não foi permitido acesso ao path <";
        public const string SOLUCAO_ACESSO_PDF = ">. Verifique se existe acesso de escrita e leitura para este diretório.";
        public const string MENSAGEM_ACESSO_PDF = "Diretório a ser manipulado pela dll: <";
        public const string MENSAGEM_ACESSO_PDF_02 = "Verifique se existe acesso de escrita ao diretório <";
        public const string SOLUCAO_ACESSO_PDF_02 = "Talvez seja um processo mais seguro executar uma função que retorne o pdf como array de bytes nesses casos.";
        public const string ERRO_GRAVAR_PDF = "Erro ao escrever pdf para o caminho <";
        public const string MENSAGEM_GRAVAR_PDF = "Erro ao gerar pdf para o caminho <";

        // Impressão
        public const string PROG_ADOBE_READER = @"C:\Program Files\Adobe\Reader 11.0\Reader\AcroRd32.exe";
        /// <summary>
        /// Joined in order around two values a and b, the three pieces give /S /P "a" "b", with
        /// each value in its own quotes.
        /// </summary>
        public const string PARAM_PRINT_TO = "/S /P \"";
        public const string PARAM_PRINT_TO2 = "\" \"";
        public const string PARAM_PRINT_TO3 = "\"";

        // Leitura de arquivos
        public const string DIRETORIO_NAO_ENCONTRADO = "Diretório não encontrado: <";
        /// <summary>
        /// Same text as MENSAGEM_ERRO_INDETERMINADO_LENDO_ARQUIVO_PREFIXO;
        /// SOLUCAO_PERGUNTAR_ADMINISTRADOR_02 starts with '&gt;' to close it.
        /// </summary>
        public const string LENDO_ARQUIVO = "Diretório: <";
        public const string SOLUCAO_PERGUNTAR_ADMINISTRADOR_02 = ">. Pergunte ao administrador se o diretório existe e se há acesso a ele.";
        public const string MENSAGEM_NAO_ENCONTRADO = "Verifique se o diretório existe: <";
        public const string SOLUCAO_DIRETORIO_NAO_ENCONTRADO = "Verifique se o caminho foi escrito corretamente.";
        public const string ARQUIVO_NAO_ENCONTRADO = "Arquivo não encontrado: <";
        public const string MENSAGEM_NAO_ACHADO_02 = "Arquivo: <";
        /// <summary>
        /// The same '&gt;.' closer as SUFIXO_CAMINHO and SOLUCAO_INSTALAR_V2008_3.
        /// </summary>
        public const string SOLUCAO_INSTALAR_V2008_2 = ">.";
        public const string LENDO_ARQUIVO_02 = "O caminho é inválido. Checar se o caminho completo foi escrito corretamente: <";
        public const string SOLUCAO_ARQUIVO_NAO_ENCONTRADO = "Caso o caminho esteja correto, verifique se o nome foi grafado corretamente.";
        public const string MENSAGEM_ERRO_ARQUIVO_PREFIXO = "Problemas com as permissões ao acessar o arquivo: <";
        public const string ARQUIVO_NAO_ENCONTRADO_02 = "Arquivo a ser lido pela dll: <";
        public const string MENSAGEM_ERRO_LENDO_ARQUIVO_04 = "Verifique se existe acesso de leitura ao arquivo <";
        public const string SOLUCAO_ACESSO_NEGADO = "Verifique se o arquivo não está em uso por outro processo.";
        public const string MENSAGEM_FALHA_CARREGAR_ARQUIVO_PREFIXO = "Erro ao tratar o arquivo: <";
        public const string SOLUCAO_INSTALAR_V2008_3 = ">.";
        public const string MENSAGEM_ERRO_INDETERMINADO_LENDO_ARQUIVO_PREFIXO = "Diretório: <";
        /// <summary>
        /// Closes a path with '&gt;. ' plus a trailing space, so a following sentence can be
        /// appended directly.
        /// </summary>
        public const string ARQUIVO_SEGUINTE = ">. ";
        public const string MENSAGEM_ERRO_LEITURA_ARQUIVO = "Verifique se o arquivo <";
        public const string MENSAGEM_ERRO_PERMITIR_02 = "Contate o suporte.";

        // Logo
        public const string FORMATO_BMP = "bmp";
        /// <summary>
        /// Logo extensions are stored lowercase with no dot, unlike NFSE_XML_ARQUIVO, and dib is
        /// listed as a second bitmap extension.
        /// </summary>
        public const string FORMATO_BMP_02 = "dib";
        public const string FORMATO_PNG = "png";
        public const string FORMATO_JPEG = "jpg";
        public const string FORMATO_GIF = "gif";
        public const string FORMATO_ICONE = "ico";
        public const string ERRO_CONVERTER_LOGO_FORMATO_INVALIDO = "extensão não identificada";
        public const string ARQUIVO_IMAGEM = "Caminho inválido: ";
        public const string LENDO_IMAGEM = "Não foi possível converter a imagem indicada.";
        /// <summary>
        /// The message treats null as an accepted logo path, matching the null default of pathLogo
        /// in imprimeRPS.
        /// </summary>
        public const string ARQUIVO_IMAGEM_ERRO_LENDO = "Informar um caminho válido ou um caminho null: ";
        public const string DEFAULT_SOLUCAO_EXCEPTION = "Contate o suporte.";
    }
}
