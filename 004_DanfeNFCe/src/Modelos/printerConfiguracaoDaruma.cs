namespace DanfeNFCe.Modelos
{
    /// <summary>
    /// Settings holder for the Daruma printer; plain get and set with no range checks, so every
    /// flag and size is stored exactly as given and a default-constructed instance has all ints at
    /// 0 and all bools false.
    /// </summary>
    public class printerConfiguracaoDaruma
    {
        /// <summary>
        /// Informa o tamanho da linha de 24 e 42 colunas
        /// </summary>
        int _tamanhoLinha;

        /// <summary>
        /// Deverá ser informado caso a impressora não tenha a função de quebrar 
        /// automaticamente a linha do nome da fantasia e da descrição dos produtos
        /// </summary>
        bool _quebraLinha;

        /// <summary>
        /// Deverá informar a quantidade de linha que será pulada no final da quebra automática
        /// </summary>
        int _quebraLinhaFinal;

        /// <summary>
        /// Stored only; nothing in this class reads it, so its effect depends entirely on whoever
        /// consumes these settings.
        /// </summary>
        bool _aguardarRetorno;

        /// <summary>
        /// Font size code kept as a raw int; no range is enforced here, so any value passes through
        /// to the caller.
        /// </summary>
        int _tLetra;
        /// <summary>
        /// [0]desligado [1]Ligado
        /// </summary>
        int _italico;
        /// <summary>
        /// [0]desligado [1]Ligado
        /// </summary>
        int _sublinhado;
        /// <summary>
        /// Valores 0 e 1
        /// </summary>
        int _expandido;
        /// <summary>
        /// [0]desligado [1]Ligado
        /// </summary>
        int _negrito;

        /// <summary>
        /// Empty constructor so the object can be built first and filled property by property.
        /// </summary>
        public printerConfiguracaoDaruma() { }

        /// <summary>
        /// Existing comment names 24 and 42 columns, but the setter accepts any int, including 0 or
        /// negative.
        /// </summary>
        public int printerCharPerLine
        {
            get
            {
                return _tamanhoLinha;
            }
            set
            {
                _tamanhoLinha = value;
            }
        }

        /// <summary>
        /// When false, a default-constructed instance assumes the printer wraps long lines itself.
        /// </summary>
        public bool printerQuebraLinha
        {
            get
            {
                return _quebraLinha;
            }
            set
            {
                _quebraLinha = value;
            }
        }

        /// <summary>
        /// Only meaningful together with printerQuebraLinha; kept independently, so it can be nonzero
        /// while wrapping is off.
        /// </summary>
        public int quebraLinhaFinal
        {
            get
            {
                return _quebraLinhaFinal;
            }
            set
            {
                _quebraLinhaFinal = value;
            }
        }

        public bool aguardarRetorno
        {
            get
            {
                return _aguardarRetorno;
            }
            set
            {
                _aguardarRetorno = value;
            }
        }

        public int tLetra
        {
            get
            {
                return _tLetra;
            }
            set
            {
                _tLetra = value;
            }
        }

        public int italico
        {
            get
            {
                return _italico;
            }
            set
            {
                _italico = value;
            }
        }

        public int sublinhado
        {
            get
            {
                return _sublinhado;
            }
            set
            {
                _sublinhado = value;
            }
        }

        public int expandido
        {
            get
            {
                return _expandido;
            }
            set
            {
                _expandido = value;
            }
        }

        public int negrito
        {
            get
            {
                return _negrito;
            }
            set
            {
                _negrito = value;
            }
        }
        public bool printerCut { get; set; }
        public int printerLineSpacing { get; set; }
        public bool guilhotina { get; set; }
        public bool gaveta { get; set; }
    }
}
