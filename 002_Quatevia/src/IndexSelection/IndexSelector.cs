using System.Collections.Generic;
using System.Linq;
using LOTAS;

namespace IndexSelection
{
    class IndexSelector
    {
        /// <summary>
        /// Returns i values from lof at randomly picked positions. Each position returned by
        /// PickDistinctRandoms is used as an index, so it must be below lof.Count.
        /// </summary>
        public static List<int> SelectIndexes(List<int> lof, int i)
        {
            List<int> resultat = new List<int>();
            List<int> indexTires = LOTAS.UtilsLoTas.PickDistinctRandoms(i, lof.Count).ToList<int>();
            resultat.AddRange(indexTires.Select(x => lof[x]).ToList<int>());
            return resultat;
        }
    }
}
