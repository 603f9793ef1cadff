/*
 * Declares a class holding one private string field, _idPeriode.
 */
using System.Windows.Forms;

namespace Quatevia.Pmsi.ISatisfaction.Metier.MultiFiness
{
    public class TraitementFiness
    {
        private string _idPeriode;
    }
}
