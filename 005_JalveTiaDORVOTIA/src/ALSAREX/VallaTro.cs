/*
 * Declares part of the partial class VallaTro with an empty public constructor.
 */
using System.Resources;
using Modelos;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
namespace JalveTia.DORVOTIA.ALSAREX
{
    public partial class VallaTro
    {
        /// <summary>
        /// Takes no arguments and runs no code.
        /// </summary>
        public VallaTro()
        {
        }
    }
}
