/*
 * Holds fourteen string values in private fields, each read and written through a matching public
 * property with no checks, conversion or computation. Nothing in the class derives one value from
 * another, so callers must set every property they need before reading it, and any unset value
 * stays null.
 */
namespace DanfeNFCe.Modelos
{
    /// <summary>
    /// Has no access modifier, so it is internal and visible only inside its own assembly.
    /// </summary>
    class printQRCode
    {
        /// <summary>
        /// Every field starts as null because the constructor assigns none of them.
        /// </summary>
        private string _protocolo;
        private string _dtAutorizacao;
        private string _link;
        private string _chNFCe;
        private string _nVersao;
        private string _tpAmb;
        private string _cDest;
        private string _dhEmi;
        private string _vNF;
        private string _vICMS;
        private string _digVal;
        private string _cIdToken;
        private string _Token;
        private string _cHashQRCode;

        /// <summary>
        /// Leaves all fields null, so values come only through the property setters.
        /// </summary>
        public printQRCode()  {
        }

        /// <summary>
        /// Some properties use names unlike their fields: nProt uses _protocolo, dhRecbto uses
        /// _dtAutorizacao, urlQRCode uses _link and chNFe uses _chNFCe, so a search by field name
        /// misses these.
        /// </summary>
        public string nProt {
            get { return this._protocolo; }
            set { this._protocolo = value; }
        }
        public string dhRecbto
        {
            get { return this._dtAutorizacao; }
            set { this._dtAutorizacao = value; }
        }
        public string urlQRCode
        {
            get { return this._link; }
            set { this._link = value; }
        }
        public string chNFe
        {
            get { return this._chNFCe; }
            set { this._chNFCe = value; }
        }
        public string nVersao
        {
            get { return this._nVersao; }
            set { this._nVersao = value; }
        }

        public string tpAmb
        {
            get { return this._tpAmb; }
            set { this._tpAmb = value; }
        }
        public string cDest
        {
            get { return this._cDest; }
            set { this._cDest = value; }
        }
        public string dhEmi
        {
            get { return this._dhEmi; }
            set { this._dhEmi = value; }
        }
        public string vNF
        {
            get { return this._vNF; }
            set { this._vNF = value; }
        }
        public string vICMS
        {
            get { return this._vICMS; }
            set { this._vICMS = value; }
        }
        public string digVal
        {
            get { return this._digVal; }
            set { this._digVal = value; }
        }
        public string cIdToken
        {
            get { return this._cIdToken; }
            set { this._cIdToken = value; }
        }
        /// <summary>
        /// Reads and writes _Token, a field whose name does not match this property.
        /// </summary>
        public string CSC
        {
            get { return this._Token; }
            set { this._Token = value; }
        }
        /// <summary>
        /// Only stores the value it is given and computes no hash from the other properties, so it
        /// keeps whatever the caller last set.
        /// </summary>
        public string cHashQRCode
        {
            get { return this._cHashQRCode; }
            set { this._cHashQRCode = value; }
        }
    }
}
