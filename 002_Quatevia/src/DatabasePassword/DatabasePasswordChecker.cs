/*
 * Reads the single value of the motdepasse table from the SQLite file named by
 * paramSQLite.baseSQLite and stores it in Moteur.ChaineMotDePasse. Moteur.BoolPresenceMotDePasse
 * records whether a non-empty value was found. An empty value or any failure shows a warning box
 * and returns false.
 */
using System;
using System.Data.SQLite;
using System.Windows.Forms;
using Quatevia.Pmsi.ISatisfaction.Donnees;
using Quatevia.Pmsi.ISatisfaction.Metier;

namespace DatabasePassword
{
    /// <summary>
    /// Etape préliminaire effectuée pour contrôler la lecture du mot de passe en base.
    /// </summary>
    internal class DatabasePasswordChecker
    {
        /* #6036  Lecture du mot de passe en base Sqlite */
        public static bool CheckDatabasePassword()
        {
            SQLiteConnection cnx = null;
            SQLiteCommand cmd = null;

            // Cleared first so that a failed read leaves an empty string rather than a value from
            // an earlier call.
            Moteur.ChaineMotDePasse = String.Empty;

            try
            {
                String cs = @"URI=file:" + paramSQLite.baseSQLite + @"";
                
                cnx = new SQLiteConnection(cs);
                cnx.Open();

                cmd = cnx.CreateCommand();
                cmd.CommandText = @"select _value from motdepasse";

                // ExecuteScalar returns the first column of the first row; with no row it returns
                // null, ToString then throws, and the catch reports the password as unreadable
                // rather than empty.
                Moteur.ChaineMotDePasse = cmd.ExecuteScalar().ToString();

                if (Moteur.ChaineMotDePasse == String.Empty)
                {
                    Moteur.BoolPresenceMotDePasse = false;
                    String msgErreur;
                    msgErreur = "Le mot de passe de connexion à la base est vide.";
                    MessageBox.Show(msgErreur, @"ISatisfaction", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                
                Moteur.BoolPresenceMotDePasse = true;
                return true;
            }
            catch
            {
                Moteur.BoolPresenceMotDePasse = false;
                String msgErreur = "Le mot de passe n'a pas pu \u00eatre lu en base.";

                MessageBox.Show(msgErreur, @"ISatisfaction", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                return false;
            }
            finally
            {
                // Runs on every return path, including the early false for an empty value; Close
                // is called only when Open succeeded.
                if (cmd != null) cmd.Dispose();
                if (cnx != null)
                    if (cnx.State == System.Data.ConnectionState.Open)
                    {
                        cnx.Close();
                    }
            }


        }

    }
}
