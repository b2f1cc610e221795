/*
 * Holds seven string values behind plain get/set properties with no checks; any that are not set
 * stay null.
 */
namespace DanfeNFCe.Modelos
{
    class printConsultaNFCe
    {
        /// <summary>
        /// Property names differ from their backing fields: contingencia stores into _msgFiscal1,
        /// homologacao into _msgFiscal2, chNFE into _chNFCe and siteSefaz into _link.
        /// </summary>
        string _msgFiscal1, _msgFiscal2, _numero, _serie, _dtemissao, _chNFCe, _link;

        public string contingencia	{
            get { return _msgFiscal1;}
            set { _msgFiscal1=value;}
        }

        public string homologacao	{
            get { return _msgFiscal2;}
            set { _msgFiscal2=value;}
        }

        public string nNF	{
            get { return _numero;}
            set { _numero=value;}
        }
        
        public string serie_	{
            get { return _serie;}
            set { _serie=value;}
        }

        /// <summary>
        /// dhEmi is a string, so whatever date format a caller assigns is kept as given.
        /// </summary>
        public string dhEmi	{
            get { return _dtemissao;}
            set { _dtemissao=value;}
        }

        public string chNFE	{
            get { return _chNFCe;}
            set { _chNFCe=value;}
        }

        public string siteSefaz	{
            get { return _link;}
            set { _link=value;}
        }
    }
}
