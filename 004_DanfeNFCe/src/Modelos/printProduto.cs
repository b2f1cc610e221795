/*
 * Holds nine string values behind plain get/set properties with no checks; any that are not set
 * read as null.
 */
namespace DanfeNFCe.Modelos
{
    class printProduto
    {
        /// <summary>
        /// Quantities and values are kept as strings, so nothing here parses, rounds or totals
        /// them, and prod_vProd is stored as given rather than worked out from prod_qCom and
        /// prod_vUnCom.
        /// </summary>
        string _item, _codigo, _descricao, _quantidade, _unidade, _vlunitario, _vltotal, _vldesconto, _vlacrescimo;

        public string det_nItem {
            get { return _item;}
            set { _item=value;}
        }
        
        public string prod_cProd {
            get { return _codigo;}
            set { _codigo=value;}
        }

        public string prod_xProd {
            get { return _descricao;}
            set { _descricao=value;}
        }
        
        public string prod_qCom {
            get { return _quantidade;}
            set { _quantidade=value;}
        }
        
        public string prod_uCom {
            get { return _unidade;}
            set { _unidade=value;}
        }
        
        public string prod_vUnCom {
            get { return _vlunitario;}
            set { _vlunitario=value;}
        }
        
        public string prod_vProd {
            get { return _vltotal;}
            set { _vltotal=value;}
        }

        /// <summary>
        /// prod_vDesc and prod_vOutro are separate strings; nothing here applies them to
        /// prod_vProd.
        /// </summary>
        public string prod_vDesc {
            get { return _vldesconto;}
            set { _vldesconto=value;}
        }

        public string prod_vOutro {
            get { return _vlacrescimo;}
            set { _vlacrescimo=value;}
        }
    }
}
