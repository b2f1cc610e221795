namespace DanfeNFCe.Modelos
{
    /// <summary>
    /// Lookup section of the receipt: fiscal messages, number, series, issue date, access key and
    /// lookup link.
    /// </summary>
    class printConsultaNFCe
    {
        /// <summary>
        /// All kept as strings, so the date and key are not parsed or validated here.
        /// </summary>
        string _msgFiscal1, _msgFiscal2, _numero, _serie, _dtemissao, _chNFCe, _link;

        public string msgFiscal1	{
            get { return _msgFiscal1;}
            set { _msgFiscal1=value;}
        }

        public string msgFiscal2	{
            get { return _msgFiscal2;}
            set { _msgFiscal2=value;}
        }

        public string numero	{
            get { return _numero;}
            set { _numero=value;}
        }
        
        public string serie	{
            get { return _serie;}
            set { _serie=value;}
        }

        public string dtemissao	{
            get { return _dtemissao;}
            set { _dtemissao=value;}
        }

        public string chNFCe	{
            get { return _chNFCe;}
            set { _chNFCe=value;}
        }

        public string link	{
            get { return _link;}
            set { _link=value;}
        }
    }
}
