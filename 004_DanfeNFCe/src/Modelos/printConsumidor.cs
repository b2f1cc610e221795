/*
 * Holds eight string values, each behind a dest_ property, with no checks, conversion or defaults
 * other than null.
 */
namespace DanfeNFCe.Modelos
{
    class printConsumidor
    {
        /// <summary>
        /// All eight fields start as null, so reading a property that was never set returns null.
        /// </summary>
        string _nome, _documento, _logradouro, _numero, _complemento, _bairro, _municipio, _uf;

        public string dest_xNome	{
            get { return _nome;}
            set { _nome=value;}
        }

        /// <summary>
        /// dest_CNPJCPF has one backing field, _documento, so a single string holds whichever
        /// document number is assigned, with no check of its length or digits.
        /// </summary>
        public string dest_CNPJCPF	{
            get { return _documento;}
            set { _documento=value;}
        }

        public string dest_xLgr	{
            get { return _logradouro;}
            set { _logradouro=value;}
        }

        public string dest_nro	{
            get { return _numero;}
            set { _numero=value;}
        }

        public string dest_xCpl	{
            get { return _complemento;}
            set { _complemento=value;}
        }

        public string dest_xBairro	{
            get { return _bairro;}
            set { _bairro=value;}
        }

        public string dest_xMun	{
            get { return _municipio;}
            set { _municipio=value;}
        }

        public string dest_UF	{
            get { return _uf;}
            set { _uf=value;}
        }
    }
}
