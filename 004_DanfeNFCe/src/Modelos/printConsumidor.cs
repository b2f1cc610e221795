namespace DanfeNFCe.Modelos
{
    /// <summary>
    /// Customer block; every field is optional text and stays null when the sale has no identified
    /// customer.
    /// </summary>
    class printConsumidor
    {
        string _nome, _documento, _logradouro, _numero, _complemento, _bairro, _municipio, _uf;

        public string nome	{
            get { return _nome;}
            set { _nome=value;}
        }

        public string documento	{
            get { return _documento;}
            set { _documento=value;}
        }

        public string logradouro	{
            get { return _logradouro;}
            set { _logradouro=value;}
        }

        public string numero	{
            get { return _numero;}
            set { _numero=value;}
        }

        public string complemento	{
            get { return _complemento;}
            set { _complemento=value;}
        }

        public string bairro	{
            get { return _bairro;}
            set { _bairro=value;}
        }

        public string municipio	{
            get { return _municipio;}
            set { _municipio=value;}
        }

        public string uf	{
            get { return _uf;}
            set { _uf=value;}
        }
    }
}
