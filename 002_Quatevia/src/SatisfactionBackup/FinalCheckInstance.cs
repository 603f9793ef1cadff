/*
 * Saves a finished patient export. MajPatientsExportes flags the exported patients and stores the
 * draw number in one SQLite transaction, then calls RunBackup. RunBackup names two zip archives,
 * copies the input files into Rep.SauvIn and the output files into Rep.SauvOut, then zips each
 * folder into Rep.Sauvegarde. Along the way, CopyBackupFiles also writes a dump of the exported
 * rows, a reformatted survey file and a copy of the database. The steps share state through static
 * Moteur and Rep fields and the two archive names, so the Rep paths must already be set. Each step
 * returns false to stop the chain.
 */
namespace SatisfactionBackup {
using Quatevia.Pmsi.ISatisfaction.Metier;
using System;
using System.IO;
using System.Data.SQLite;
using System.Text;
using System.Windows.Forms;
using Quatevia.Pmsi.ISatisfaction.Donnees;
using Quatevia.Pmsi.Utils;
using System.Runtime.CompilerServices;



    internal class FinalCheckInstance
    {
        /// <summary>
        /// These names are set by SetBackupFileNames and read by RunBackup as the zip names for
        /// SauvIn and SauvOut.
        /// </summary>
        private static string nomArchiveIn;
        private static string nomArchiveOut;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool RunBackup() {
            String msg;
            try
            {
                // This call must come first, because it sets Moteur.ChaineRacineNomFichier, which
                // CopyBackupFiles puts into its file names.
                SetBackupFileNames();

                if (!CopyBackupFiles()) { return false; }

                // A false result here stops the run before the SauvOut archive is made.
                if (!Routines.ArchiverDossier(Rep.SauvIn, Rep.Sauvegarde + "\\" + nomArchiveIn, Rep.Sauvegarde)) { return false; }
      
                if (!Routines.ArchiverDossier(Rep.SauvOut, Rep.Sauvegarde + "\\" + nomArchiveOut, Rep.Sauvegarde)) { return false; }
          
                return true;
            }
            catch (Exception ex)
            {
                // Exceptions thrown by CopyBackupFiles, such as File.Copy failing on a missing
                // source file, are reported here.
                msg = String.Format("Sauvegarde ECHEC. {0} Cause probable: {1}", System.Environment.NewLine, ex.Message);
                MessageBox.Show(msg,"Attention",MessageBoxButtons.OK,MessageBoxIcon.Warning);      
                return false;
            }
        }


        /// <summary>
        /// Marks the patients of the export just made (Moteur.ListPatientsAExporter) as exported,
        /// with the export date, so that the quota and the next imports count them, keeps the
        /// export's draw number for the next one, then saves the export (RunBackup).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool MajPatientsExportes() {
            try
            {
                // One transaction covers every patient update and the parameter update. If an
                // exception leaves the block before Commit, disposing the transaction rolls all of
                // them back.
                using (SQLiteConnection cnx = new SQLiteConnection("Data Source=" + paramSQLite.baseSQLite + ";Version=3;"))
                {
                    cnx.Open();
                    using (SQLiteTransaction trans = cnx.BeginTransaction())
                    using (SQLiteCommand cmd = cnx.CreateCommand())
                    {
                        cmd.CommandText = "UPDATE PATIENTS_IMPORTES SET EXPORT = 1, DATE_DERNIER_EXPORT = @date WHERE NUM = @num";
                        // The date is stored as text, day first and with seconds, and every
                        // patient in this run gets the same value.
                        cmd.Parameters.AddWithValue("@date", DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss"));
                        // The command is prepared once, and only @num changes for each patient. An
                        // empty list flags no patient but still stores the draw number.
                        SQLiteParameter num = cmd.Parameters.Add("@num", System.Data.DbType.Int32);
                        foreach (int noPatient in Moteur.ListPatientsAExporter)
                        {
                            num.Value = noPatient;
                            cmd.ExecuteNonQuery();
                        }
                        // Both parameters are cleared before the command is reused. The PARAMETRES
                        // update has no WHERE clause, so it sets every row.
                        cmd.Parameters.Clear();
                        cmd.CommandText = "UPDATE PARAMETRES SET RafraichissementInd = @tirage";
                        // If this conversion throws, the catch is reached before Commit and the
                        // patient flags are rolled back.
                        cmd.Parameters.AddWithValue("@tirage", Convert.ToInt32(Moteur.NumTirage));
                        cmd.ExecuteNonQuery();
                        trans.Commit();
                    }
                }
                // RunBackup runs only after the commit, so a failed backup still leaves the
                // patients flagged. RunBackup reports its own failures.
                return RunBackup();
            }
            catch (Exception ex)
            {
                MessageBox.Show(String.Format("Mise à jour des patients exportés impossible.{0}{1}", System.Environment.NewLine, ex.Message), "Attention", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
        }


        /// <summary>
        /// Builds names of the form root + date + "_ISatis-Sauvegarde_detail_in.zip", where root
        /// is ChaineNoFiness + "_P" + the two-digit period + "_": the layout that the multi-FINESS
        /// window reads (FINESS, period, date) and the "ISatis-S" mark it lists by. Each call
        /// takes a fresh date string.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetBackupFileNames() {

            // PadLeft only widens: a period of "3" gives "_P03_", while "12" stays "_P12_".
            Moteur.ChaineRacineNomFichier = Moteur.ChaineNoFiness + "_P" + Moteur.ChaineNumPeriode.PadLeft(2, '0') + "_" ;

            string strDate = DateHeure.RenvoiChaine();

            string strSauvegardesEntrantes = Moteur.ChaineRacineNomFichier + strDate + "_";

            nomArchiveIn = strSauvegardesEntrantes + "ISatis-Sauvegarde_detail_in.zip";
            nomArchiveOut = strSauvegardesEntrantes + "ISatis-Sauvegarde_detail_out.zip";

        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool CopyBackupFiles() {
       
           //#####################################
            // sauvegarder les données d'entrée
           //#####################################
            // copier le fichier contenatn les entrées
            string repSauvIn = Rep.SauvIn + "\\" + "PatientsEtab.xml";
            // Overwrite is on, so a file left in SauvIn by an earlier run is replaced. A missing
            // source throws, and RunBackup catches it.
            File.Copy(Moteur.FicPatientsEtab, repSauvIn, true);

            // copier le fichier de log import
            string repSauvInLog = Rep.SauvIn + "\\" + Moteur.ChaineRacineNomFichier + "importPatients_Log.csv";
            File.Copy(Moteur.FicPatientsEtabImportLog , repSauvInLog, true);

            // copier le fichier de log import des erreurs s'il a été généré
            string repSauvInLogErr = Rep.SauvIn + "\\" + Moteur.ChaineRacineNomFichier + "importPatients_Log_err.csv";
            // Only the error log is optional; the other copies throw if their source file does not
            // exist.
            if (File.Exists(Moteur.FicPatientsEtabImportErr))
            {
                File.Copy(Moteur.FicPatientsEtabImportErr, repSauvInLogErr, true);
            }


            //#####################################
            // sauvegarder les données de sortie
            //#####################################

            // copier le fichier contenant les sorties
            string repSauvOut = Rep.SauvOut + "\\" + "PatientsInstSondage.txt";
            File.Copy(Moteur.FicPatientsInstSondage , repSauvOut, true);

            // The exported patients as the base holds them, which ProcessSurveyFile keeps as .csv.
            if ( !ExportSqliteFile() ) { return false; }

            // This must follow ExportSqliteFile, because ProcessSurveyFile renames the
            // sqliteExport.txt that it writes.
            if ( !ProcessSurveyFile() ) { return false; }

            // copier la base de données, dans le dossier FINESS_Pnn que la restauration du
            // multi-FINESS relit
            string repSauvOutbd = Rep.SauvOut + "\\" + Moteur.ChaineRacineNomFichier.TrimEnd('_');
            // TrimEnd drops the root's final underscore, so "123456789_P03_" becomes folder
            // "123456789_P03". CreateDirectory does nothing if the folder already exists.
            Directory.CreateDirectory(repSauvOutbd);
            File.Copy(paramSQLite.baseSQLite, repSauvOutbd + "\\" + Quatevia.Pmsi.Commun.Constantes.DbaseSqlite, true);

            return true;

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool ProcessSurveyFile()
            {

            // ConvertSurveyFormat sets Moteur.FicPatientsInstSondageFmtStrict, which the next zip
            // reads, so it must run first.
            if (!ConvertSurveyFormat()) { return false; }
        
            // A false result from either zip call stops the method; the sqliteExport rename comes
            // only after the strict-format zip succeeds.
            if (!FolderArchiving.FolderZipper.ZipFileWithPassword(Moteur.FicPatientsInstSondageFmtStrict, Rep.SauvOut + "\\"))
                {
                return false;
                }

            // Copier et renommer le fichier
            File.Copy(Rep.SauvOut + "\\" + Moteur.ChaineRacineNomFichier + "sqliteExport.txt", Rep.SauvOut + "\\" + Moteur.ChaineRacineNomFichier + "sqliteExport.csv", true);

            // Il faut supprimer le fichier sqliteExport.txt
            File.Delete(Rep.SauvOut + "\\" + Moteur.ChaineRacineNomFichier + "sqliteExport.txt");
         
            // The raw survey file is zipped last, after the .txt dump has been turned into a .csv.
            if (!FolderArchiving.FolderZipper.ZipFileWithPassword(Moteur.FicPatientsInstSondage ,Rep.SauvOut + "\\"))
                {
                return false;
                }

            return true;
        }

        /// <summary>
        /// Writes the exported patients, as the base holds them, to root + "sqliteExport.txt" in
        /// SauvOut: a header of the column names, then one ';'-separated line a patient.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool ExportSqliteFile()
        {
            try
            {
                // The writer overwrites any existing file and writes UTF-8. Both the connection
                // and the writer are disposed even when an exception is thrown.
                using (SQLiteConnection cnx = new SQLiteConnection("Data Source=" + paramSQLite.baseSQLite + ";Version=3;"))
                using (StreamWriter sortie = new StreamWriter(Rep.SauvOut + "\\" + Moteur.ChaineRacineNomFichier + "sqliteExport.txt", false, Encoding.UTF8))
                {
                    cnx.Open();
                    // Every row with EXPORT = 1 is selected, so patients flagged by earlier
                    // exports appear in each dump too.
                    using (SQLiteCommand cmd = new SQLiteCommand("SELECT * FROM PATIENTS_IMPORTES WHERE EXPORT = 1 ORDER BY NUM", cnx))
                    using (SQLiteDataReader lecteur = cmd.ExecuteReader())
                    {
                        // The header is written even when no row matches, which gives a one-line
                        // file. The same array is reused for every row, since each row has
                        // FieldCount values.
                        string[] valeurs = new string[lecteur.FieldCount];
                        for (int i = 0; i < lecteur.FieldCount; i++) { valeurs[i] = lecteur.GetName(i); }
                        sortie.WriteLine(string.Join(";", valeurs));
                        while (lecteur.Read())
                        {
                            // NULL columns come back as DBNull, whose ToString is empty, so they
                            // appear as empty fields.
                            for (int i = 0; i < lecteur.FieldCount; i++) { valeurs[i] = lecteur[i].ToString(); }
                            sortie.WriteLine(string.Join(";", valeurs));
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(String.Format("Un ECHEC est survenu !{0} Cause probable: {1}", System.Environment.NewLine, ex.Message), "Attention", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool ConvertSurveyFormat()
        {
            string ligne = string.Empty;
            string ligne2 = string.Empty;
            int compteur = 0;
            StreamReader fichierEntree = null ;
            StreamWriter fichierSortie = null;

            try
            {

                // The output path is fixed in SauvOut and published through Moteur so that
                // ProcessSurveyFile can zip it.
                Moteur.FicPatientsInstSondageFmtStrict = Rep.SauvOut + "\\" + "PatientsInstSondage_fmtStrict.csv";

                // The input is read with the system default encoding and rewritten as UTF-8.
                fichierEntree = new StreamReader(Moteur.FicPatientsInstSondage, System.Text.Encoding.Default);

                fichierSortie = new StreamWriter(Moteur.FicPatientsInstSondageFmtStrict, false, System.Text.Encoding.UTF8);

                while ((ligne = fichierEntree.ReadLine()) != null)
                {
                    // compteur counts the lines read, so only the first line is treated as the
                    // header.
                    if (compteur == 0)
                    {
                        // l'entête est recopiée telle quelle
                        fichierSortie.WriteLine(ligne);
                    }
                    else
                    {
                        // Each data line needs at least 20 fields. A shorter line throws
                        // IndexOutOfRangeException, which ends the conversion with false. Fields
                        // after index 19 are dropped.
                        string[] lignePivoter = ligne.Split(';');
                        ligne2 = string.Empty;
                        for (int i = 0; i < 11; i++)
                        {
                            ligne2 = ligne2 + lignePivoter[i] + ";";
                        }

                        // maintenant on élimine les heures dans les colonnes dtDebut et dtFin .Ajout de ; à la fin
                        if (lignePivoter[11].Length > 0)
                        {
                            // Only the first 10 characters are kept, so "dd/MM/yyyy HH:mm" becomes
                            // "dd/MM/yyyy". Empty values and values of 10 characters or fewer pass
                            // through unchanged.
                            if (lignePivoter[11].Length > 10)
                            {
                                ligne2 = ligne2 + lignePivoter[11].Substring(0, 10) + ";"; // uniquement date
                            }
                            else
                            {
                                ligne2 = ligne2 + lignePivoter[11] + ";";
                            }

                        }
                        else
                        {
                            // Column 12 follows the same rule as column 11.
                            ligne2 = ligne2 + lignePivoter[11] + ";";
                        }
                        
                        if (lignePivoter[12].Length > 0)
                        {
                            if (lignePivoter[12].Length > 10)
                            {
                                ligne2 = ligne2 + lignePivoter[12].Substring(0, 10) + ";"; // uniquement date
                            }
                            else
                            {
                                ligne2 = ligne2 + lignePivoter[12] + ";";
                            }

                        }
                        else
                        {
                            ligne2 = ligne2 + lignePivoter[12] + ";";
                        }


                        // Fields 13 to 19 are copied as they are, which makes 20 output fields in
                        // all.
                        for (int i = 13; i < 20; i++)
                        {
                            ligne2 = ligne2 + lignePivoter[i] + ";";
                        }

                        // On fait sauter le ';' dernier caractère de ligne2
                        ligne2 = ligne2.Substring(0, ligne2.Length - 1);

                        fichierSortie.WriteLine(ligne2);
                    }
                    compteur++;
                }
                // The finally block still runs before the caller gets true, so the writer is
                // flushed and closed first.
                return true;

            }
            catch (Exception ex)
            {

                string msg;
                msg = String.Format("Un ECHEC est survenu !{0} Cause probable: {1}", System.Environment.NewLine, ex.Message);
                MessageBox.Show(msg, "Attention", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                return false;
            }
            finally
            {
                // The null-conditional calls cover the case where opening the reader or the writer
                // threw before it was assigned.
                fichierEntree?.Close();
                fichierSortie?.Close();
            }
        }
    }}
