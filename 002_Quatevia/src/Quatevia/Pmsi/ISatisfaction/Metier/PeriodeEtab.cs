/*
 * Plain data holder pairing a Finess with a period state and a date, all kept as strings. The
 * constructor sets all three properties, which stay publicly settable afterwards.
 */
namespace Quatevia.Pmsi.ISatisfaction.Metier
{
    public class PeriodeEtab
    {
        #region Propriétés

        public string Finess { get; set; }
        /// <summary>
        /// Periode fermée | ouverte du Finess
        /// </summary>
        public string Periode { get; set; }
        public string Date { get; set; }
        #endregion

        #region Constructeurs
        public PeriodeEtab(string finess, string periode, string date)
        {
            Finess = finess;
            Periode = periode;
            Date = date;
        }
        #endregion
    }
}
