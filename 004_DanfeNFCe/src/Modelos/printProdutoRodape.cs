/*
 * printProdutoRodape holds three strings and an array of printProdutoFormaPgto, and each element
 * of that array pairs a tPag string with a vPag string; neither class checks or converts anything.
 */
namespace DanfeNFCe.Modelos
{
    class printProdutoRodape
    {
        string _totalItem, _totalValor, _totalTroco;
        /// <summary>
        /// Starts as null, and the getter returns the stored array reference itself, so element
        /// changes made through either reference show through both.
        /// </summary>
        printProdutoFormaPgto[] _formaPgto;

        public string LineTotalItens {
            get { return _totalItem;}
            set { _totalItem=value;}
        }

        public string LineValorTotal {
            get { return _totalValor;}
            set { _totalValor=value;}
        }

        public string LineTroco {
            get { return _totalTroco;}
            set { _totalTroco=value;}
        }

        public printProdutoFormaPgto[] LineFormaPagtoRodape {
            get { return _formaPgto;}
            set { _formaPgto= value;}
        }
    }
    
    class printProdutoFormaPgto
    {
        string _forma, _valor;

        public string tPag {
            get { return _forma;}
            set { _forma = value;}
        }

        public string vPag {
            get { return _valor;}
            set { _valor = value;}
        }
    }
}
