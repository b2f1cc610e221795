namespace DanfeNFCe.Modelos
{
    /// <summary>
    /// Issuer header for the receipt; every field is a preformatted string, so formatting of the
    /// tax ID and address happens before assignment, and unset fields stay null.
    /// </summary>
    class printCabecalho
    {
        /// <summary>
        /// Logo is held as a string, not an image, so callers decide whether it is a path or
        /// encoded data.
        /// </summary>
        string _razaosocial, _cnpj, _ie, _logradouro, _numero, _complemento, _bairro, _municipio, _uf, _logotipo;

        public string razaosocial {
            get { return _razaosocial;}
            set { _razaosocial= value;}
        }

        public string cnpj {
            get { return _cnpj;}
            set { _cnpj=value;}
        }

        public string ie {
            get { return _ie;}
            set { _ie=value;}
        }

        public string logradouro {
            get { return _logradouro;}
            set { _logradouro=value;}
        }

        public string numero {
            get { return _numero;}
            set { _numero=value;}
        }

        public string complemento {
            get { return _complemento;}
            set { _complemento=value;}
        }

        public string bairro {
            get { return _bairro;}
            set { _bairro=value;}
        }

        public string municipio {
            get { return _municipio;}
            set { _municipio=value;}
        }

        public string uf {
            get { return _uf;}
            set { _uf=value;}
        }

        public string logotipo {
            get { return _logotipo;}
            set { _logotipo=value;}
        }
    }
}
