/*
 * Checks the first start. After Program.Install, showing the main window runs its load, which is
 * expected to create the SQLite base, label the four periods, set the current period to "1", and
 * record in the workspace ini that the one-time reset has been done.
 */
using System;
using System.IO;
using Quatevia.Pmsi.Commun.Ini;
using Quatevia.Pmsi.ISatisfaction.Metier;
using Quatevia.Pmsi.ISatisfaction.UI;
using Xunit;

namespace Quatevia.Tests
{
    /// <summary>The program's start: working folder, database creation, then the main window's load.</summary>
    [Collection("Program")]
    public class MainWindowTests
    {
        [Fact]
        public void LoadCreatesTheBaseAndShowsTheFourPeriods()
        {
            Program.Install();
            // The ini path is taken after Install, which has pointed the workspace at the
            // temporary folder.
            string ini = Moteur.FichierIniISatisfaction;

            using (frmIsatisf fenetre = new frmIsatisf())
            {
                fenetre.Show();

                // The title carries the assembly's version.
                Assert.StartsWith("ISatisfaction (version :" + typeof(frmIsatisf).Assembly.GetName().Version, fenetre.Text);
                Assert.Equal("Période 1 : du 01/01/2026 au 31/03/2026", Moteur.lblPeriode1.Text);
                Assert.Equal("Période 4 : du 01/10/2026 au 31/12/2026", Moteur.lblPeriode4.Text);
                Assert.Equal("1", Moteur.ChaineNumPeriode);
                Assert.True(File.Exists(Quatevia.Pmsi.ISatisfaction.Donnees.paramSQLite.baseSQLite));
                // The first start resets the transmitted patients once and records it.
                Assert.Equal("0", new IniFile(ini).Lit("FINESS", "BoolReinitBase"));
                fenetre.Close();
            }
        }
    }
}
