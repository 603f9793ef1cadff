using System;
using System.Collections;
using System.Data;
using System.Data.SQLite;
using System.Windows.Forms;
using System.Globalization;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Xml.Serialization;
using Quatevia.Outils.ZipLib;
using Quatevia.Pmsi.Commun;
using Quatevia.Pmsi.ISatisfaction.Donnees;
using Quatevia.Pmsi.ISatisfaction.Metier;
using Quatevia.Pmsi.Utils;
using Quatevia.Pmsi.ISatisfaction.Metier.ImportFicPatEtab;

namespace SatisfactionDataAccess
{
    /// <summary>
    /// Each method opens its own connection on paramSQLite.connectionSQLite, shows any exception in
    /// a message box and reports it only through its bool result.
    /// </summary>
    class SatisfactionRepository
    {
        /// <summary>
        /// Méthode publique qui récupère tous les n°IPP dont les patients
        /// ont déjà transmis à Com'Pare un questionnaire
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool LoadTransmittedIpp()
        {

            SQLiteConnection conn = null;
            SQLiteCommand cmd = null;
            SQLiteDataReader sqlite_datareader = null;

            try
            {
                //Déclarations des variables
                string connectionString;

                //Création de la chaine de connexion
                connectionString = Strings.IppConnectionPrefix() + paramSQLite.connectionSQLite;
                conn = new SQLiteConnection(connectionString);

                //Ouverture de la connexion
                conn.Open();

                //Création de la commande SQL
                cmd = conn.CreateCommand();
                // The table is replaced before the query runs, so after a failure it holds only
                // the rows read so far.
                Moteur.ColIppTransmis = null;
                Moteur.ColIppTransmis = new Hashtable();

                //Recherche de la liste des n°Iipp déjà envoyés alors qu'ils sont encore listés dans le fichier 
                //d'import patient/responsable
                cmd.CommandText = Strings.IppTransmittedQuery();
                // Column 0 is the key and column 1 the value. Hashtable.Add throws on a repeated
                // key, so a duplicate in column 0 ends the load with false.
                sqlite_datareader = cmd.ExecuteReader();

                //On boucle sur la récupération des rows et on les affecter dans la table de hashage
                while (sqlite_datareader.Read())
                {
                    //On ajoute le n° IPP à la table de hashag
                    Moteur.ColIppTransmis.Add(sqlite_datareader[0], sqlite_datareader[1]);
                }
                return true;
            }
            catch (Exception ex)
            {
                //On construit le message d'erreur et on affiche dans une frmAlerte
                string msg = Strings.IppErrorMessage();
                msg = msg + Strings.IppErrorDetail();
                msg = msg + Environment.NewLine + Environment.NewLine + ex.Message;

                MessageBox.Show(msg, Strings.IppErrorTitle(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            finally
            {
                //on referme le dataReader
                if (sqlite_datareader != null)
                    sqlite_datareader.Close();

                if (cmd != null)
                    cmd.Dispose();

                //on referme la connexion
                if (conn != null)
                    conn.Close();

                //Si la connexion n'est pas déjà fermée, on le referme.
                if (conn != null && conn.State == ConnectionState.Open)
                    conn.Close();
            }
        }

        /// <summary>
        /// Méthode publique permettant d'importer les patients en BDD
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool SaveImportedPatients()
        {
            SQLiteConnection conn = null;
            SQLiteCommand cmd = null;
            try
            {
                //Déclarations des variables
                string connectionString;

                //Création de la chaine de connexion
                connectionString = Strings.ImportConnectionPrefix() + paramSQLite.connectionSQLite;
                conn = new SQLiteConnection(connectionString);

                //Ouverture de la connexion
                conn.Open();
                // Every insert runs in one transaction. An exception before Commit leaves it
                // uncommitted, and disposing it rolls back, so either all patients are stored or
                // none.
                using (SQLiteTransaction trans = conn.BeginTransaction())
                {
                    using (cmd = conn.CreateCommand())
                    {
                        //On créé les param de type SQLiteParameter
                        SQLiteParameter pValeurFixe1 = new SQLiteParameter();
                        SQLiteParameter pValeurFixe2 = new SQLiteParameter();
                        SQLiteParameter pNoFiness = new SQLiteParameter();
                        SQLiteParameter pRaisonSociale = new SQLiteParameter();
                        SQLiteParameter pCivilite = new SQLiteParameter();
                        SQLiteParameter pNomUsagePatient = new SQLiteParameter();
                        SQLiteParameter pNomNaissancePatient = new SQLiteParameter();
                        SQLiteParameter pPrenomPatient = new SQLiteParameter();
                        SQLiteParameter pDateNaissance = new SQLiteParameter();
                        SQLiteParameter pSexePatient = new SQLiteParameter();
                        SQLiteParameter pNomUsageResponsable = new SQLiteParameter();
                        SQLiteParameter pNomNaissanceResponsable = new SQLiteParameter();
                        SQLiteParameter pPrenomResponsable = new SQLiteParameter();
                        SQLiteParameter pNumTelFixe = new SQLiteParameter();
                        SQLiteParameter pNumTelPort = new SQLiteParameter();
                        SQLiteParameter pAdresse1 = new SQLiteParameter();
                        SQLiteParameter pAdresse2 = new SQLiteParameter();
                        SQLiteParameter pCodePostal = new SQLiteParameter();
                        SQLiteParameter pVille = new SQLiteParameter();
                        SQLiteParameter pNoRecueil = new SQLiteParameter();
                        SQLiteParameter pNoIPP = new SQLiteParameter();
                        SQLiteParameter pDateEntree = new SQLiteParameter();
                        SQLiteParameter pDateSortie = new SQLiteParameter();
                        SQLiteParameter pModeSortie = new SQLiteParameter();
                        SQLiteParameter pDernUF = new SQLiteParameter();
                        SQLiteParameter pLigneFicImport = new SQLiteParameter();

                        //On écrit la requête SQL avec les param
                        cmd.CommandText = Strings.ImportInsertPart1()
                                        + Strings.ImportInsertPart2()
                                        + Strings.ImportInsertPart3()
                                        + Strings.ImportInsertPart4()
                                        + Strings.ImportInsertPart5();

                        //On ajoute les paramètres à la commande
                        cmd.Parameters.Add(pValeurFixe1);
                        // These parameters have no names, so they bind by position: the order of
                        // these Add calls must match the placeholder order in the insert text.
                        cmd.Parameters.Add(pValeurFixe2);
                        cmd.Parameters.Add(pNoFiness);
                        cmd.Parameters.Add(pRaisonSociale);
                        cmd.Parameters.Add(pCivilite);
                        cmd.Parameters.Add(pNomUsagePatient);
                        cmd.Parameters.Add(pNomNaissancePatient);
                        cmd.Parameters.Add(pPrenomPatient);
                        cmd.Parameters.Add(pDateNaissance);
                        cmd.Parameters.Add(pSexePatient);
                        cmd.Parameters.Add(pNomUsageResponsable);
                        cmd.Parameters.Add(pNomNaissanceResponsable);
                        cmd.Parameters.Add(pPrenomResponsable);
                        cmd.Parameters.Add(pNumTelFixe);
                        cmd.Parameters.Add(pNumTelPort);
                        cmd.Parameters.Add(pAdresse1);
                        cmd.Parameters.Add(pAdresse2);
                        cmd.Parameters.Add(pCodePostal);
                        cmd.Parameters.Add(pVille);
                        cmd.Parameters.Add(pNoRecueil);
                        cmd.Parameters.Add(pNoIPP);
                        cmd.Parameters.Add(pDateEntree);
                        cmd.Parameters.Add(pDateSortie);
                        cmd.Parameters.Add(pModeSortie);
                        cmd.Parameters.Add(pDernUF);
                        cmd.Parameters.Add(pLigneFicImport);

                        //on boucle sur la liste des patients et on insert les patients un par un dans le table Patient
                        foreach (FormatFicPatEtab p in Moteur.ListPatientsAImporter)
                        {
                            // The same parameter objects are reused for every patient. Only their
                            // values change, and the command text is set once before the loop.
                            pValeurFixe1.Value = Strings.ImportFixedValue1();
                            pValeurFixe2.Value = Strings.ImportFixedValue2();
                            pNoFiness.Value = p.noFiness;
                            pRaisonSociale.Value = p.raisonSociale;
                            pCivilite.Value = p.civilite;
                            pNomUsagePatient.Value = p.nomUsagePatient;
                            pNomNaissancePatient.Value = p.nomNaissancePatient;
                            pPrenomPatient.Value = p.prenomPatient;
                            pDateNaissance.Value = p.dateNaissance;
                            pSexePatient.Value = p.sexePatient;
                            pNomUsageResponsable.Value = p.NomUsageResponsable;
                            pNomNaissanceResponsable.Value = p.NomNaissanceResponsable;
                            pPrenomResponsable.Value = p.PrenomResponsable;
                            pNumTelFixe.Value = p.NumTelFixe;
                            pNumTelPort.Value = p.NumTelPort;
                            pAdresse1.Value = p.adresse1;
                            pAdresse2.Value = p.adresse2;
                            pCodePostal.Value = p.codePostal;
                            pVille.Value = p.ville;
                            pNoRecueil.Value = p.noAdminSej;
                            pNoIPP.Value = p.noIPP;
                            pDateEntree.Value = p.DateEntree;
                            pDateSortie.Value = p.DateSortie;
                            pModeSortie.Value = p.modeSortie;
                            pDernUF.Value = p.derniereUF;
                            pLigneFicImport.Value = p.noLigneFicImport;
                            cmd.ExecuteNonQuery();
                        }
                    }
                    // Reached only when every row was inserted. With an empty
                    // ListPatientsAImporter nothing is inserted and true is still returned.
                    trans.Commit();
                }
                return true;
            }
            catch (Exception ex)
            {
                //Sinon on affiche l'exception et on sort de la méthode
                string msg = Strings.ImportErrorMessage();
                msg = msg + Strings.ImportErrorDetail();
                msg = msg + Environment.NewLine + Environment.NewLine + ex.Message;

                MessageBox.Show(msg, Strings.ImportErrorTitle(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            finally
            {
                //on referme la commande
                if (cmd != null)
                    cmd.Dispose();

                //on referme la connexion
                if (conn != null)
                    conn.Close();

                //Si la connexion n'est pas déjà fermée, on le referme.
                if (conn != null && conn.State == ConnectionState.Open)
                    conn.Close();
            }
        }

        /// <summary>
        /// Méthode publique permettant de désactiver les doublons de patient en ne gardant que l'enregistrement le plus récent
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool FlagOverlappingStays()
        {

            SQLiteConnection conn = null;
            SQLiteCommand cmd = null;
            SQLiteDataReader sqlite_datareader = null;
            int cpt_enregimp = 0;
            bool isDernEvt = false;
            string cNoIPPRef = string.Empty;
            string cNoLigneFicImp = String.Empty;
            List<string> cLstNLFImp = new List<string>();
            string cDateEvtRef = String.Empty;
            string cFormatDate = "ddMMyyyy";
            CultureInfo dateProvider = CultureInfo.InvariantCulture;
            try
            {
                //Déclarations des variables
                string connectionString;

                //Création de la chaine de connexion
                connectionString = Strings.DedupConnectionPrefix() + paramSQLite.connectionSQLite;
                conn = new SQLiteConnection(connectionString);

                //Ouverture de la connexion
                conn.Open();

                //Création de la commande SQL
                cmd = conn.CreateCommand();

                //On récupère le nombre de lignes importées
                cmd.CommandText = Strings.DedupCountQuery();
                cpt_enregimp = Convert.ToInt32(cmd.ExecuteScalar().ToString());
                // With no imported rows the scan is skipped and nothing is deactivated.
                if (cpt_enregimp > 0)
                {
                    // Rows are read as column 0 import line, column 1 IPP and column 2 date in
                    // ddMMyyyy. Each row is compared only with the row before it, so the rows of
                    // one IPP must come one after another.
                    cmd.CommandText = Strings.DedupSelectQuery();

                    sqlite_datareader = cmd.ExecuteReader();
                    while (sqlite_datareader.Read())
                    {
                        // The first row of each IPP becomes the reference, holding the kept line
                        // and its date. Later rows of the same IPP are compared with it.
                        if (sqlite_datareader[1].ToString() == cNoIPPRef)
                        {
                            isDernEvt = true;
                        }
                        else
                        {
                            cNoLigneFicImp = sqlite_datareader[0].ToString();
                            cDateEvtRef = sqlite_datareader[2].ToString();
                        }

                        if (isDernEvt)
                        {
                            //si la date (ligne en cours) > dateRef alors la ligne de référence est éliminée
                            if (DateTime.ParseExact(sqlite_datareader[2].ToString(), cFormatDate, dateProvider) > DateTime.ParseExact(cDateEvtRef, cFormatDate, dateProvider))
                            {
                                cLstNLFImp.Add(cNoLigneFicImp);
                                cNoLigneFicImp = sqlite_datareader[0].ToString();
                                cDateEvtRef = sqlite_datareader[2].ToString();
                            }
                            else
                            {
                                cLstNLFImp.Add(sqlite_datareader[0].ToString());
                            }
                        }
                        cNoIPPRef = sqlite_datareader[1].ToString();
                        isDernEvt = false;
                    }
                }
                // Closed here so the same command can be given new text and run again below.
                if (sqlite_datareader != null)
                    sqlite_datareader.Close();
                if (cLstNLFImp.Count > 0)
                {
                    string lLinesToDeactiv = string.Empty;
                    int iNoParam = 0;
                    foreach (string cNoLFI in cLstNLFImp)
                    {
                        // Each line gets its own bound parameter. Three lines give
                        // "@ligne0,@ligne1,@ligne2" once the trailing comma is cut below.
                        string cNomParam = "@ligne" + iNoParam;
                        cmd.Parameters.Add(new SQLiteParameter(cNomParam, cNoLFI));
                        lLinesToDeactiv += cNomParam + ",";
                        iNoParam++;
                    }
                    // The list has at least one entry here, so there is always a trailing comma to
                    // remove.
                    lLinesToDeactiv = lLinesToDeactiv.Substring(0, lLinesToDeactiv.Length - 1);

                    // The same parameters stay on the command and serve both this query and the
                    // deactivation below.
                    cmd.CommandText = Strings.DedupLinesQueryStart() + lLinesToDeactiv + Strings.DedupLinesQueryEnd();

                    sqlite_datareader = cmd.ExecuteReader();

                    string err_libelle;
                    while (sqlite_datareader.Read())
                    {
                        // Column 0 must convert to an int. Otherwise the method stops with false
                        // before any line is deactivated.
                        int err_CleLigne = Convert.ToInt32(sqlite_datareader[0].ToString());

                        // A line seen for the first time gets the label. A line that already has
                        // an error gets the label appended, so earlier messages are kept.
                        if (!Moteur.ErrImport.ContainsKey(err_CleLigne))
                        {
                            Moteur.ErrImport.Add(Convert.ToInt32(sqlite_datareader[0].ToString()), Strings.DedupErrorLabel());
                        }
                        else
                        {
                            err_libelle = Moteur.ErrImport[err_CleLigne];
                            Moteur.ErrImport.Remove(err_CleLigne);
                            err_libelle += Strings.DedupErrorLabelAppend();
                            Moteur.ErrImport.Add(err_CleLigne, err_libelle);

                        }
                    }
                    if (sqlite_datareader != null)
                        sqlite_datareader.Close();

                    // On désactive les lignes concernées
                    cmd.CommandText = Strings.DedupDeactivateStart() + lLinesToDeactiv + Strings.DedupDeactivateEnd();
                    // The ErrImport entries are recorded before this runs, so they stay even if
                    // the deactivation fails.
                    cmd.ExecuteNonQuery();

                }
                return true;
            }
            catch (Exception ex)
            {
                //On construit le message d'erreur et on affiche dans une frmAlerte
                string msg = Strings.DedupErrorMessage();
                msg = msg + Strings.DedupErrorDetail();
                msg = msg + Environment.NewLine + Environment.NewLine + ex.Message;

                MessageBox.Show(msg, Strings.DedupErrorTitle(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            finally
            {
                //on referme le dataReader
                if (sqlite_datareader != null)
                    sqlite_datareader.Close();

                if (cmd != null)
                    cmd.Dispose();

                //on referme la connexion
                if (conn != null)
                    conn.Close();

                //Si la connexion n'est pas déjà fermée, on le referme.
                if (conn != null && conn.State == ConnectionState.Open)
                    conn.Close();
            }
        }

        /// <summary>
        /// Méthode publique permettant de compter le nombre de patients importés
        /// en étant certain que l'import s'est bien déroulé
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool LoadImportedPatientCount()
        {
            SQLiteConnection conn = null;
            SQLiteCommand cmd = null;
            try
            {
                //Déclarations des variables
                string connectionString;

                //Création de la chaine de connexion
                connectionString = Strings.CountConnectionPrefix() + paramSQLite.connectionSQLite;
                conn = new SQLiteConnection(connectionString);

                //Ouverture de la connexion
                conn.Open();

                //Création de la commande SQL
                cmd = conn.CreateCommand();
                // The count is stored only when the query succeeds. On failure
                // Moteur.EntierNbPatImportes keeps its previous value and false is returned.
                cmd.CommandText = Strings.CountQuery();

                //On récupère le nombre de lignes importées
                Moteur.EntierNbPatImportes = Convert.ToInt32(cmd.ExecuteScalar().ToString());
                return true;
            }
            catch (Exception ex)
            {
                //Sinon on affiche l'exception et on sort de la méthode
                string msg = Strings.CountErrorMessage();
                msg = msg + Strings.CountErrorDetail();
                msg = msg + Environment.NewLine + Environment.NewLine + ex.Message;

                MessageBox.Show(msg, Strings.CountErrorTitle(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            finally
            {
                if (cmd != null)
                    cmd.Dispose();

                //on referme la connexion
                if (conn != null)
                    conn.Close();

                //Si la connexion n'est pas déjà fermée, on le referme.
                if (conn != null && conn.State == ConnectionState.Open)
                    conn.Close();
            }
        }
    }
}
