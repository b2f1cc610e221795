namespace DanfeNFCe.Modelos
{
    /// <summary>
    /// Settings holder for the Epson printer; same fields as the Daruma and Sweda holders plus a
    /// port and a cash drawer speed, with no validation, so defaults are 0, false and a null port.
    /// </summary>
    public class printerConfiguracaoEpson
    {
        /// <summary>
        /// Velocidade para gaveta de dinheiro
        /// </summary>
        int _velicidadeTaxa;

        /// <summary>
        /// Porta da impressora
        /// </summary>
        string _porta;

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
        /// Stored only; nothing in this class reads it, so its meaning lies with the consumer of
        /// these settings.
        /// </summary>
        bool _aguardarRetorno;

        /// <summary>
        /// Font size code kept as a raw int; no range is enforced here.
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
        /// Empty constructor so the object can be filled property by property.
        /// </summary>
        public printerConfiguracaoEpson() { }

        /// <summary>
        /// Drawer speed from the existing field comment; accepted as any int, with 0 on a fresh
        /// instance.
        /// </summary>
        public int velicidadeTaxa
        {
            get
            {
                return _velicidadeTaxa;
            }
            set
            {
                _velicidadeTaxa = value;
            }
        }

        /// <summary>
        /// Null until set; callers opening the port must handle an unset value.
        /// </summary>
        public string porta
        {
            get
            {
                return _porta;
            }
            set
            {
                _porta = value;
            }
        }

        /// <summary>
        /// Existing comment names 24 and 42 columns, but the setter accepts any int.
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
        /// Only meaningful together with printerQuebraLinha; nothing ties the two together here.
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
        public string modelPrinter { get; set; }
    }
}
