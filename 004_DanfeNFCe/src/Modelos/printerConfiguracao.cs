/*
 * Holds the printer settings as plain mutable classes with no validation. A generic
 * printerConfiguracao carries one brand-specific object in its configuracao slot, and separate
 * classes exist for the Windows default and Bematech printers. Every property is a straight get
 * and set, so all values keep their type defaults (0, false or null) until they are assigned.
 */
namespace DanfeNFCe.Modelos
{
    /// <summary>
    /// Printer settings shared by every brand. The brand-specific settings sit in configuracao as a
    /// plain object. Readers cast that object to the class matching the brand, so printerTipoImpressora and the
    /// object's actual type must agree.
    /// </summary>
    public class printerConfiguracao
    {
        /// <summary>
        /// _marca backs both the printerTipoImpressora property and the tipoImpressora() method, so
        /// the two always return the same value.
        /// </summary>
        tipoImpressora _marca;
        int _espacamento;
        bool _ImprimirInfCpl;
        /// <summary>
        /// This is null until assigned. The brand helpers cast this object and read its properties,
        /// so they fail at run time while it is null or holds another brand's class.
        /// </summary>
        object _configuracao;

        public printerConfiguracao()
        {

        }

        public tipoImpressora printerTipoImpressora
        {
            get { return this._marca; }
            set { this._marca = value; }
        }

        /// <summary>
        /// The public name and the backing field differ: printerLinesBetweenProducts stores
        /// _espacamento, and printerInformacaoPagamento below stores _ImprimirInfCpl.
        /// </summary>
        public int printerLinesBetweenProducts
        {
            get { return this._espacamento; }
            set { this._espacamento = value; }
        }
        public bool printerInformacaoPagamento
        {
            get { return this._ImprimirInfCpl; }
            set { this._ImprimirInfCpl = value; }
        }

        public object configuracao
        {
            get { return this._configuracao; }
            set { this._configuracao = value; }
        }

        public tipoImpressora tipoImpressora() { return this._marca; }
        /// <summary>
        /// The brand settings object, read through dynamic by the printer calls.
        /// </summary>
        public dynamic parametros() { return this._configuracao; }
    }

    /// <summary>
    /// Carries only a line width and no formatting flags, so it cannot stand in for a brand class
    /// in code that casts to that class and reads italico or expandido.
    /// </summary>
    public class printerConfiguracaoWindowsPadrao
    {
        int _tamanhoLinha;

        public printerConfiguracaoWindowsPadrao()
        {

        }

        public int printerCharPerLine
        {
            get { return this._tamanhoLinha; }
            set { this._tamanhoLinha = value; }
        }
    }

    public class printerConfiguracaoBematech
    {
        int _tamanhoLinha;
        bool _quebraLinha;
        int _quebraLinhaFinal;
        string _porta;
        int _modelo;
        int _tLetra;
        int _italico;
        int _sublinhado;
        int _expandido;
        int _negrito;

        public printerConfiguracaoBematech()
        {

        }

        public int printerCharPerLine
        {
            get { return this._tamanhoLinha; }
            set { this._tamanhoLinha = value; }
        }
        public bool printerQuebraLinha
        {
            get { return this._quebraLinha; }
            set { this._quebraLinha = value; }
        }
        public int quebraLinhaFinal
        {
            get { return this._quebraLinhaFinal; }
            set { this._quebraLinhaFinal = value; }
        }
        public string porta
        {
            get { return this._porta; }
            set { this._porta = value; }
        }
        public int modelo
        {
            get { return this._modelo; }
            set { this._modelo = value; }
        }
        /// <summary>
        /// fonte is stored in _tLetra, another field whose name differs from its property.
        /// </summary>
        public int fonte
        {
            get { return this._tLetra; }
            set { this._tLetra = value; }
        }
        public int italico
        {
            get { return this._italico; }
            set { this._italico = value; }
        }
        public int sublinhado
        {
            get { return this._sublinhado; }
            set { this._sublinhado = value; }
        }
        public int expandido
        {
            get { return this._expandido; }
            set { this._expandido = value; }
        }
        public int negrito
        {
            get { return this._negrito; }
            set { this._negrito = value; }
        }
        /// <summary>
        /// These seven are auto-properties with no named fields; like the rest, they start at 0 or
        /// null.
        /// </summary>
        public string printerModel { get; set; }
        public int sizeProduct { get; set; }
        public int hardScan { get; set; }
        public int typePrinter { get; set; }
        public int printerDensity { get; set; }
        public int codePage { get; set; }
        public int lineSpacing { get; set; }
    }
}
