/*
 * Writes the patients chosen for export from the SQLite base into a semicolon-separated UTF-8 .dat
 * file, passing state through the static Moteur fields. ExportPatients runs the steps in order,
 * stopping at the first that returns false: export limits, the signature file, then
 * PrepareExportData, which resets error flags and picks patients into
 * Moteur.ListPatientsAExporter. It then derives the draw number, names the file from it and writes
 * one line per patient. Each step shows its own message box on failure.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using Quatevia.Pmsi.ISatisfaction.Metier;
using Quatevia.Pmsi.ISatisfaction.Donnees;
using System.Windows.Forms;
using System.Data.SQLite;
using System.IO;



namespace SatisfactionExport {
    internal class PatientExporter {

        /// <summary>
        /// Exports the selected patients to the .dat file, named with the next draw number, which
        /// NumTirage then holds.
        /// </summary>
        public static Boolean ExportPatients()
        {
            SQLiteConnection connexion = null;
            SQLiteCommand commande = null;
            SQLiteDataReader lecteur = null;

            Int32 agePatient = 0;
            StreamWriter fichierExport = null;
            string linel = string.Empty;
            try
            {
                //'---- vérification avant l'export
                if (!ExportLimits.ExportLimitChecker.CheckExportLimits()) return false;

                // The signature file is written before any database work, so it already exists if
                // a later step fails.
                if (!WriteSignatureFile()) return false;

                // New=False opens the existing database file instead of creating an empty one.
                string ConnectionString = @"Data Source=" + paramSQLite.baseSQLite + ";Version=3;New=False;Compress=true;";

                connexion = new SQLiteConnection(ConnectionString);
                connexion.Open();
                commande = connexion.CreateCommand();

                // PrepareExportData opens its own connection while this one stays open, and fills
                // the patient list read further down.
                if (!PrepareExportData()) { return false; }
                string sSQL = "SELECT RafraichissementInd FROM Parametres";

                commande.CommandText = sSQL;
                lecteur = commande.ExecuteReader();
                if (lecteur.Read())
                {
                    if (lecteur[0].ToString() != string.Empty)
                    {
                        // The stored value plus one, padded to two digits: 4 gives "05", 12 gives
                        // "13", and 99 gives "100" since PadLeft never truncates; a non-numeric
                        // value throws and is caught below.
                        Moteur.NumTirage = (Convert.ToInt32(lecteur[0]) + 1).ToString().PadLeft(2, '0');
                    }
                    else
                    {
                        // An empty value and a missing Parametres row both start at draw "01".
                        Moteur.NumTirage = "01";
                    }
                }
                else
                {
                    Moteur.NumTirage = "01";
                }
                lecteur.Close();
                // The draw number is known before the file is named, so the name and the
                // signature header carry the same draw.
                Moteur.ChaineRacineNomFichier = Moteur.ChaineNoFiness + "_" + Moteur.NumTirage + "_FichierPatientsEtabChiffre";
                Moteur.FicPatientsInstSondage = Rep.Exporter + @"\" + Moteur.ChaineRacineNomFichier + ".dat";
                if (System.IO.File.Exists(Moteur.FicPatientsInstSondage))
                {
                    System.IO.File.Delete(Moteur.FicPatientsInstSondage);
                }
                // Encoding.UTF8 makes the writer emit a byte-order mark before the first line.
                fichierExport = new StreamWriter(Moteur.FicPatientsInstSondage, false, System.Text.Encoding.UTF8);
                // Counts written lines, so after success it equals the number of lines in the
                // file.
                Moteur.EntierNbPatFicExport = 0;

                string NoPatExp = string.Empty;//obligé de convertir la liste en string
                // The ids become an IN list: [12, 7, 30] gives "12,7,30," and the trailing comma
                // is cut to "12,7,30"; an empty list makes Substring throw, caught below.
                foreach (int NoPat in Moteur.ListPatientsAExporter) { NoPatExp = NoPatExp + NoPat + ","; }
                NoPatExp = NoPatExp.Substring(0, NoPatExp.Length - 1);//on vire la dernière virgule

                sSQL = "SELECT InfosPatients.NoAdminSej, Sexe, Age, DateNaissance, DateEntree, DateSortie, NoUF, NoUH, ";
                sSQL = sSQL + "TelPortable, TelFixe, NomCarteVille, Champ1, Champ2, Champ3, Champ4, Champ5, Champ6, Champ7, Champ8 FROM InfosPatients WHERE NoAdminSej IN (" + NoPatExp + ");";

                commande.CommandText = sSQL;
                // Rows come in the order SQLite returns them, not the list's order, and an id with
                // no InfosPatients row yields no line.
                lecteur = commande.ExecuteReader();

                while (lecteur.Read())
                {
                    // Age is recomputed from the birth date; the selected Age column is never
                    // written.
                    agePatient = (int)Quatevia.Pmsi.ISatisfaction.Metier.Routines.CalculateAge(Quatevia.Pmsi.ISatisfaction.Metier.Routines.Parse2DateTime(lecteur["DateNaissance"].ToString()));
                    DateTime DateEntree = Quatevia.Pmsi.ISatisfaction.Metier.Routines.Parse2DateTime(lecteur["DateEntree"].ToString());
                    DateTime DateSortie = Quatevia.Pmsi.ISatisfaction.Metier.Routines.Parse2DateTime(lecteur["DateSortie"].ToString());
                    TimeSpan DuréeSéjour = DateSortie - DateEntree;
                    // TimeSpan.Days keeps whole days only: entry at 10:00 on one day and exit at
                    // 08:00 two days later is 1 day 22 hours, giving 1.
                    int DD = DuréeSéjour.Days;
                    // Line layout: 20 fields and 19 semicolons, with the computed age seventh,
                    // after NoUF, and the stay length last, without a trailing separator.
                    linel = lecteur["NoAdminSej"].ToString(); linel += ";";
                    linel = linel + lecteur["Sexe"].ToString(); linel += ";";
                    linel = linel + lecteur["DateNaissance"].ToString(); linel += ";";
                    linel = linel + lecteur["DateEntree"].ToString(); linel += ";";
                    linel = linel + lecteur["DateSortie"].ToString(); linel += ";";
                    linel = linel + lecteur["NoUF"].ToString(); linel += ";";
                    linel = linel + agePatient.ToString(); linel += ";";
                    linel = linel + lecteur["NoUH"].ToString(); linel += ";";
                    linel = linel + lecteur["TelPortable"].ToString(); linel += ";";
                    linel = linel + lecteur["TelFixe"].ToString(); linel += ";";
                    linel = linel + lecteur["NomCarteVille"].ToString(); linel += ";";
                    linel = linel + lecteur["Champ1"].ToString(); linel += ";";
                    linel = linel + lecteur["Champ2"].ToString(); linel += ";";
                    linel = linel + lecteur["Champ3"].ToString(); linel += ";";
                    linel = linel + lecteur["Champ4"].ToString(); linel += ";";
                    linel = linel + lecteur["Champ5"].ToString(); linel += ";";
                    linel = linel + lecteur["Champ6"].ToString(); linel += ";";
                    linel = linel + lecteur["Champ7"].ToString(); linel += ";";
                    linel = linel + lecteur["Champ8"].ToString(); linel += ";";
                    linel += DD.ToString();
                    fichierExport.WriteLine(linel);
                    Moteur.EntierNbPatFicExport++;
                }
                lecteur.Close();
                return true;
            }
            catch (Exception exc)
            {
                String message = String.Format("Erreur lors du teste de not executed yet{0}Message d'erreur:{1}", Environment.NewLine, exc.Message);
                MessageBox.Show(message, "ISatisfaction - QuateVia", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            finally
            {
                // Closing the writer flushes any buffered lines to the file.
                if (fichierExport != null) fichierExport.Close();
                if (lecteur != null) lecteur.Close();
                if (commande != null) commande.Dispose();
                if (connexion != null && connexion.State == ConnectionState.Open)
                {
                    connexion.Close();
                }
            }
        }

        /// <summary>
        /// Writes two text lines, header then emitter signature, into
        /// Moteur.FicSignatureVersionLogicielExport, replacing its content, with Encoding.Default
        /// rather than the UTF-8 of the .dat file; returns false after a warning if writing fails.
        /// </summary>
        public static Boolean WriteSignatureFile()
        {
            StreamWriter WrSignatureLogiciel = null;

            try
            {
                WrSignatureLogiciel = new StreamWriter(Moteur.FicSignatureVersionLogicielExport, false, System.Text.Encoding.Default);
                WrSignatureLogiciel.WriteLine("Signature pour le fichier");
                WrSignatureLogiciel.WriteLine("Emetteur : " + Moteur.ChaineSignatureApplication);
                return true;
            }
            catch (Exception Exc)
            {
                string message = string.Format("Erreur lors de la génération des fichiers d'installation.{0}Le message d'erreur est : {1}", System.Environment.NewLine, Exc.Message);
                MessageBox.Show(message, "ISatisfaction - QuateVia", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            finally
            {
                if (WrSignatureLogiciel != null) WrSignatureLogiciel.Close();
            }
        }
        /// <summary>
        /// Returns true only when a period is set and at least one eligible patient exists, leaving
        /// in Moteur.ListPatientsAExporter the subset that SelectIndexes picks for
        /// Moteur.EntierNbPatAexporter.
        /// </summary>
        public static Boolean PrepareExportData()
        {
            SQLiteConnection vConnection = null;
            SQLiteCommand ocmda = null;
            SQLiteDataReader vDatareader = null;
            try
            {
                string ConnectionString = @"Data Source=" + paramSQLite.baseSQLite + ";Version=3;New=False;Compress=true;";

                vConnection = new SQLiteConnection(ConnectionString);
                vConnection.Open();

                ocmda = vConnection.CreateCommand();

                //Set error message to 0 for all patients
                string sSQL;
                // Every patient's ErreurInt and every questionnaire's Error_code are reset first,
                // and stay reset even if the method then returns false.
                sSQL = "UPDATE InfosPatients SET ErreurInt='0'";
                ocmda.CommandText = sSQL;
                ocmda.ExecuteNonQuery(); 
                sSQL = "UPDATE Questionnaires SET Error_code='0'";
                ocmda.CommandText = sSQL;
                ocmda.ExecuteNonQuery(); 

                // An empty period number aborts here, after the resets; otherwise
                // Routines.RenseignerDatesPeriode runs before patients are read.
                if (Moteur.ChaineNumPeriode != "")
                {
                    Quatevia.Pmsi.ISatisfaction.Metier.Routines.RenseignerDatesPeriode();
                }
                else
                {
                    string message = "Aucune période disponible pour L'export.";
                    MessageBox.Show(message, "ISatisfaction - QuateVia", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                // The inner join keeps only patients with a questionnaire, and a patient with
                // several qualifying questionnaires appears once per row, so its id can repeat in
                // the list.
                sSQL = "SELECT Patients.NoAdminSej FROM Patients INNER JOIN Questionnaires ON Patients.NoAdminSej = Questionnaires.NoAdminSej WHERE EligibleInd <> 0 AND EligibleInd <> 12";
                ocmda.CommandText = sSQL;
                vDatareader = ocmda.ExecuteReader();
                List<int> listepatientsavalider = new List<int>();
                if (vDatareader != null)
                {
                    while (vDatareader.Read())
                    {
                        // Ids go through ToString and Convert.ToInt32, so a non-numeric NoAdminSej
                        // throws and the catch returns false.
                        listepatientsavalider.Add(Convert.ToInt32(vDatareader[0].ToString()));
                    }
                }

                if (listepatientsavalider.Count == 0)
                {
                    string message = "Aucun patient à exporter !!. \r\nVérifiez que vous avez répondu au moins au questionnaire d'un patient.";
                    
                    MessageBox.Show(message, "ISatisfaction - QuateVia", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                Moteur.ListPatientsAExporter = new List<int>();
                // The eligible list and the wanted count go to SelectIndexes, whose result becomes
                // the export list.
                Moteur.ListPatientsAExporter = IndexSelection.IndexSelector.SelectIndexes(listepatientsavalider, Moteur.EntierNbPatAexporter);
                return true;
            }
            catch (Exception exc)
            {
                string message = "Erreur lors de la génération des fichiers d'installation.";
                message = message + Environment.NewLine + Environment.NewLine + exc.Message;
                MessageBox.Show(message, "ISatisfaction - QuateVia", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            finally
            {
                if (vDatareader != null) vDatareader.Close();
                if (ocmda != null) ocmda.Dispose();
                if (vConnection != null && vConnection.State == ConnectionState.Open)
                {
                    vConnection.Close();
                }
            }
        }
    }
}
