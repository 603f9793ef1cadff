/*
 * Checks the windows opened from the main window's menus and buttons. Each test installs a fresh
 * program and shows frmIsatisf, then clicks a private item with Dialogs.Click inside
 * Dialogs.Answer. A handler drives the window that opens through its private fields, while message
 * boxes are answered OK and returned as "title|text" strings for the assertions. Saisir is that
 * handler for the password window. The period, CSV and multi-FINESS tests first call
 * ExportTests.Preparer, and the FINESS tests also call Exporter, so that patients, a second period
 * and backups exist.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;
using Quatevia.Pmsi.Commun.Ini;
using Quatevia.Pmsi.ISatisfaction.Metier;
using Quatevia.Pmsi.ISatisfaction.UI;
using Quatevia.Pmsi.ISatisfaction.UI.Fenetres;
using Xunit;

namespace Quatevia.Tests
{
    /// <summary>The windows opened from the main window's menus and buttons, and their actions.</summary>
    [Collection("Program")]
    public class WindowsTests
    {
        [Fact]
        public void EachWindowOpensFromItsMenuItemOrButton()
        {
            Program.Install();
            using (frmIsatisf fenetre = new frmIsatisf())
            {
                fenetre.Show();
                List<string> titres = new List<string>();
                // Each click runs in its own Answer, so each window is closed before the next
                // click. The entries from all four clicks are pooled.
                foreach (string item in new[] { "mnuPassRapide", "mnuAuteurDeveloppeur", "mnuInfosSysteme", "menuConsultExportes" })
                {
                    titres.AddRange(Dialogs.Answer(() => Dialogs.Click(fenetre, item)));
                }
                // Entries are "title|", then the text, so StartsWith on "title|" matches the title
                // alone.
                Assert.Contains(titres, t => t.StartsWith("Aide Rapide|"));
                Assert.Contains(titres, t => t.StartsWith("A propos de...|") && t.Contains("ISatisfaction") && t.Contains("Version : " + typeof(frmIsatisf).Assembly.GetName().Version));
                Assert.Contains(titres, t => t.StartsWith("Informations système|"));
                // The history's texts, connection string and query are hidden strings.
                Assert.Contains(titres, t => t.StartsWith("StringTable#34488|StringTable#34282"));
                Assert.Contains(titres, t => t.StartsWith("StringTable#33928|"));
                // The user guide file is expected to exist after these clicks; its path is turned
                // into local separators first.
                Assert.True(File.Exists(Moteur.FicGuideUtilisation.Replace('\\', Path.DirectorySeparatorChar)));
                fenetre.Close();
            }
        }

        /// <summary>
        /// Handler for Answer. It returns false for any window but GestionMdp, so Answer closes
        /// those with OK. For GestionMdp it types both entries and clicks Valider, and the message
        /// box that follows is caught by the same timer.
        /// </summary>
        private static bool Saisir(Form fenetre, string mdp, string confirmation)
        {
            if (!(fenetre is GestionMdp)) { return false; }
            Dialogs.Field<TextBox>(fenetre, "txtMdp").Text = mdp;
            Dialogs.Field<TextBox>(fenetre, "txtConfirmation").Text = confirmation;
            Dialogs.Click(fenetre, "btnValider");
            // When validation fails the window stays open; closing it ends its modal loop, so the
            // click and Answer can return.
            if (fenetre.Visible) { fenetre.Close(); }
            return true;
        }

        [Fact]
        public void ThePasswordIsStoredOnceWhenBothEntriesAgree()
        {
            Program.Install();
            using (frmIsatisf fenetre = new frmIsatisf())
            {
                fenetre.Show();
                // The two entries differ, so a message is shown and nothing is stored.
                List<string> messages = Dialogs.Answer(() => Dialogs.Click(fenetre, "menuGestionMdp"), handler: f => Saisir(f, "secret", "autre"));
                Assert.Contains(messages, m => m.Contains("Les deux saisies du mot de passe diffèrent."));
                // motdepasse is still empty, so ExecuteScalar returns null.
                Assert.Null(ImportTests.Scalaire("select _value from motdepasse"));

                // Matching entries store the password.
                messages = Dialogs.Answer(() => Dialogs.Click(fenetre, "menuGestionMdp"), handler: f => Saisir(f, "secret", "secret"));
                Assert.Contains(messages, m => m.Contains("Mot de passe enregistré."));
                Assert.Equal("secret", ImportTests.Scalaire("select _value from motdepasse"));

                // The base holds one password: a second one is refused with Moteur's message.
                messages = Dialogs.Answer(() => Dialogs.Click(fenetre, "menuGestionMdp"), handler: f => Saisir(f, "nouveau", "nouveau"));
                // A third attempt is refused, the entry is matched on its title, and the stored
                // value stays "secret".
                Assert.Contains(messages, m => m.StartsWith("Enregistrement du mot de passe !|"));
                Assert.Equal("secret", ImportTests.Scalaire("select _value from motdepasse"));
                fenetre.Close();
            }
        }

        [Fact]
        public void TheChosenPeriodIsStoredThePastOnesGreyedAndTheLabelsFollow()
        {
            Program.Install();
            using (frmIsatisf fenetre = new frmIsatisf())
            {
                fenetre.Show();
                // The handler selects the third period (index 2) and validates.
                Dialogs.Answer(() => Dialogs.Click(fenetre, "menuParamPeriodes"), handler: f =>
                {
                    if (!(f is ParamPeriode)) { return false; }
                    ComboBox_Grise periodes = Dialogs.Field<ComboBox_Grise>(f, "cbPeriodes");
                    Assert.Equal(4, periodes.Items.Count);
                    periodes.SelectedIndex = 2;
                    Dialogs.Click(f, "btnValider");
                    return true;
                });
                // PERIODEENC holds the chosen index plus one: index 2 gives "3".
                Assert.Equal("3", ImportTests.Scalaire("SELECT VAL FROM PARAMETRES WHERE CLE = 'PERIODEENC'"));
                Assert.Equal("3", Moteur.ChaineNumPeriode);
                // The past period is drawn in IndianRed and the current one in Green.
                Assert.Equal(Color.IndianRed, Moteur.lblPeriode2.ForeColor);
                Assert.Equal(Color.Green, Moteur.lblPeriode3.ForeColor);

                // The periods before the current one can't be chosen again.
                Dialogs.Answer(() => Dialogs.Click(fenetre, "menuParamPeriodes"), handler: f =>
                {
                    if (!(f is ParamPeriode)) { return false; }
                    ComboBox_Grise periodes = Dialogs.Field<ComboBox_Grise>(f, "cbPeriodes");
                    // Setting index 0 is undone, and the combo keeps index 2.
                    periodes.SelectedIndex = 0;
                    Assert.Equal(2, periodes.SelectedIndex);
                    // The wheel up onto them, with no period to take beyond, keeps the current one.
                    typeof(Control).GetMethod("OnMouseWheel", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(periodes, new object[] { new MouseEventArgs(MouseButtons.None, 0, 0, 0, 120) });
                    periodes.SelectedIndex = 1;
                    // Index 1 is refused the same way.
                    Assert.Equal(2, periodes.SelectedIndex);
                    // Its edit area, drawn with no period chosen, stays empty.
                    using (Bitmap image = new Bitmap(100, 20))
                    using (Graphics dessin = Graphics.FromImage(image))
                    {
                        // Index -1 draws with no item selected; the test fails if this throws.
                        typeof(ComboBox).GetMethod("OnDrawItem", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(periodes,
                            new object[] { new DrawItemEventArgs(dessin, periodes.Font, new Rectangle(0, 0, 100, 20), -1, DrawItemState.None) });
                    }
                    // The handler returns true, so it must close the window itself, or the click
                    // would not return.
                    f.Close();
                    return true;
                });

                // An emptied period table gets its four periods again.
                ImportTests.Scalaire("DELETE FROM PERIODES");
                Assert.True(GestionPeriodes.PeriodeEnCours());
                // Exactly four periods are recreated.
                Assert.Equal(4L, ImportTests.Scalaire("SELECT COUNT(*) FROM PERIODES"));
                fenetre.Close();
            }
        }

        [Fact]
        public void TheQuestionnairesAreListedAndWrittenToTheCsv()
        {
            string dossier = Program.Install();
            using (frmIsatisf fenetre = new frmIsatisf())
            {
                fenetre.Show();
                // Preparer gives three questionnaire rows.
                ExportTests.Preparer(dossier);
                // Every family name now holds the separator and double quotes.
                ImportTests.Scalaire("UPDATE Questionnaires SET familyname = @p0", "X;\"Y\"");
                string nombre = null;
                // button2 opens the PatExportes window.
                Dialogs.Answer(() => Dialogs.Click(fenetre, "button2"), handler: f =>
                {
                    if (!(f is PatExportes)) { return false; }
                    nombre = Dialogs.Field<Label>(f, "lblNbPat").Text;
                    // The folder is set on the window's folder dialog before exporting, and the
                    // CSV is expected in that folder.
                    Dialogs.Field<FolderBrowserDialog>(f, "folderBrowserDialog1").SelectedPath = dossier;
                    Dialogs.Click(f, "btnExporter");
                    f.Close();
                    return true;
                });
                // All three questionnaires are counted, whether ticked or not.
                Assert.Equal("Nb. questionnaires = 3", nombre);
                string[] csv = File.ReadAllLines(Path.Combine(dossier, "ListeQuestionnairesAExporter.csv"));
                // A header line plus one line per questionnaire.
                Assert.Equal(4, csv.Length);
                Assert.StartsWith("familyname;firstname;patientid;", csv[0]);
                // The name holding the separator and quotes is one quoted field.
                Assert.StartsWith("\"X;\"\"Y\"\"\";;;", csv[1]);
                // The separators left after the quoted field must equal the header's, so the ';'
                // inside the quotes does not add a column.
                Assert.Equal(csv[0].Count(c => c == ';'), csv[1].Substring("\"X;\"\"Y\"\"\"".Length).Count(c => c == ';'));
                fenetre.Close();
            }
        }

        [Fact]
        public void TwoFinessBackupsAreListedAndOneIsRestored()
        {
            string dossier = Program.Install();
            using (frmIsatisf fenetre = new frmIsatisf())
            {
                fenetre.Show();
                ExportTests.Preparer(dossier);
                // Exporter leaves the first FINESS's backup archives in place, and the period at
                // 2.
                ExportTests.Exporter();
                // A second establishment's backup, taken by the program's own backup step.
                Moteur.ChaineNoFiness = "987654321";
                // Backs up under the second FINESS, which is now in period 2, hence P02 in the
                // list.
                Assert.True(SatisfactionBackup.FinalCheckInstance.RunBackup());
                // Emptying the table makes the restore's effect visible.
                ImportTests.Scalaire("DELETE FROM PATIENTS_IMPORTES");

                List<string> lignes = new List<string>();
                List<string> messages = Dialogs.Answer(() => Dialogs.Click(fenetre, "menuStripMultiFiness"), handler: f =>
                {
                    if (!(f is MultiFiness)) { return false; }
                    DataGridView grille = Dialogs.Field<DataGridView>(f, "dgFiness");
                    foreach (DataGridViewRow ligne in grille.Rows)
                    {
                        // The last-backup date's text is recorded only by its length, so the time
                        // itself is not compared.
                        lignes.Add(ligne.Cells["noFiness"].Value + " " + ligne.Cells["Periode"].Value + " " + ligne.Cells["DteDernSauv"].Value.ToString().Length);
                    }
                    DataGridViewRow premiere = grille.Rows.Cast<DataGridViewRow>().Single(l => (string)l.Cells["noFiness"].Value == ImportTests.Finess);
                    // Setting the current cell, clearing the selection and then selecting the row
                    // leaves only this row selected for btnRecupSauv.
                    grille.CurrentCell = premiere.Cells[0];
                    grille.ClearSelection();
                    premiere.Selected = true;
                    Dialogs.Click(f, "btnRecupSauv");
                    f.Close();
                    return true;
                });

                // Two rows are expected, each with a 14-character date.
                Assert.Equal(new[] { ImportTests.Finess + " P01 14", "987654321 P02 14" }, lignes.OrderBy(l => l));
                // The restore names the first FINESS as the active one.
                Assert.Contains(messages, m => m.Contains("Le finess " + ImportTests.Finess + " a été recharger comme finess actif."));
                // The restore brought the three patients back.
                Assert.Equal(3L, ImportTests.Scalaire("SELECT COUNT(*) FROM PATIENTS_IMPORTES"));
                // The active FINESS is written to the ini.
                Assert.Equal(ImportTests.Finess, new IniFile(Moteur.FichierIniISatisfaction).Lit("general", "nofiness"));

                // A backup without the base where the restore looks for it leaves the current base.
                string sauvegarde = Path.Combine(Rep.Sauvegarde.Replace('\\', Path.DirectorySeparatorChar), "333333333_P01_20260101000000_ISatis-Sauvegarde_detail_out.zip");
                // Zipping an empty folder gives an archive that has no base in it.
                new FastZip().CreateZip(sauvegarde, Directory.CreateDirectory(Path.Combine(dossier, "vide")).FullName, false, null);
                messages = Dialogs.Answer(() => Dialogs.Click(fenetre, "menuStripMultiFiness"), handler: f =>
                {
                    if (!(f is MultiFiness)) { return false; }
                    DataGridView grille = Dialogs.Field<DataGridView>(f, "dgFiness");
                    DataGridViewRow vide = grille.Rows.Cast<DataGridViewRow>().Single(l => (string)l.Cells["noFiness"].Value == "333333333");
                    grille.CurrentCell = vide.Cells[0];
                    grille.ClearSelection();
                    vide.Selected = true;
                    Dialogs.Click(f, "btnRecupSauv");
                    f.Close();
                    return true;
                });
                // The restore reports an error for that FINESS.
                Assert.Contains(messages, m => m.Contains("Une erreur est survenue lors du chargement des données du 333333333"));
                // The patients from the earlier restore are still there.
                Assert.Equal(3L, ImportTests.Scalaire("SELECT COUNT(*) FROM PATIENTS_IMPORTES"));
                fenetre.Close();
            }
        }

        [Fact]
        public void AFinessIsDeletedUnlessItHasABackup()
        {
            string dossier = Program.Install();
            using (frmIsatisf fenetre = new frmIsatisf())
            {
                fenetre.Show();
                ExportTests.Preparer(dossier);
                ExportTests.Exporter();
                // The FINESS list is encrypted with hidden strings: taken as read, as in the import.
                Moteur.FinessISatis.Add("111111111", 2);

                // The order matters: first the active FINESS, which has a backup; then one that is
                // not listed; then a listed one without a backup, whose deletion empties
                // PATIENTS_IMPORTES.
                foreach (string finess in new[] { ImportTests.Finess, "222222222", "111111111" })
                {
                    List<string> messages = Dialogs.Answer(() => Dialogs.Click(fenetre, "menuStripMultiFiness"), handler: f =>
                    {
                        if (!(f is MultiFiness)) { return false; }
                        Dialogs.Field<TextBox>(f, "textBoxNoFiness").Text = finess;
                        // The FINESS is typed into the box and deleted through
                        // btnSupprimerNoFiness.
                        Dialogs.Click(f, "btnSupprimerNoFiness");
                        f.Close();
                        return true;
                    });
                    if (finess == ImportTests.Finess)
                    {
                        // Deletion is refused with this message, and the patients remain.
                        Assert.Contains(messages, m => m.Contains("Il n'est pas possible de supprimer les informations si le no FINESS a une sauvegarde."));
                        Assert.Equal(3L, ImportTests.Scalaire("SELECT COUNT(*) FROM PATIENTS_IMPORTES"));
                    }
                    else if (finess == "222222222")
                    {
                        // Refused by the FINESS check: the active FINESS stays.
                        Assert.Equal(ImportTests.Finess, Moteur.ChaineNoFiness);
                        Assert.Equal(3L, ImportTests.Scalaire("SELECT COUNT(*) FROM PATIENTS_IMPORTES"));
                    }
                    else
                    {
                        Assert.Contains(messages, m => m.Contains("l'établissement 111111111 a été supprimée."));
                        // The deletion removes every imported patient.
                        Assert.Equal(0L, ImportTests.Scalaire("SELECT COUNT(*) FROM PATIENTS_IMPORTES"));
                        Assert.Equal("111111111", new IniFile(Moteur.FichierIniISatisfaction).Lit("general", "nofiness"));
                    }
                }
                fenetre.Close();
            }
        }
    }
}
