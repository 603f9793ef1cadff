/*
 * Imports the establishment patient file and reports on it. LireFicPatEtab reads the file line by
 * line and splits each line on ';'. It parses and validates lines of exactly 23 fields, and keeps
 * in Moteur.ListPatientsAImporter only those whose line number has no entry in Moteur.ErrImport;
 * empty or wrongly sized lines are logged there under their line number. EcrireLogEtErrImport then
 * writes a summary from the counters and ErrImport left in Moteur, plus an error file. Both
 * methods show a warning and return false on any exception, and close their streams in finally.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Quatevia.Pmsi.ISatisfaction.Metier.ImportFicPatEtab
{
    //---------------------------------------------
    /// <summary>
    /// FicPatEtab
    /// </summary>
    //---------------------------------------------
    public class FicPatEtab
    {
        //---------------------------------------------
        /// <summary>
        /// Lire le fichier FicPatEtab
        /// </summary>
        //---------------------------------------------
        public static bool LireFicPatEtab()
        {
            StreamReader 
                sr = null;
            StreamWriter
                sw = null;

            try
            {
                //--------
                // liste des infos des patients lus et validés
                Moteur.ListPatientsAImporter = new List<FormatFicPatEtab>();
                // Création d'un fichier log des patients à sauvegarder dans la base SQLite
                sw = new StreamWriter(Moteur.FicPatientsEtabLog, false, System.Text.Encoding.Default);

                //Lire le fichier
                sr = new StreamReader(Moteur.FicPatientsEtab, System.Text.Encoding.Default); // avec accent

                // ErrImport and the line counter are reset on each call, but only after both files
                // are opened. If opening throws, the counter keeps its previous value and the
                // warning reports that value.
                Moteur.ErrImport = new Dictionary<int, string>();
                Moteur.EntierNbLigLuesFicPatEtab = 0;

                string ligne = string.Empty;
                // ReadLine returns null only at end of file, so an empty file leaves the list and
                // ErrImport empty and the method returns true.
                while ((ligne = sr.ReadLine()) != null) // Lit la ligne jusqu'à la dernière
                {
                    // The counter is incremented before any check, so it is the 1-based number of
                    // the current line, blank or not, and serves as that line's ErrImport key.
                    Moteur.EntierNbLigLuesFicPatEtab++;
                    
                    // Une ligne doit avoir aumoins un caractère
                    if (ligne.Length > 0)
                    {
                        // Découpe la chaine en fonction du separateur ';'
                        string[] result = ligne.Split(';');
                        // Exactly 23 fields means 22 separators. For example, a valid line with an
                        // extra trailing ';' splits into 24 fields and is rejected.
                        if (result.Length == 23)
                        {
                            FormatFicPatEtab FmtFicPatient = new FormatFicPatEtab();
                            // This is set before validation because the acceptance check below
                            // looks up ErrImport by this number.
                            FmtFicPatient.noLigneFicImport = Moteur.EntierNbLigLuesFicPatEtab;
                            FmtFicPatient.Parse(result);

                            //Valider les infos des patients
                            CtlImport.Validation.ValiderInfos(FmtFicPatient);

                            // A patient is kept only if ErrImport has no entry for its line after
                            // validation. A rejected line is not added, and reading continues with
                            // the next line.
                            if (!Moteur.ErrImport.ContainsKey(FmtFicPatient.noLigneFicImport))
                            {
                                Moteur.ListPatientsAImporter.Add(FmtFicPatient);
                            }
                        }

                        else
                        {
                            Moteur.ErrImport.Add(Moteur.EntierNbLigLuesFicPatEtab, "Le nombre de colonnes de la ligne est incorrect");
                        }
                    }

                    else
                    {
                        Moteur.ErrImport.Add(Moteur.EntierNbLigLuesFicPatEtab, "Aucun caractere sur la ligne");
                    }
                }
                return true;
            }

            catch (Exception e)
            {
                string messInfos =
                    "Une erreur s'est produite lors de la lecture du fichier FicPatientsEtab, à la ligne : "
                    + Moteur.EntierNbLigLuesFicPatEtab.ToString() + Environment.NewLine + Environment.NewLine;
                messInfos += "Le processus d'importation des patients s'est interrompu." + Environment.NewLine + Environment.NewLine;
                messInfos += e.Message;

                MessageBox.Show(messInfos, "ISatisfaction - FicPatientsEtab", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            finally
            {
                // This runs after either return, so both files are closed whether the import
                // succeeded or not.
                if (sr != null) sr.Close();
                if (sw != null) sw.Close();
            }
        }

        //---------------------------------------------
        /// <summary>
        /// Ecrire le log et le log d'erreur
        /// </summary>
        //---------------------------------------------
        public static bool EcrireLogEtErrImport()
        {
            StreamWriter
                sw = null,
                sw1 = null;

            // Reads the counters and ErrImport left in Moteur, so the report describes the most
            // recent call to LireFicPatEtab.
            try
            {
                //--------
                // Ecriture du résultat du traitement des patients
                sw = new StreamWriter(Moteur.FicPatientsEtabImportLog, false, System.Text.Encoding.Default);

                // Date du traitement
                DateTime dateAJourLog = DateTime.Now;
                // Day and month names come from the current culture.
                string longDate = "dddd dd MMMM yyyy, HH:mm:ss";
                string ChaineDateAJourLog = dateAJourLog.ToString(longDate);

                sw.WriteLine("{0}", "Rapport de traitement au " + ChaineDateAJourLog + Environment.NewLine);
                sw.WriteLine("{0}", "Fichier à traiter : " + Moteur.FicPatientsEtab);
                sw.WriteLine("{0}", "Le nombre de lignes lues est : " + Moteur.EntierNbLigLuesFicPatEtab);
                sw.WriteLine("{0}", "Le nombre de patients importés avec succès est : " + Moteur.EntierNbPatImportes);
                // Errors are derived as lines read minus patients imported, so blank lines count
                // as errors too. For example, 120 lines read with 115 imported reports 5.
                sw.WriteLine("{0}", "Le nombre de patients en erreur est : " + (Moteur.EntierNbLigLuesFicPatEtab  - Moteur.EntierNbPatImportes));
                sw.WriteLine("{0}", Environment.NewLine + "Détails des erreurs dans le fichier suivant : " + Moteur.FicPatientsEtabImportErr);

                //--- Ecrire le log d'erreur
                sw1 = new StreamWriter(Moteur.FicPatientsEtabImportErr, false, System.Text.Encoding.Default);
                // Writes one line per entry, key then message, for example 7;Aucun caractere sur
                // la ligne for a blank seventh line.
                foreach(KeyValuePair<int, string> val in Moteur.ErrImport)
                {
                     sw1.WriteLine(val.Key + ";" + val.Value);
                }
                return true;
            }

            catch (System.Exception excpt)
            {
                string _sMsg;

                _sMsg = "Une erreur s'est produite lors de l'enregistrement des résultats du traitement des patients." + Environment.NewLine + 
                    " | " + excpt.Message;
                MessageBox.Show(_sMsg, "ISatisfaction - FicPatientsEtabImportLog", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            finally
            {
                // The report file is closed even when opening the error file fails after the
                // summary was written.
                if (sw != null) sw.Close();
                if (sw1 != null) sw1.Close();
            }
        }

    }
}
