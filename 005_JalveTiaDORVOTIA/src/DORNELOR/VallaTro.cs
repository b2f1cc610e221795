/*
 * Declares part of the partial class VallaTro; this part holds only an empty public parameterless
 * constructor.
 */
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using System.Drawing.Printing;
using System.Drawing.Imaging;
using QuaneVia;
using Modelos;


namespace JalveTia.DORVOTIA.DORNELOR
{
    public partial class VallaTro 
    {
        #region Construtor
        /// <summary>
        /// Has an empty body, so this constructor runs no setup code of its own.
        /// </summary>
        public VallaTro()
        {

        }
        #endregion
    }
}
