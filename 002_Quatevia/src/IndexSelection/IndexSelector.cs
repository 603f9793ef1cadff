using System.Collections.Generic;
using System.Linq;
using LOTAS;

namespace IndexSelection
{
    class IndexSelector
    {
        /// <summary>
        /// Returns quantity values from values at randomly picked positions. Each position returned by
        /// PickDistinctRandoms is used as an index, so it must be below values.Count.
        /// </summary>
        public static List<int> SelectIndexes(List<int> values, int quantity)
        {
            List<int> resultat = new List<int>();
            List<int> indexTires = LOTAS.UtilsLoTas.PickDistinctRandoms(quantity, values.Count).ToList<int>();
            resultat.AddRange(indexTires.Select(x => values[x]).ToList<int>());
            return resultat;
        }
    }
}
