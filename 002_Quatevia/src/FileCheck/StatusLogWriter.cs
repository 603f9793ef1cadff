/*
 * Records one export in the ExportSauv table of the SQLite base. It builds the connection string
 * around paramSQLite.baseSQLite, stamps the current time, and inserts the patient count, Finess,
 * password and institution folder held in Moteur statics. It returns true after the insert. Any
 * exception shows a warning box and returns false, and the finally block releases the command and
 * connection either way.
 */
using System.Data.SQLite;

namespace FileCheck
{
    using System;
    using System.Windows.Forms;
    using Quatevia.Pmsi.ISatisfaction.Metier;
    using System.Data;

    class StatusLogWriter
    {
        public static bool WriteSyncLog()
        {
            SQLiteConnection connexion = null;
            SQLiteCommand myCmd1c = null;
            try
            {
                string chaineConnexion = MessageCatalog.ResourceStrings.GetString(6802) + Quatevia.Pmsi.ISatisfaction.Donnees.paramSQLite.baseSQLite + MessageCatalog.ResourceStrings.GetString(6830);

                connexion = new SQLiteConnection(chaineConnexion);

                DateTime dateAJourFichier = DateTime.Now;
                // The date is stored as text in this day-first form, not as a SQLite date value.
                string longDateFichier = "dd MM yyyy HH:mm:ss";
                string ChaineDateAJourFichier = dateAJourFichier.ToString(longDateFichier);

                connexion.Open();
                myCmd1c = connexion.CreateCommand();
                // Values go through named parameters rather than string concatenation, so quotes
                // in the Finess or folder path cannot alter the statement.
                myCmd1c.CommandText =
                        "INSERT INTO ExportSauv " +
                        "(DateExport, NbPatients, Finess, MotDePasse, DossFicInstitut) " +
                        "VALUES(@DateExport, @NbPatients, @Finess, @MotDePasse, @DossFicInstitut);";
                myCmd1c.Parameters.AddWithValue("@DateExport", ChaineDateAJourFichier);
                // ExportPatientsToSqlite resets this count to 0 and adds one per exported patient,
                // so the row reflects the latest export only when this runs after it.
                myCmd1c.Parameters.AddWithValue("@NbPatients", Quatevia.Pmsi.ISatisfaction.Metier.Moteur.EntierNbPatDernierExport);
                myCmd1c.Parameters.AddWithValue("@Finess", Quatevia.Pmsi.ISatisfaction.Metier.Moteur.ChaineNoFiness);
                myCmd1c.Parameters.AddWithValue("@MotDePasse", Quatevia.Pmsi.ISatisfaction.Metier.Moteur.ChaineMotDePasse);
                myCmd1c.Parameters.AddWithValue("@DossFicInstitut", Quatevia.Pmsi.ISatisfaction.Metier.Moteur.DossFicInstitut);
                myCmd1c.ExecuteNonQuery();
                return true;

            }

            catch (Exception excpt)
            {
                string _sMsg;

                _sMsg = "Une erreur s'est produite lors de l'enregistrement de vos paramètres." + Environment.NewLine +
                    Environment.NewLine +
                    excpt.Message;
                MessageBox.Show(_sMsg, "ISatisfaction - ExportPatients", MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return false;
            }
            finally
            {
                if (myCmd1c != null)
                    ((IDisposable)myCmd1c).Dispose();

                // If Open threw, State is not Open and Close is skipped.
                if (connexion != null && connexion.State == ConnectionState.Open)
                    connexion.Close();
            }
        }
    }
}
