using System.IO;
using Quatevia.Pmsi.Commun;

namespace Quatevia.Pmsi.ISatisfaction.Donnees
{
    /// <summary>
    /// Where the database lives: the file Constantes.DbaseSqlite in the bd folder of the working
    /// folder.
    /// </summary>
    public static class paramSQLite
    {
        /// <summary>Working folder, set by Init before RecalculeCheminBase.</summary>
        public static string RepTravail;

        /// <summary>Path of the database file.</summary>
        public static string baseSQLite;

        /// <summary>What follows "Data Source=" in a connection string to the database.</summary>
        public static string connectionSQLite;

        /// <summary>
        /// Recomputes baseSQLite and connectionSQLite from RepTravail and returns the path. The
        /// path is written with this system's separator, since SQLite opens the file itself.
        /// </summary>
        public static string RecalculeCheminBase()
        {
            string chemin = RepTravail.TrimEnd('\\', '/') + "\\bd\\" + Constantes.DbaseSqlite;
            baseSQLite = chemin.Replace('\\', Path.DirectorySeparatorChar);
            connectionSQLite = baseSQLite + ";Version=3;";
            return baseSQLite;
        }
    }
}
