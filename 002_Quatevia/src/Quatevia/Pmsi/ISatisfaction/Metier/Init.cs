/*
 * Prepares the application at startup. InitialiserRepTravailSvg resolves the work folder from an
 * ini file and sets the application ini path. InitialiserMoteur, which reads that path through
 * LireParametrage, then chains its steps in order: read settings, reset counters in Moteur, create
 * or empty the work folders, build file paths, create the SQLite base when missing, and fill the
 * period labels. Each step returns false on failure, and InitialiserMoteur stops at the first
 * false.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Quatevia.Pmsi.Commun.Ini;
using Quatevia.Pmsi.ISatisfaction.Donnees;

namespace Quatevia.Pmsi.ISatisfaction.Metier
{
    public class Init
    {
        /// <summary>
        /// Calling this again empties the work folders again, since InitialiserReperoires clears
        /// them whenever they already exist.
        /// </summary>
        public static bool InitialiserMoteur()
        {
            IniFile appliIni = new IniFile(Moteur.FichierIniISatisfaction);
            
            // Chargement et instanciation de la version
            VersionningAppli.ChargerConfig();

            // LireParametrage shows its own box before returning false, so a failed read shows two
            // warnings in a row.
            if (!LireParametrage())
            {
                var messageErreur = "Problème rencontré lors de la lecture du fichier ini.";
                MessageBox.Show(messageErreur, @"ISatisfaction", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            // Resets the per-run state held in Moteur; BoolPresenceMotDePasse stays false until
            // DatabasePasswordChecker reads a non-empty password.
            Moteur.BoolAfficheAideRapide = false;
            Moteur.EntierNbLigLuesFicPatEtab = 0;
            Moteur.EntierNbPatImportes = 0;
            Moteur.BoolImportOK = false;
            Moteur.BoolPresenceMotDePasse = false;
            Moteur.EntierNbPatExportes = 0;
            Moteur.Annee = "2014";
            Moteur.BoolExport = false;

            // The folders are created or emptied before the paths inside them are built;
            // InitialiserFichiers only joins strings and cannot fail.
            if (!InitialiserReperoires())
            {
                return false;
            }
            if (!InitialiserFichiers())
            {
                return false;
            }

            // The base path is recomputed from the current work folder, so the existence check
            // below follows Rep.RepTravail.
            paramSQLite.RepTravail = Rep.RepTravail;
            String fichierSQLite = paramSQLite.RecalculeCheminBase();

            // Rep.Sys and Rep.Bd are only created, never emptied, unlike the folders handled in
            // InitialiserReperoires.
            if (!Directory.Exists(Rep.Sys))
            {
                Directory.CreateDirectory(Rep.Sys);
            }
            if (!Directory.Exists(Rep.Bd))
            {
                Directory.CreateDirectory(Rep.Bd);
            }
            
            // Si le fichier SQLite n'existe pas, on le crée
            if (!File.Exists(fichierSQLite))
            {
                // An existing base file is kept as is; only a missing file leads to creation.
                if (!GestionBase.CreationBase())
                {
                    return false;
                }
            }

            // On recupere la periode en cours
            if (!GestionPeriodes.PeriodeEnCours())
            {
                // No current period: the labels take the plain colour keys and startup still
                // returns false, after the labels are filled.
                Moteur.lblPeriode1.Text = Moteur.ChainesPeriodes[@"Rouge"].ToString();
                Moteur.lblPeriode2.Text = Moteur.ChainesPeriodes[@"Orange"].ToString();
                Moteur.lblPeriode3.Text = Moteur.ChainesPeriodes[@"Vert"].ToString();
                Moteur.lblPeriode4.Text = Moteur.ChainesPeriodes[@"Bleu"].ToString();
                return false;
            }

            // A current period exists: the same four labels take the PeriodeEnCours_ variants of
            // the colour keys.
            Moteur.lblPeriode1.Text = Moteur.ChainesPeriodes[@"PeriodeEnCours_Rouge"].ToString();
            Moteur.lblPeriode2.Text = Moteur.ChainesPeriodes[@"PeriodeEnCours_Orange"].ToString();
            Moteur.lblPeriode3.Text = Moteur.ChainesPeriodes[@"PeriodeEnCours_Vert"].ToString();
            Moteur.lblPeriode4.Text = Moteur.ChainesPeriodes[@"PeriodeEnCours_Bleu"].ToString();
            
            return true;
        }

        /// <summary>
        /// Créé les répertoires de travail s'ils n'existent pas et supprime tous les fichiers dans chaque répertoire de
        /// travail
        /// </summary>
        /// <returns>bool</returns>
        private static bool InitialiserReperoires()
        {
            // Wks, Log, SauvIn, SauvOut and Exporter are each created when missing or emptied
            // through Dossier.SupprimeFichiers when present. Sauvegarde is only created, so its
            // content is kept. The first exception skips every later folder and goes to the catch.
            try
            {
                if (!Directory.Exists(Rep.Wks))
                {
                    Directory.CreateDirectory(Rep.Wks);
                }
                else
                {
                    Quatevia.Pmsi.Utils.Dossier.SupprimeFichiers(Rep.Wks);
                }
                if (!Directory.Exists(Rep.Log))
                {
                    Directory.CreateDirectory(Rep.Log);
                }
                else
                {
                    Quatevia.Pmsi.Utils.Dossier.SupprimeFichiers(Rep.Log);
                }
                if (!Directory.Exists(Rep.SauvIn))
                {
                    Directory.CreateDirectory(Rep.SauvIn);
                }
                else
                {
                    Quatevia.Pmsi.Utils.Dossier.SupprimeFichiers(Rep.SauvIn);
                }
                if (!Directory.Exists(Rep.SauvOut))
                {
                    Directory.CreateDirectory(Rep.SauvOut);
                }
                else
                {
                    Quatevia.Pmsi.Utils.Dossier.SupprimeFichiers(Rep.SauvOut);
                }

                if (!Directory.Exists(Rep.Exporter))
                {
                    Directory.CreateDirectory(Rep.Exporter);
                }
                else
                {
                    Quatevia.Pmsi.Utils.Dossier.SupprimeFichiers(Rep.Exporter);
                }

                if (!Directory.Exists(Rep.Sauvegarde))
                {
                    Directory.CreateDirectory(Rep.Sauvegarde);
                }

                return true;
            }
            catch (Exception ex)
            {
                String msgErreur = "Problème rencontré lors de la création des répertoires du programme." ;
                msgErreur += "On remarque la présence de fichiers verrouillés.";
                // The resulting text is the two sentences, a line break, then "Erreur : " followed
                // by ex.Message.
                var messageErreur = string.Format(msgErreur + "{0}Erreur : {1}", Environment.NewLine, ex.Message);
                MessageBox.Show(messageErreur, @"ISatisfaction", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
        }

        /// <summary>
        /// Initialisation des chemins des fichiers obligatoires
        /// </summary>
        /// <returns></returns>
        private static bool InitialiserFichiers()
        {
            // Paths are joined with a literal backslash; for example a Rep.Wks of C:\W and a name
            // of f.txt give C:\W\f.txt.
            Moteur.FicGuideUtilisation = Rep.Doc + @"\" + Moteur.GuideUtilisation;
            Moteur.FicPatientsEtabFiltre = Rep.Wks + @"\" + Moteur.NamePatientsEtabFiltre;
            Moteur.FicPatientsEtabLog = Rep.Log + @"\" + Moteur.LogPatientsEtab;
            Moteur.FicSignatureVersionLogicielExport = Rep.SauvOut + @"\"
                + Moteur.NameSignatureVersionLogicielExport;
            
            // Always returns true, so this step never stops InitialiserMoteur.
            return true;
        }

        /// <summary>
        /// Lecture du fichier de configuration .ini
        /// </summary>
        /// <returns></returns>
        public static bool LireParametrage()
        {
            /* Lecture du fichier ini d'iSatisfaction */
            try
            {
                // Needs Moteur.FichierIniISatisfaction to be set beforehand, which
                // InitialiserRepTravailSvg does.
                IniFile appliIni = new IniFile(Moteur.FichierIniISatisfaction);

                // Only one setting is read here, the nofiness key of section general, into
                // ChaineNoFiness.
                Moteur.ChaineNoFiness = appliIni.Lit(@"general", @"nofiness");
                return true;
            }
            catch (Exception ex)
            {
                String msgErreur = "Impossible de lire le paramétrage dans le fichier ini.";
                msgErreur += " Le fichier est peut-être verrouillé.";
                msgErreur = msgErreur + System.Environment.NewLine + System.Environment.NewLine + ex.Message;

                MessageBox.Show(msgErreur, @"ISatisfaction", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
        }

        /// <summary>
        /// Must run before InitialiserMoteur and LireParametrage, since it sets the Rep folders and
        /// the FichierIniISatisfaction path they read.
        /// </summary>
        public static bool InitialiserRepTravailSvg()
        {
            try
            {
                // Fic.allUsers takes priority: when it exists, Fic.user is not read at all.
                if (File.Exists(Fic.allUsers))
                {
                    String Rt = String.Empty;
                    String sRep = String.Empty;
                    /* Obtention du Rep système automatiquement créé lors de l'installation */
                    Rt = GestionIni.Appli.Lit(Fic.allUsers, @"Workspace", @"RepTravail");
                    sRep = GestionIni.Appli.Lit(Fic.allUsers, @"Workspace", @"SousRepertoire");
                    // An empty SousRepertoire selects the one-argument overload; otherwise the
                    // sub-folder is passed along with RepTravail.
                    if (sRep == String.Empty)
                    {
                        Rep.RecalculeRepertoire(Rt); /* on prend le Workspace par défaut */
                    }
                    else
                    {
                        Rep.RecalculeRepertoire(Rt, sRep); /* on prend le Workspace imposé à l'installation */
                    }
                }
                else if (File.Exists(Fic.user))
                {
                    String Rt = String.Empty;
                    String sRep = String.Empty;
                    /* Obtention du Rep système automatiquement créé lors de l'installation */
                    Rt = GestionIni.Appli.Lit(Fic.user, @"Workspace", @"RepTravail");
                    sRep = GestionIni.Appli.Lit(Fic.user, @"Workspace", @"SousRepertoire");
                    if (sRep == String.Empty)
                    {
                        Rep.RecalculeRepertoire(Rt); /* on prend le Workspace par défaut */
                    }
                    else
                    {
                        Rep.RecalculeRepertoire(Rt, sRep); /* on prend le Workspace imposé à l'installation */
                    }
                }
                else
                {
                    // Neither ini exists, so the parameterless overload gives the default work
                    // folder.
                    Rep.RecalculeRepertoire(); ; /* on prend le Workspace par défaut */
                }

                // Created even when the value came from an ini, so later steps can build paths
                // under it.
                if (!Directory.Exists(Rep.RepTravail)) // si le rep de travail n'existe pas on le crée
                {
                    Directory.CreateDirectory(Rep.RepTravail);
                }

                // The ini path always lies directly inside the resolved work folder.
                Moteur.FichierIniISatisfaction = Rep.RepTravail + @"\" + Moteur.NameFichierIni;
                if (!File.Exists(Moteur.FichierIniISatisfaction)) //si le fichier ini n'existe pas on le crée
                {
                    // A StreamWriter with append set to false creates an empty file; closing it at
                    // once leaves a zero-length ini for later reads.
                    var fileStream = new StreamWriter(Moteur.FichierIniISatisfaction, false, Encoding.Default);
                    fileStream.Close();
                }

                return true;
            }
            catch (Exception ex)
            {
                String msgErreur;

                // Any failure in resolving, creating the folder or creating the ini ends here with
                // the exception message added after two line breaks.
                msgErreur = "problème rencontré lors de l'initialisation du répertoire de travail." ;
                msgErreur += " Le répertoire est peut-être inaccessible.";
                msgErreur = msgErreur + System.Environment.NewLine + System.Environment.NewLine + ex.Message;

                MessageBox.Show(msgErreur, @"ISatisfaction", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
        }
    }
}
