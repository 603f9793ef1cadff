/*
 * Checks the import of a patient file into the base and the grid. Ligne builds one 23-field line,
 * Importer writes the lines to a file in the install folder and runs Moteur.ImporterFicPatEtab
 * after setting the FINESS state, and Scalaire queries the SQLite base directly with positional
 * parameters. Each test then reads Moteur's counters, the window's patient table, the error and
 * log files, and PATIENTS_IMPORTES. ExportTests and WindowsTests reuse these three helpers.
 */
using System.Collections;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Quatevia.Pmsi.ISatisfaction.Donnees;
using Quatevia.Pmsi.ISatisfaction.Metier;
using Quatevia.Pmsi.ISatisfaction.UI;
using Xunit;

namespace Quatevia.Tests
{
    /// <summary>The import of a patient file, from the main window's steps to the grid and the selection.</summary>
    [Collection("Program")]
    public class ImportTests
    {
        /// <summary>
        /// This FINESS is put in every line and set as the active one; file names and rows are
        /// compared against it.
        /// </summary>
        internal const string Finess = "123456789";

        /// <summary>A patient line of the file: 23 fields, exit in the first period.</summary>
        internal static string Ligne(string nom, string ipp, string naissance = "01011980", string sortie = "05022026", string responsable = "")
        {
            // The field order is: FINESS, establishment, a flag, the name twice, first name, birth
            // date, a flag, the three responsable fields, and so on. The admission number is "A-"
            // + ipp and the IPP comes right after it. Cutting off the last field, as the first
            // test does, leaves 22 fields.
            return string.Join(";", Finess, "Clinique du Parc", "1", nom, nom, "Jean", naissance, "1",
                responsable, responsable, responsable, "0102030405", "", "1 rue de Paris", "", "75001", "Paris",
                "A-" + ipp, ipp, "01022026", sortie, "9", "2203");
        }

        /// <summary>
        /// Imports the lines as the import button does, past the FINESS list: that list is
        /// encrypted with hidden strings, so it is taken as already read, holding the FINESS.
        /// </summary>
        internal static void Importer(string dossier, params string[] lignes)
        {
            string fichier = Path.Combine(dossier, "patients.txt");
            // Written without a byte-order mark, so the first field of the first line is exactly
            // the FINESS.
            File.WriteAllLines(fichier, lignes, new UTF8Encoding(false));
            // Moteur is initialised first, and the FINESS fields are set after it, just before the
            // import reads them.
            Init.InitialiserMoteur();
            Moteur.FicPatientsEtab = fichier;
            Moteur.ChaineNoFiness = Finess;
            Moteur.BoolListeFINESS = true;
            Moteur.FinessISatis = new Hashtable { { Finess, 1 } };
            // The import returns true even when some lines are sent to the error file, as the
            // first test shows.
            Assert.True(Moteur.ImporterFicPatEtab());
        }

        /// <summary>Runs the SQL on the base, its values bound in order as @p0, @p1...</summary>
        internal static object Scalaire(string sql, params object[] valeurs)
        {
            // A new connection is opened for each call, so each statement runs on its own and sees
            // what the program has last written to the file.
            using (SQLiteConnection cnx = new SQLiteConnection("Data Source=" + paramSQLite.baseSQLite))
            {
                cnx.Open();
                using (SQLiteCommand cmd = new SQLiteCommand(sql, cnx))
                {
                    for (int i = 0; i < valeurs.Length; i++)
                        cmd.Parameters.AddWithValue("@p" + i, valeurs[i]);
                    // Returns the first column of the first row, or null if there is none.
                    // Integers come back as long, hence expectations such as 2L.
                    return cmd.ExecuteScalar();
                }
            }
        }

        [Fact]
        public void GoodLinesReachTheGridFaultyOnesTheErrorFileAndTicksAreSaved()
        {
            string dossier = Program.Install();
            using (frmIsatisf fenetre = new frmIsatisf())
            {
                fenetre.Show();
                // Five lines: two valid, one short of a field, one born too recently with no
                // guardian, and one more valid line.
                Importer(dossier,
                    Ligne("DUPONT", "IPP1"),
                    Ligne("MARTIN", "IPP2"),
                    Ligne("DURAND", "IPP3").Substring(0, Ligne("DURAND", "IPP3").LastIndexOf(';')),
                    Ligne("PETIT", "IPP4", naissance: "01012015"),
                    Ligne("BERNARD", "IPP5"));

                // All five lines are read, but only three are imported.
                Assert.Equal(5, Moteur.EntierNbLigLuesFicPatEtab);
                Assert.Equal(3, Moteur.EntierNbPatImportes);
                // Fills dtPatients from the base. The names are sorted because the grid's order is
                // not what is being checked.
                fenetre.RenseignerDonneesDataGrid();
                Assert.Equal(new[] { "BERNARD", "DUPONT", "MARTIN" },
                    fenetre.dtPatients.Rows.Cast<System.Data.DataRow>().Select(r => r["nom"].ToString()).OrderBy(n => n));

                // The wrong field count, and a minor without a guardian.
                string[] erreurs = File.ReadAllLines(Moteur.FicPatientsEtabImportErr, Encoding.Default);
                // Each error line starts with the rejected line's number in the file, here 3 and
                // 4.
                Assert.Equal(new[] { "3;Le nombre de colonnes de la ligne est incorrect", "4;#non valorisé;#non valorisé;" }, erreurs);
                Assert.Contains("Le nombre de lignes lues est : 5", File.ReadAllText(Moteur.FicPatientsEtabImportLog, Encoding.Default));

                // grdNumFiness is private, so Field reaches it through reflection.
                DataGridView grille = Dialogs.Field<DataGridView>(fenetre, "grdNumFiness");
                // Ticks row 0 and unticks row 1 by setting the check cell's value. The Num cells
                // read next identify the two patients.
                grille.Rows[0].Cells[0].Value = true;
                grille.Rows[1].Cells[0].Value = false;
                int coche = System.Convert.ToInt32(grille.Rows[0].Cells["Num"].Value);
                int decoche = System.Convert.ToInt32(grille.Rows[1].Cells["Num"].Value);
                // ConfirmerExport is private and is invoked directly. It writes the ticks to
                // TRANSMIT and must return true.
                Assert.True((bool)typeof(frmIsatisf).GetMethod("ConfirmerExport", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(fenetre, null));

                // A ticked patient gets TRANSMIT 0 and an unticked one gets 2.
                Assert.Equal(0L, Scalaire("SELECT TRANSMIT FROM PATIENTS_IMPORTES WHERE NUM = @p0", coche));
                Assert.Equal(2L, Scalaire("SELECT TRANSMIT FROM PATIENTS_IMPORTES WHERE NUM = @p0", decoche));
                fenetre.Close();
            }
        }

        [Fact]
        public void OnlyTheLatestStayOfAnIppIsKeptAndAnExportedIppIsRefused()
        {
            string dossier = Program.Install();
            using (frmIsatisf fenetre = new frmIsatisf())
            {
                fenetre.Show();
                // The same IPP appears twice, with the later exit on the first line.
                Importer(dossier,
                    Ligne("DUPONT", "IPP1", sortie: "20022026"),
                    Ligne("DUPONT", "IPP1", sortie: "10022026"),
                    Ligne("MARTIN", "IPP2"));

                // One patient is counted per IPP.
                Assert.Equal(2, Moteur.EntierNbPatImportes);
                // ACTIF = 1 selects the stay that was kept: the later exit, even though it came
                // first in the file.
                Assert.Equal("20022026", Scalaire("SELECT DATE_SORTIE FROM PATIENTS_IMPORTES WHERE ACTIF = 1 AND NO_IPP = @p0", "IPP1"));
                // The second line, the older stay, is the only error.
                Assert.StartsWith("2;#Un séjour plus récent", File.ReadAllLines(Moteur.FicPatientsEtabImportErr, Encoding.Default).Single());

                // MARTIN is exported; a new file may not bring the same IPP again.
                Scalaire("UPDATE PATIENTS_IMPORTES SET EXPORT = 1 WHERE NO_IPP = @p0", "IPP2");
                // Imports again into the same base: MARTIN's IPP is refused and PETIT is imported.
                Importer(dossier, Ligne("MARTIN", "IPP2"), Ligne("PETIT", "IPP3"));

                Assert.Equal(1, Moteur.EntierNbPatImportes);
                Assert.Equal("1;#déjà fourni;", File.ReadAllLines(Moteur.FicPatientsEtabImportErr, Encoding.Default).Single());
                fenetre.Close();
            }
        }
    }
}
