using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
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
                foreach (string item in new[] { "mnuPassRapide", "mnuAuteurDeveloppeur", "mnuInfosSysteme", "menuConsultExportes" })
                {
                    titres.AddRange(Dialogs.Answer(() => Dialogs.Click(fenetre, item)));
                }
                Assert.Contains(titres, t => t.StartsWith("Aide Rapide|"));
                Assert.Contains(titres, t => t.StartsWith("A propos de...|") && t.Contains("ISatisfaction") && t.Contains("Version : " + typeof(frmIsatisf).Assembly.GetName().Version));
                Assert.Contains(titres, t => t.StartsWith("Informations système|"));
                // The history's texts, connection string and query are hidden strings.
                Assert.Contains(titres, t => t.StartsWith("StringTable#34488|StringTable#34282"));
                Assert.Contains(titres, t => t.StartsWith("StringTable#33928|"));
                Assert.True(File.Exists(Moteur.FicGuideUtilisation.Replace('\\', Path.DirectorySeparatorChar)));
                fenetre.Close();
            }
        }

        private static bool Saisir(Form fenetre, string mdp, string confirmation)
        {
            if (!(fenetre is GestionMdp)) { return false; }
            Dialogs.Field<TextBox>(fenetre, "txtMdp").Text = mdp;
            Dialogs.Field<TextBox>(fenetre, "txtConfirmation").Text = confirmation;
            Dialogs.Click(fenetre, "btnValider");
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
                List<string> messages = Dialogs.Answer(() => Dialogs.Click(fenetre, "menuGestionMdp"), handler: f => Saisir(f, "secret", "autre"));
                Assert.Contains(messages, m => m.Contains("Les deux saisies du mot de passe diffèrent."));
                Assert.Null(ImportTests.Scalaire("select _value from motdepasse"));

                messages = Dialogs.Answer(() => Dialogs.Click(fenetre, "menuGestionMdp"), handler: f => Saisir(f, "secret", "secret"));
                Assert.Contains(messages, m => m.Contains("Mot de passe enregistré."));
                Assert.Equal("secret", ImportTests.Scalaire("select _value from motdepasse"));

                // The base holds one password: a second one is refused with Moteur's message.
                messages = Dialogs.Answer(() => Dialogs.Click(fenetre, "menuGestionMdp"), handler: f => Saisir(f, "nouveau", "nouveau"));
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
                Dialogs.Answer(() => Dialogs.Click(fenetre, "menuParamPeriodes"), handler: f =>
                {
                    if (!(f is ParamPeriode)) { return false; }
                    ComboBox_Grise periodes = Dialogs.Field<ComboBox_Grise>(f, "cbPeriodes");
                    Assert.Equal(4, periodes.Items.Count);
                    periodes.SelectedIndex = 2;
                    Dialogs.Click(f, "btnValider");
                    return true;
                });
                Assert.Equal("3", ImportTests.Scalaire("SELECT VAL FROM PARAMETRES WHERE CLE = 'PERIODEENC'"));
                Assert.Equal("3", Moteur.ChaineNumPeriode);
                Assert.Equal(Color.IndianRed, Moteur.lblPeriode2.ForeColor);
                Assert.Equal(Color.Green, Moteur.lblPeriode3.ForeColor);

                // The periods before the current one can't be chosen again.
                Dialogs.Answer(() => Dialogs.Click(fenetre, "menuParamPeriodes"), handler: f =>
                {
                    if (!(f is ParamPeriode)) { return false; }
                    ComboBox_Grise periodes = Dialogs.Field<ComboBox_Grise>(f, "cbPeriodes");
                    periodes.SelectedIndex = 0;
                    Assert.Equal(2, periodes.SelectedIndex);
                    f.Close();
                    return true;
                });

                // An emptied period table gets its four periods again.
                ImportTests.Scalaire("DELETE FROM PERIODES");
                Assert.True(GestionPeriodes.PeriodeEnCours());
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
                ExportTests.Preparer(dossier);
                string nombre = null;
                Dialogs.Answer(() => Dialogs.Click(fenetre, "button2"), handler: f =>
                {
                    if (!(f is PatExportes)) { return false; }
                    nombre = Dialogs.Field<Label>(f, "lblNbPat").Text;
                    Dialogs.Field<FolderBrowserDialog>(f, "folderBrowserDialog1").SelectedPath = dossier;
                    Dialogs.Click(f, "btnExporter");
                    f.Close();
                    return true;
                });
                Assert.Equal("Nb. questionnaires = 3", nombre);
                string[] csv = File.ReadAllLines(Path.Combine(dossier, "ListeQuestionnairesAExporter.csv"));
                Assert.Equal(4, csv.Length);
                Assert.StartsWith("familyname;firstname;patientid;", csv[0]);
                Assert.Equal(csv[0].Count(c => c == ';'), csv[1].Count(c => c == ';'));
                Assert.StartsWith("X;;;", csv[1]);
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
                ExportTests.Exporter();
                // A second establishment's backup, taken by the program's own backup step.
                Moteur.ChaineNoFiness = "987654321";
                Assert.True(SatisfactionBackup.FinalCheckInstance.RunBackup());
                ImportTests.Scalaire("DELETE FROM PATIENTS_IMPORTES");

                List<string> lignes = new List<string>();
                List<string> messages = Dialogs.Answer(() => Dialogs.Click(fenetre, "menuStripMultiFiness"), handler: f =>
                {
                    if (!(f is MultiFiness)) { return false; }
                    DataGridView grille = Dialogs.Field<DataGridView>(f, "dgFiness");
                    foreach (DataGridViewRow ligne in grille.Rows)
                    {
                        lignes.Add(ligne.Cells["noFiness"].Value + " " + ligne.Cells["Periode"].Value + " " + ligne.Cells["DteDernSauv"].Value.ToString().Length);
                    }
                    DataGridViewRow premiere = grille.Rows.Cast<DataGridViewRow>().Single(l => (string)l.Cells["noFiness"].Value == ImportTests.Finess);
                    grille.CurrentCell = premiere.Cells[0];
                    grille.ClearSelection();
                    premiere.Selected = true;
                    Dialogs.Click(f, "btnRecupSauv");
                    f.Close();
                    return true;
                });

                Assert.Equal(new[] { ImportTests.Finess + " P01 14", "987654321 P02 14" }, lignes.OrderBy(l => l));
                Assert.Contains(messages, m => m.Contains("Le finess " + ImportTests.Finess + " a été recharger comme finess actif."));
                Assert.Equal(3L, ImportTests.Scalaire("SELECT COUNT(*) FROM PATIENTS_IMPORTES"));
                Assert.Equal(ImportTests.Finess, new IniFile(Moteur.FichierIniISatisfaction).Lit("general", "nofiness"));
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

                foreach (string finess in new[] { ImportTests.Finess, "111111111" })
                {
                    List<string> messages = Dialogs.Answer(() => Dialogs.Click(fenetre, "menuStripMultiFiness"), handler: f =>
                    {
                        if (!(f is MultiFiness)) { return false; }
                        Dialogs.Field<TextBox>(f, "textBoxNoFiness").Text = finess;
                        Dialogs.Click(f, "btnSupprimerNoFiness");
                        f.Close();
                        return true;
                    });
                    if (finess == ImportTests.Finess)
                    {
                        Assert.Contains(messages, m => m.Contains("Il n'est pas possible de supprimer les informations si le no FINESS a une sauvegarde."));
                        Assert.Equal(3L, ImportTests.Scalaire("SELECT COUNT(*) FROM PATIENTS_IMPORTES"));
                    }
                    else
                    {
                        Assert.Contains(messages, m => m.Contains("l'établissement 111111111 a été supprimée."));
                        Assert.Equal(0L, ImportTests.Scalaire("SELECT COUNT(*) FROM PATIENTS_IMPORTES"));
                        Assert.Equal("111111111", new IniFile(Moteur.FichierIniISatisfaction).Lit("general", "nofiness"));
                    }
                }
                fenetre.Close();
            }
        }
    }
}
