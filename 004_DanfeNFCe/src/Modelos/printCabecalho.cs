/*
 * Holds ten string values, each read and written through one property with no checks or
 * conversion, so whatever a caller assigns comes back unchanged.
 */
namespace DanfeNFCe.Modelos
{
    class printCabecalho
    {
        /// <summary>
        /// Every field starts as null, so a property that was never set returns null rather than an
        /// empty string.
        /// </summary>
        string _razaosocial, _cnpj, _ie, _logradouro, _numero, _complemento, _bairro, _municipio, _uf, _logotipo;

        public string emit_xNome {
            get { return _razaosocial;}
            set { _razaosocial= value;}
        }

        public string emit_CNPJ {
            get { return _cnpj;}
            set { _cnpj=value;}
        }

        public string emit_IE {
            get { return _ie;}
            set { _ie=value;}
        }

        public string emit_xLgr {
            get { return _logradouro;}
            set { _logradouro=value;}
        }

        public string emit_nro {
            get { return _numero;}
            set { _numero=value;}
        }

        public string emit_xCpl {
            get { return _complemento;}
            set { _complemento=value;}
        }

        public string emit_xBairro {
            get { return _bairro;}
            set { _bairro=value;}
        }

        public string emit_xMun {
            get { return _municipio;}
            set { _municipio=value;}
        }

        public string emit_UF {
            get { return _uf;}
            set { _uf=value;}
        }

        /// <summary>
        /// emit_Logo is kept as a plain string like the rest, and nothing here loads or checks it.
        /// </summary>
        public string emit_Logo {
            get { return _logotipo;}
            set { _logotipo=value;}
        }
    }
}
