using System.Data.SQLite;

namespace PatientExport
{
    using System;
    using System.Windows.Forms;
    using Quatevia.Pmsi.ISatisfaction.Metier;
    using System.Data;

    /// <summary>
    /// Stamps the last-export date on the exported patients in table Etab.
    /// </summary>
    class PatientExporter
    {
        public static bool ExportPatientsToSqlite()
        {
            SQLiteConnection connexion = null;
            SQLiteCommand myCmd1c = null;

            try
            {
                string chaineConnexion = MessageCatalog.ResourceStrings.GetString(6208) + Quatevia.Pmsi.ISatisfaction.Donnees.paramSQLite.baseSQLite + MessageCatalog.ResourceStrings.GetString(6236);

                connexion = new SQLiteConnection(chaineConnexion);

                connexion.Open();

                myCmd1c = connexion.CreateCommand();

                // construction de la Where
                String WHERE = String.Empty;
                Moteur.EntierNbPatDernierExport = 0;
                // Parcours de la liste des no de patients dont on vient de générer le fichier d'export (ici)
                foreach (int item in Moteur.ListPatientsAExporter)
                {
                    // Patient numbers are ints, so they are concatenated straight into the IN
                    // list. For example, 12, 40 and 7 give "12,40,7,".
                    WHERE += "" + item + ",";
                    // This counter starts from 0 on each export. WriteSyncLog saves it as
                    // NbPatients.
                    Moteur.EntierNbPatDernierExport++;
                }
                // supprime la dernière virgule, s'il y a des patients
                if (WHERE.Length > 0)
                    WHERE = WHERE.Substring(0, WHERE.Length - 1);

                // mise a jour de l'attribut dernier export pour les patients dont le fichier vient d'être généré
                myCmd1c.CommandText = "UPDATE Etab SET DateDernierExport = datetime('now', 'localtime')" +
                                      " WHERE NoPatient in (" + WHERE + ");";
                myCmd1c.ExecuteNonQuery();
                return true;

            }

            catch (Exception excpt)
            {
                string _sMsg;

                _sMsg = "Une erreur s'est produite lors de la mise à jour de la date du dernier export dans la table Etab" + Environment.NewLine +
                    Environment.NewLine
                    + excpt.Message;
                MessageBox.Show(_sMsg, "ISatisfaction - ExportPatients", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            finally
            {
                if (myCmd1c != null)
                    ((IDisposable)myCmd1c).Dispose();

                // The connection is closed only if it was opened. A failure in the constructor or
                // in Open leaves nothing to close.
                if (connexion != null && connexion.State == ConnectionState.Open)
                    connexion.Close();
            }

        }
    }
}
