using System;
using System.Data.SQLite;
using System.IO;
using System.Windows.Forms;

namespace Quatevia.Pmsi.ISatisfaction.Donnees
{
    /// <summary>
    /// Creation of the database and the changes made to the imported patients as a whole.
    /// </summary>
    public static class GestionBase
    {
        /// <summary>Creates the database file at paramSQLite.baseSQLite from the CreationBase.sql script.</summary>
        public static bool CreationBase()
        {
            try
            {
                string script;
                using (Stream flux = typeof(GestionBase).Assembly.GetManifestResourceStream("CreationBase.sql"))
                using (StreamReader lecteur = new StreamReader(flux))
                {
                    script = lecteur.ReadToEnd();
                }
                Directory.CreateDirectory(Path.GetDirectoryName(paramSQLite.baseSQLite));
                Executer(script);
                return true;
            }
            catch (Exception ex)
            {
                if (File.Exists(paramSQLite.baseSQLite))
                {
                    File.Delete(paramSQLite.baseSQLite);
                }
                Signaler("Création de la base de données impossible.", ex);
                return false;
            }
        }

        /// <summary>Marks every transmitted (exported) patient as not transmitted.</summary>
        public static bool ReinitialiserPatientsTransmis()
        {
            return ExecuterOuSignaler("UPDATE PATIENTS_IMPORTES SET EXPORT = 0",
                "Réinitialisation des patients transmis impossible.");
        }

        /// <summary>Deletes the imported patients that were never transmitted, before a new import.</summary>
        public static bool SupprimerPatientsNonTransmis()
        {
            return ExecuterOuSignaler("DELETE FROM PATIENTS_IMPORTES WHERE EXPORT = 0",
                "Suppression des patients non transmis impossible.");
        }

        private static bool ExecuterOuSignaler(string sql, string message)
        {
            try
            {
                Executer(sql);
                return true;
            }
            catch (Exception ex)
            {
                Signaler(message, ex);
                return false;
            }
        }

        private static void Executer(string sql)
        {
            using (SQLiteConnection cnx = new SQLiteConnection("Data Source=" + paramSQLite.connectionSQLite))
            {
                cnx.Open();
                using (SQLiteCommand cmd = cnx.CreateCommand())
                {
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        private static void Signaler(string message, Exception ex)
        {
            MessageBox.Show(message + Environment.NewLine + Environment.NewLine + ex.Message, @"ISatisfaction",
                MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }
}
