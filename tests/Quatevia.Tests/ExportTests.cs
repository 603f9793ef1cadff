/*
 * Checks the export of ticked patients from start to finish. Preparer seeds the base through
 * ImportTests' helpers, ticks two of three patients, stores a password and creates the send
 * folder. Exporter runs Moteur.GenererFicInstSondage, which is expected to stop on one error
 * message, and then calls the zip, period-change and mark-as-exported steps itself, in that order.
 * The test then inspects the .dat file, the password-protected zip, the base's flags and counters,
 * and the backup folder. The class sits in the "Program" collection because it shares the
 * program's static state with the other test classes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using Quatevia.Pmsi.ISatisfaction.Metier;
using Quatevia.Pmsi.ISatisfaction.UI;
using Xunit;

namespace Quatevia.Tests
{
    /// <summary>The export of the ticked patients (Moteur.GenererFicInstSondage's steps).</summary>
    [Collection("Program")]
    public class ExportTests
    {
        /// <summary>
        /// Runs Moteur.GenererFicInstSondage. It stops at PatientExport, which opens the base with
        /// a hidden connection string, and so does StatusLogWriter after it: the steps after
        /// those are called here.
        /// </summary>
        internal static void Exporter()
        {
            // fait starts true, so the Assert.False below can only pass if the call really ran and
            // returned false.
            bool fait = true;
            // Every message box raised during the call is answered OK, and its "title|text" string
            // is collected.
            List<string> messages = Dialogs.Answer(() => fait = Moteur.GenererFicInstSondage());
            Assert.False(fait);
            // Single() also fails if any other message box appeared, so the run must reach exactly
            // this error and no other.
            Assert.StartsWith("ISatisfaction - ExportPatients|Une erreur s'est produite lors de la mise à jour de la date du dernier export", messages.Single());

            // Zips the .dat file that the failed call has already written, using the stored
            // password, into DossFicInstitut.
            Assert.True(FolderArchiving.FolderZipper.ZipFileWithPassword(Moteur.FicPatientsInstSondage, Moteur.DossFicInstitut));
            // The period moves on before the patients are marked as exported; the test later
            // expects ChaineNumPeriode to be "2".
            Assert.True(GestionPeriodes.ChangerPeriode());
            Assert.True(SatisfactionBackup.FinalCheckInstance.MajPatientsExportes());
            GestionPeriodes.PeriodeEnCours();
        }

        /// <summary>Imports three patients, ticks the first two, and gives all three a questionnaire.</summary>
        internal static List<long> Preparer(string dossier)
        {
            // Three valid lines with distinct IPPs, so each one becomes a row of
            // PATIENTS_IMPORTES.
            ImportTests.Importer(dossier, ImportTests.Ligne("DUPONT", "IPP1"), ImportTests.Ligne("MARTIN", "IPP2"), ImportTests.Ligne("PETIT", "IPP3"));
            List<long> nums = new List<long>();
            foreach (string ipp in new[] { "IPP1", "IPP2", "IPP3" })
            {
                // The import assigns NUM, so it is read back by IPP; the cast relies on SQLite
                // returning integers as Int64.
                long num = (long)ImportTests.Scalaire("SELECT NUM FROM PATIENTS_IMPORTES WHERE NO_IPP = @p0", ipp);
                nums.Add(num);
                // Scalaire is used for writes too; ExecuteScalar returns nothing useful here, and
                // the result is dropped. NUM_ADMISSION repeats the "A-" + ipp that Ligne writes.
                ImportTests.Scalaire("INSERT INTO Questionnaires (NoAdminSej, NUM_ADMISSION, EligibleInd, familyname) VALUES (@p0, @p1, 1, 'X')", num, "A-" + ipp);
                // These InfosPatients values are what the main test expects to find, in this
                // order, in each exported line.
                ImportTests.Scalaire("INSERT INTO InfosPatients (NoAdminSej, Sexe, DateNaissance, DateEntree, DateSortie, NoUF, NoUH, TelPortable, TelFixe, NomCarteVille, "
                    + "Champ1, Champ2, Champ3, Champ4, Champ5, Champ6, Champ7, Champ8) VALUES (@p0"
                    + ", '1', '01011980', '01022026', '05022026', '2203', 'UH1', '0607080910', '0102030405', 'Paris', 'c1', 'c2', 'c3', 'c4', 'c5', 'c6', 'c7', 'c8')", num);
            }
            // transmit 0 ticks the first two patients and 2 leaves the third out, the same values
            // ImportTests sees ConfirmerExport write for ticked and unticked rows.
            ImportTests.Scalaire("UPDATE pt_trans SET transmit = 0 WHERE num IN (@p0, @p1)", nums[0], nums[1]);
            ImportTests.Scalaire("UPDATE pt_trans SET transmit = 2 WHERE num = @p0", nums[2]);
            // The zip step needs this password, and the test opens the zip with it.
            Assert.True(Moteur.RenseignerMotDePasse("secret"));
            // The zip step writes into this folder, so the folder is created here as well.
            Moteur.DossFicInstitut = Path.Combine(dossier, "envoi") + "\\";
            Directory.CreateDirectory(Path.Combine(dossier, "envoi"));
            return nums;
        }

        [Fact]
        public void TickedPatientsAreExportedSignedZippedMarkedAndSaved()
        {
            // Each test gets a fresh temporary install, so the base starts empty.
            string dossier = Program.Install();
            using (frmIsatisf fenetre = new frmIsatisf())
            {
                // Showing the window runs its load, which creates the base and the periods that
                // the steps below rely on.
                fenetre.Show();
                List<long> nums = Preparer(dossier);
                // An unrelated PARAMETRES key, checked after the export to show that the period
                // change leaves other keys alone.
                ImportTests.Scalaire("INSERT INTO PARAMETRES (CLE, VAL) VALUES (@p0, @p1)", "AUTRE", "valeur");
                Exporter();

                // The .dat file: the signed header, then the two ticked patients in the code's field order.
                string[] lignes = File.ReadAllLines(Moteur.FicPatientsInstSondage);
                // Replace turns the program's backslashes into the local separator, so the check
                // holds off Windows as well.
                Assert.EndsWith(Path.DirectorySeparatorChar + ImportTests.Finess + "_01_FichierPatientsEtabChiffre.dat", Moteur.FicPatientsInstSondage.Replace('\\', Path.DirectorySeparatorChar));
                // The header is FINESS, then "0002", then "2014", then "01", then the application
                // signature, concatenated with no separator.
                string entete = ImportTests.Finess + "0002" + "2014" + "01" + Moteur.ChaineSignatureApplication;
                using (MD5 md5 = MD5.Create())
                {
                    // The header is followed by the Base64 of the MD5 of the header plus the fixed
                    // suffix, hashed as UTF-8. The 16-byte hash always gives 24 Base64 characters
                    // ending in "==".
                    Assert.Equal(entete + Convert.ToBase64String(md5.ComputeHash(Encoding.UTF8.GetBytes(entete + "ISatisfaction"))), lignes[0]);
                }
                // The age column is the current year minus the birth year stored in InfosPatients,
                // so the expected line depends on the year the test runs in.
                int age = DateTime.Now.Year - 1980;
                // Only the two ticked patients should appear. The file's lines are sorted before
                // comparing, so the order in which the export writes them is not checked.
                Assert.Equal(nums.Take(2).Select(n => n + ";1;01011980;01022026;05022026;2203;" + age + ";UH1;0607080910;0102030405;Paris;c1;c2;c3;c4;c5;c6;c7;c8;4"),
                    lignes.Skip(1).OrderBy(l => l));

                // The zip in the chosen folder opens with the stored password and holds the file.
                string zip = Path.Combine(dossier, "envoi", ImportTests.Finess + "_01_FichierPatientsEtabChiffre.zip");
                // The entry can only be read with the right password, and its text must equal the
                // .dat file on disk.
                using (ZipFile archive = new ZipFile(zip) { Password = "secret" })
                using (StreamReader lecteur = new StreamReader(archive.GetInputStream(archive.GetEntry(ImportTests.Finess + "_01_FichierPatientsEtabChiffre.dat"))))
                {
                    Assert.Equal(File.ReadAllText(Moteur.FicPatientsInstSondage), lecteur.ReadToEnd());
                }

                // Exported, counted in the quota; the period and the draw move on.
                Assert.Equal(2L, ImportTests.Scalaire("SELECT COUNT(*) FROM PATIENTS_IMPORTES WHERE EXPORT = 1 AND NUM IN (@p0, @p1)", nums[0], nums[1]));
                // The quota check still passes after two exports.
                Assert.True(ExportLimits.ExportLimitChecker.CheckExportLimits());
                // The exported count is the two marked patients.
                Assert.Equal(2, Moteur.EntierNbPatExportes);
                // ChangerPeriode moved the period from "1" to "2".
                Assert.Equal("2", Moteur.ChaineNumPeriode);
                Assert.Equal("valeur", ImportTests.Scalaire("SELECT VAL FROM PARAMETRES WHERE CLE = @p0", "AUTRE"));
                // There is no WHERE clause here, so ExecuteScalar reads the first row's value.
                Assert.Equal(1L, ImportTests.Scalaire("SELECT RafraichissementInd FROM PARAMETRES"));

                // The two backup archives, listed by the multi-FINESS window; the newer holds the base.
                string[] sauvegardes = Directory.GetFiles(Rep.Sauvegarde.Replace('\\', Path.DirectorySeparatorChar)).Select(Path.GetFileName).OrderBy(n => n).ToArray();
                // Exactly two archives are expected in the backup folder.
                Assert.Equal(2, sauvegardes.Length);
                // The pattern is FINESS, "_P01_", 14 digits, then the fixed suffix. The dots are
                // unescaped, so they match any character.
                Assert.Matches("^" + ImportTests.Finess + "_P01_[0-9]{14}_ISatis-Sauvegarde_detail_in.zip$", sauvegardes[0]);
                Assert.EndsWith("_out.zip", sauvegardes[1]);
                List<string> listees = new List<string>();
                // RecupSauvegardes fills the list and, as asserted, names only the _out archive.
                Assert.True(OutilsFiness.RecupSauvegardes(listees));
                Assert.EndsWith(sauvegardes[1], listees.Single());
                using (ZipFile archive = new ZipFile(Path.Combine(Rep.Sauvegarde.Replace('\\', Path.DirectorySeparatorChar), sauvegardes[1])))
                {
                    // Inside the archive, the base sits in a folder named after the FINESS and the
                    // period.
                    Assert.NotNull(archive.GetEntry(ImportTests.Finess + "_P01/ISatisfaction.s3db"));
                }
                fenetre.Close();
            }
        }
    }
}
