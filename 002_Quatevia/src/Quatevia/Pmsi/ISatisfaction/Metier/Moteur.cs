using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.IO.Compression;
using System.Windows.Forms;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;


using Quatevia.Pmsi.Utils;

using Quatevia.Pmsi.ISatisfaction.Metier;
using Quatevia.Pmsi.ISatisfaction.Donnees;
using Quatevia.Pmsi.ISatisfaction.Metier.ImportFicPatEtab;




namespace Quatevia.Pmsi.ISatisfaction.Metier
{
    /// <summary>
    /// Holds the whole application state in static members shared by the process, together with the
    /// import, export and password actions that read and update it.
    /// </summary>
    public class Moteur
    {
        #region Variables privées
        #region Noms des fichiers utilisés
        private static string _annee;
        private static string _numTirage;
        private static string _fichierConfigISatisfaction;
        private static string _fichierIniISatisfaction;
        // Guide d'utilisation du soft
        private static string _ficGuideUtilisation = string.Empty;
        #endregion

        #region Autres paramètres
        // indique s'il faut renseigner un mot de passe pour accèder au soft
        private static bool _boolPresenceMotDePasse;
        private static bool _boolAfficheAideRapide;
        private static bool _boolListeFINESS;
        private static bool _boolReinitBase;
        // Indique si le bouton d'export peut être actif (donc si un export peut être généré)
        private static bool _boolExportPossible;
        private static bool _boolExport;
        // Signifie qu'en cours d'exécution, on a bien réalisé un import du fichier FicPatientsEtab
        private static bool _boolImportOK;
        // Chaîne du nombre FINESS en cours d'utilisation
        private static string _chaineNoFiness;

        private static string _chaineRacineNomFichier;
        #endregion

        #region Gestion des périodes
        // Chaîne du numéro de période sélectionné
        private static string _chaineNumPeriode;

        private static Hashtable _chainesPeriodesConfig;
        private static Hashtable _chainesPeriodes;

        // Chaînes de la date de début et de la date de fin de la période sélectionnée
        private static string _datePeriodeDebut;
        private static string _datePeriodeFin;

        #endregion 

        #region Chemins de fichiers relatifs aux fichiers patients
        // Chemin du fichier FicPatientsEtab
        private static string _ficPatientsEtab;

        // Chemin du fichier FicPatientsEtab où les patients en erreur ont été supprimés
        private static string _ficPatientsEtabFiltre;

        // Chemin du fichier de log
        private static string _ficPatientsEtabLog;

        // Chemin du fichier de log d'import
        private static string _ficPatientsEtabImportLog;

        // Chemin du fichier d'erreurs d'import
        private static string _ficPatientsEtabImportErr;
        #endregion

        #region Chemins de fichiers relatifs aux fichiers SQLite InstSondage
        // Dossier du fichier SQLite où seront exportés les patients
        private static string _dossFicInstitut;

        // Fichier SQLite où seront exportés les patients
        private static string _ficPatientsInstSondage;

        // Fichier SQLite où seront exportés les patients au format strict
        // Attention cette exigence de format strict ne porte que sur les patients d'un établissement et non sur ceux d'une institution
        private static string _ficPatientsInstSondageFmtStrict;

        // Fichier du n° de version du logiciel en cours ayant servi à l'export
        private static string _ficSignatureVersionLogicielExport;
        #endregion

        #region Chaînes d'informations affichées à l'utilisateur
        // Chaîne de version
        private static string _chaineVersion;
        // Chaîne de signature de l'application
        private static string _chaineSignatureApplication;
        // Chaîne du mot de passe
        private static string _chaineMotDePasse;
        #endregion

        #region Compteurs et listes
        private static int _entierLgMaxLigPatEtab;
        private static int _entierNumPeriode;
        private static int _entierNbLigLuesFicPatEtab;
        private static int _entierNbPatImportes;
        private static Dictionary<int, string> _errImport;
        private static int _entierNbPatExportables;
        private static int _entierNbPatExportes;
        private static int _entierNbPatDernierExport;
        private static int _entierNbPatAexporter;
        private static int _entierNbPatMaxParametres;
        private static int _entierNbPatFicExport;
        private static Hashtable _colIppTransmis;
        private static List<FormatFicPatEtab> _listPatientsAImporter;
        private static List<int> _listPatientsAExporter;
        private static Hashtable _finessISatis;
        #endregion
        #endregion

        #region Noms des fichiers de travail
        /// <summary>
        /// These names are fixed when the class is first used. Constants.App is read only once.
        /// </summary>
        public static readonly string GuideUtilisation = Constants.App.nomManuelUtilisation;
        public static readonly string NamePatientsEtabFiltre = "PatientsEtabFiltre.txt";
        public static readonly string LogPatientsEtab = "PatientsEtab.log";
        public static readonly string NameSignatureVersionLogicielExport = "SignatureVersionLogicielExport.txt";
        public static readonly string NameFichierIni = Constants.App.nomFichierIni;
        #endregion

        #region Labels des périodes
        /// <summary>
        /// The four period labels are static and stay null until assigned.
        /// </summary>
        public static Label lblPeriode1;
        public static Label lblPeriode2;
        public static Label lblPeriode3;
        public static Label lblPeriode4;
        #endregion

        #region Accesseurs des variables
        public static string Annee
        {
            get { return _annee; }
            set { _annee = value; }
        }
        public static string NumTirage
        {
            get { return _numTirage; }
            set { _numTirage = value; }
        }
        public static string FichierConfigISatisfaction
        {
            get { return _fichierConfigISatisfaction; }
            set { _fichierConfigISatisfaction = value; }
        }
        public static string FichierIniISatisfaction
        {
            get { return _fichierIniISatisfaction; }
            set { _fichierIniISatisfaction = value; }
        }
        public static string FicGuideUtilisation
        {
            get { return _ficGuideUtilisation; }
            set { _ficGuideUtilisation = value; }
        }
        public static bool BoolPresenceMotDePasse
        {
            get { return _boolPresenceMotDePasse; }
            set { _boolPresenceMotDePasse = value; }
        }
        public static bool BoolAfficheAideRapide
        {
            get { return _boolAfficheAideRapide; }
            set { _boolAfficheAideRapide = value; }
        }
        public static bool BoolListeFINESS
        {
            get { return _boolListeFINESS; }
            set { _boolListeFINESS = value; }
        }
        public static bool BoolReinitBase
        {
            get { return _boolReinitBase; }
            set { _boolReinitBase = value; }
        }
        public static bool BoolExportPossible
        {
            get { return _boolExportPossible; }
            set { _boolExportPossible = value; }
        }
        public static bool BoolExport
        {
            get { return _boolExport; }
            set { _boolExport = value; }
        }
        public static bool BoolImportOK
        {
            get { return _boolImportOK; }
            set { _boolImportOK = value; }
        }
        public static string ChaineNoFiness
        {
            get { return _chaineNoFiness; }
            set { _chaineNoFiness = value; }
        }
        public static string ChaineRacineNomFichier
        {
            get { return _chaineRacineNomFichier; }
            set { _chaineRacineNomFichier = value; }
        }
        public static string ChaineNumPeriode
        {
            get { return _chaineNumPeriode; }
            set { _chaineNumPeriode = value; }
        }
        public static Hashtable ChainesPeriodesConfig
        {
            get { return _chainesPeriodesConfig; }
            set { _chainesPeriodesConfig = value; }
        }
        public static Hashtable ChainesPeriodes
        {
            get { return _chainesPeriodes; }
            set { _chainesPeriodes = value; }
        }
        public static string DatePeriodeDebut
        {
            get { return _datePeriodeDebut; }
            set { _datePeriodeDebut = value; }
        }
        public static string DatePeriodeFin
        {
            get { return _datePeriodeFin; }
            set { _datePeriodeFin = value; }
        }
        public static string FicPatientsEtab
        {
            get { return _ficPatientsEtab; }
            set { _ficPatientsEtab = value; }
        }
        public static string FicPatientsEtabFiltre
        {
            get { return _ficPatientsEtabFiltre; }
            set { _ficPatientsEtabFiltre = value; }
        }
        public static string FicPatientsEtabLog
        {
            get { return _ficPatientsEtabLog; }
            set { _ficPatientsEtabLog = value; }
        }
        public static string FicPatientsEtabImportLog
        {
            get { return _ficPatientsEtabImportLog; }
            set { _ficPatientsEtabImportLog = value; }
        }
        public static string FicPatientsEtabImportErr
        {
            get { return _ficPatientsEtabImportErr; }
            set { _ficPatientsEtabImportErr = value; }
        }
        public static string DossFicInstitut
        {
            get { return _dossFicInstitut; }
            set { _dossFicInstitut = value; }
        }
        public static string FicPatientsInstSondage
        {
            get { return _ficPatientsInstSondage; }
            set { _ficPatientsInstSondage = value; }
        }
        public static string FicPatientsInstSondageFmtStrict
        {
            get { return _ficPatientsInstSondageFmtStrict; }
            set { _ficPatientsInstSondageFmtStrict = value; }
        }
        public static string FicSignatureVersionLogicielExport
        {
            get { return _ficSignatureVersionLogicielExport; }
            set { _ficSignatureVersionLogicielExport = value; }
        }
        public static string ChaineVersion
        {
            get { return _chaineVersion; }
            set { _chaineVersion = value; }
        }
        public static string ChaineSignatureApplication
        {
            get { return _chaineSignatureApplication; }
            set { _chaineSignatureApplication = value; }
        }
        public static string ChaineMotDePasse
        {
            get { return _chaineMotDePasse; }
            set { _chaineMotDePasse = value; }
        }
        public static int EntierLgMaxLigPatEtab
        {
            get { return _entierLgMaxLigPatEtab; }
            set { _entierLgMaxLigPatEtab = value; }
        }
        public static int EntierNumPeriode
        {
            get { return _entierNumPeriode; }
            set { _entierNumPeriode = value; }
        }
        public static int EntierNbLigLuesFicPatEtab
        {
            get { return _entierNbLigLuesFicPatEtab; }
            set { _entierNbLigLuesFicPatEtab = value; }
        }
        public static int EntierNbPatImportes
        {
            get { return _entierNbPatImportes; }
            set { _entierNbPatImportes = value; }
        }
        public static Dictionary<int, string> ErrImport
        {
            get { return _errImport; }
            set { _errImport = value; }
        }
        public static int EntierNbPatExportables
        {
            get { return _entierNbPatExportables; }
            set { _entierNbPatExportables = value; }
        }
        public static int EntierNbPatExportes
        {
            get { return _entierNbPatExportes; }
            set { _entierNbPatExportes = value; }
        }
        public static int EntierNbPatDernierExport
        {
            get { return _entierNbPatDernierExport; }
            set { _entierNbPatDernierExport = value; }
        }
        public static int EntierNbPatAexporter
        {
            get { return _entierNbPatAexporter; }
            set { _entierNbPatAexporter = value; }
        }
        public static int EntierNbPatMaxParametres
        {
            get { return _entierNbPatMaxParametres; }
            set { _entierNbPatMaxParametres = value; }
        }
        public static int EntierNbPatFicExport
        {
            get { return _entierNbPatFicExport; }
            set { _entierNbPatFicExport = value; }
        }
        public static Hashtable ColIppTransmis
        {
            get { return _colIppTransmis; }
            set { _colIppTransmis = value; }
        }
        public static List<FormatFicPatEtab> ListPatientsAImporter
        {
            get { return _listPatientsAImporter; }
            set { _listPatientsAImporter = value; }
        }
        // Liste des patients à exporter
        public static List<int> ListPatientsAExporter
        {
            get { return _listPatientsAExporter; }
            set { _listPatientsAExporter = value; }
        }
        public static Hashtable FinessISatis
        {
            get { return _finessISatis; }
            set { _finessISatis = value; }
        }

        #endregion

        #region Initialisation générale du soft
        /// <summary>
        /// Always returns true.
        /// </summary>
        public static bool InitAppli()
        {
            return true;
        }
        #endregion

        #region Action d'import du fichier des patients de l'établissement
        public static bool ImporterFicPatEtab()
        {
            // The import is refused while BoolExportPossible is false, before any input check and
            // before any file is touched.
            if (!BoolExportPossible)
            {
                return false;
            }
            if (!Routines.VerifSaisieImportFicEtab())
            {
                // Cela peut arriver si l'utilisateur a directement tapé Enter dans le champ de numéro FINESS
                // Il y a eu perte du focus et ce cas de figue n'avait pas encore été traité
                string MsgErr = "Le fichier ne peut être traité sans cette donnée.";
                MessageBox.Show(MsgErr, "Alerte sur saisie du n° FINESS", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            // Avant de lancer l'import du fichier patients, on revérifie le n° FINESS saisi
            // Mais cette fois-ci on compare aussi au n°FINESS du fichier
            if (!ControlFINESS())
            {
                return false;
            }


            // Builds the shared stem for the import log, error and backup names. For example,
            // FINESS 123456789 and tirage 2 give "123456789_2_FichierPatientsEtabChiffre", and the
            // log becomes Rep.Log + "\123456789_2_FichierPatientsEtabChiffre.LOG".
            ChaineRacineNomFichier = ChaineNoFiness + "_" + NumTirage + "_FichierPatientsEtabChiffre";
            FicPatientsEtabImportLog = Rep.Log + @"\" + ChaineRacineNomFichier + ".LOG";
            FicPatientsEtabImportErr = Rep.Log + @"\" + ChaineRacineNomFichier + ".ERR";


            // On copie la base locale vers le dossier de sauvegarde de données en .BAK
            string Destination = Rep.SauvIn + @"\" + ChaineRacineNomFichier + ".BAK";
            if (File.Exists(Destination))
            {
                File.Delete(Destination);
            }
            File.Copy(paramSQLite.baseSQLite, Destination);

            // From here on the local base has been changed. A false return from a later step
            // leaves the base as those earlier steps left it, with only the .BAK as a copy of the
            // prior state.
            if (!GestionBase.SupprimerPatientsNonTransmis())
            {
                return false;
            }

            // Charge la liste des identifiants de patients à conserver
            if (!SatisfactionDataAccess.SatisfactionRepository.LoadTransmittedIpp())
            {
                return false;
            }

            // On commence par lire uniquement le fichier patient pour obtenir la première période
            if (ChaineNumPeriode != string.Empty)
            {
                if (!FicPatEtab.LireFicPatEtab())
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

            if (!SatisfactionDataAccess.SatisfactionRepository.SaveImportedPatients())
            {
                return false;
            }

            if (!SatisfactionDataAccess.SatisfactionRepository.FlagOverlappingStays())
            {
                return false;
            }

            if (!SatisfactionDataAccess.SatisfactionRepository.LoadImportedPatientCount())
            {
                return false;
            }

            if (!FicPatEtab.EcrireLogEtErrImport())
            {
                return false;
            }
            // BoolImportOK is set only when every step above has succeeded. It is never reset to
            // false in this method.
            BoolImportOK = true;

            return true;
        }
        #endregion

        #region Contrôle du n°FINESS de l'établissement par recherche dans une liste

        /// <summary>
        /// Checks that ChaineNoFiness is a key of the FINESS list, loading the list on first use.
        /// Returns false and warns the user when it is not.
        /// </summary>
        public static bool ControlFINESS()
        {
            // On sauvegarde le fichier de la liste des n° FINESS dans le dossier local de travail avant de l'exploiter
            if (!BoolListeFINESS)
            {
                // The copy overwrites any earlier zip left in the work folder.
                File.Copy(Rep.Demarrage + "ListeNumFiness.zip", Rep.Wks + @"\ListeNumFiness.zip", true);

                // On extrait le fichier texte compressé vers le dossier local de travail
                Encryption.FileCipher.DecryptBackupFiles();

                FinessISatis = new Hashtable();
                // Encoding.Default is the system's default code page, so the list must be written
                // in that encoding.
                using (StreamReader LireFichier = new StreamReader(Rep.Wks + @"\ListeNumFiness.txt", Encoding.Default))
                {
                    String TexteLu;
                    int Numligne = 0;
                    int LgSt;
                    string CleUsuelle;
                    while ((TexteLu = LireFichier.ReadLine()) != null)
                    {
                        Numligne = Numligne + 1;
                        // LgSt is 9, the length of the pattern string.
                        LgSt = "000000000".Length;
                        // Every line of the list must be at least nine characters long, or
                        // Substring throws. The key is the first nine characters, taken as they
                        // stand, with no trimming.
                        CleUsuelle = TexteLu.Substring(0, LgSt);
                        // When a FINESS appears more than once, the first occurrence wins. The
                        // stored value is its 1-based line number, so a key found on the third
                        // line maps to 3.
                        if (!FinessISatis.ContainsKey(CleUsuelle))
                        {
                            FinessISatis.Add(CleUsuelle, Numligne);
                        }
                    }
                    //Le fermeture du stream est effectuée par le using
                }
                // On vérifie que le N° FINESS de la structure est bien répertorié
                File.Delete(Rep.Wks + @"\ListeNumFiness.txt");
                BoolListeFINESS = true;
            }
            // The lookup compares ChaineNoFiness exactly with the nine-character keys. A number
            // typed with spaces or a different length never matches.
            if (!FinessISatis.ContainsKey(ChaineNoFiness))
            {
                String Txt = "Le n°FINESS que vous avez saisi : " + ChaineNoFiness + " ne fait pas partie des établissements qui participent à la campagne de mesure des satisfactions.";
                Txt = Txt + "\nSi vous avez déjà réalisé des imports de fichiers patients dans déroulement de cette campagne, retrouvez puis importez votre fichier patients au lieu de réessayer de traiter votre fichier du jour.";
                MessageBox.Show(Txt, "Erreur de n°FINESS", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                return false;
            }
            return true;
        }

        #endregion

        #region Action de générer le fichier patients export des périodes en cours

        /// <summary>
        /// Runs the export as a fixed chain. The first step that returns false stops the chain.
        /// Nothing done by earlier steps is undone.
        /// </summary>
        public static bool GenererFicInstSondage()
        {
            // Reset first, so BoolExport is true only after a run that went through every step and
            // ended on period "4".
            BoolExport = false;

            // On recupère la période en cours
            if (!GestionPeriodes.PeriodeEnCours())
            {
                return false;
            }

            if (!ImportValidation.ImportPrerequisiteChecker.CheckImportPrerequisites())
            {
                return false;
            }

            if (!DatabasePassword.DatabasePasswordChecker.CheckDatabasePassword())
            {
                return false;
            }

            if (!SatisfactionExport.PatientExporter.ExportPatients())
            {
                return false;
            }

            if (!SurveyFileSigning.SurveyFileSigner.AppendSignatureToFile())
            {
                return false;
            }

            if (!PatientExport.PatientExporter.ExportPatientsToSqlite())
            {
                return false;
            }

            if (!FileCheck.StatusLogWriter.WriteSyncLog())
            {
                return false;
            }

            // The zip is made only after the SQLite export and the sync log have both succeeded.
            if (!FolderArchiving.FolderZipper.ZipFileWithPassword(FicPatientsInstSondage, DossFicInstitut))
            {
                return false;
            }

            // The period is changed only after the archive exists. MajPatientsExportes then runs
            // with the period values that ChangerPeriode leaves behind.
            if (!GestionPeriodes.ChangerPeriode())
            {
                return false;
            }

            if (!SatisfactionBackup.FinalCheckInstance.MajPatientsExportes())
            {
                return false;
            }

            // On vérifie si l'on vient de traiter la dernière période
            // Si ce n'est pas le cas, on met à jour le label à l'écran
            // Sinon on marque l'export de la dernière période comme fait
            if (ChaineNumPeriode != "4")
            {
                // On recalcule la période en cours puisque l'on a changé les ChaineNumPeriode et EntierNumPeriode
                GestionPeriodes.PeriodeEnCours();
            }
            else
            {
                // Après la dernière période, l'export est fait
                BoolExport = true;
            }

            // On gère les couleurs des n° de périodes pour la période en cours
            GestionPeriodes.GestionCouleursPeriodes();

            return true;
        }

        #endregion

        #region Action de renseigner le mot de passe en fin d'installation
        /// <summary>
        /// Writes the password row with NUM 1 and TYPE 'R'. Returns true on success. Any failure is
        /// shown to the user and returns false.
        /// </summary>
        public static bool RenseignerMotDePasse(string mdp)
        {
            SQLiteConnection cnnSqLite = null;
            SQLiteCommand cmdSqLite = null;
            // il y a un record unique de ce type dans la base
            try
            {
                string StrConSqlite = "Data Source=" + paramSQLite.baseSQLite + ";Version=3";
                cnnSqLite = new SQLiteConnection(StrConSqlite);
                cnnSqLite.Open();
                cmdSqLite = cnnSqLite.CreateCommand();
                // The value goes through a parameter, so quotes in the password are stored as
                // typed.
                cmdSqLite.CommandText = "INSERT INTO PARAMETRE ( NUM, TYPE, MOT_DE_PASSE) VALUES ( 1, 'R', @mdp)";
                // A null password is stored as an empty string.
                cmdSqLite.Parameters.AddWithValue("@mdp", mdp ?? string.Empty);
                cmdSqLite.ExecuteNonQuery();
                return true;
            }
            catch (Exception errstr)
            {
                // {0} appears twice, so a blank line separates "Erreur :" from the message.
                string MsgErr = string.Format("Erreur : {0}{0}{1}", Environment.NewLine, errstr.Message);
                MessageBox.Show(MsgErr, "Enregistrement du mot de passe !"
                    , MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            finally
            {
                // The command and connection may still be null if the failure came before they
                // were created.
                if (cmdSqLite != null) cmdSqLite.Dispose();
                // The connection is closed only if Open succeeded.
                if (cnnSqLite != null && cnnSqLite.State == System.Data.ConnectionState.Open) cnnSqLite.Close();
            }
        }
        #endregion

    }
}
