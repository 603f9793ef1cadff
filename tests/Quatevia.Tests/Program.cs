using System;
using System.IO;
using Quatevia.Pmsi.Commun.Ini;
using Quatevia.Pmsi.ISatisfaction.Metier;
using Xunit;

namespace Quatevia.Tests
{
    /// <summary>Tests that share the program's static state run one at a time.</summary>
    [CollectionDefinition("Program", DisableParallelization = true)]
    public class ProgramCollection
    {
    }

    /// <summary>
    /// Lays out the program as installed in a new temporary folder: the program's files are
    /// those beside the tests, its configuration carries their signature (so the integrity
    /// check passes without a message box), and the workspace settings point at the folder.
    /// Then it runs the program's own start steps.
    /// </summary>
    internal static class Program
    {
        public static string Install()
        {
            string dossier = Path.Combine(Path.GetTempPath(), "isatis-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dossier);
            Rep.Demarrage = Environment.CurrentDirectory + Path.DirectorySeparatorChar;
            Rep.Doc = Rep.Demarrage + "\\doc";

            Fic.fichierCfgISatisfaction = Path.Combine(dossier, "ISatisfaction.ini");
            string signature = Quatevia.ControlIntegrite.ControlIntegrite.CalculVersion(new[] {
                Rep.Demarrage + "Quatevia.Pmsi.ISatisfaction.Metier.dll",
                Rep.Demarrage + "Quatevia.Pmsi.ISatisfaction.Donnees.dll",
                Rep.Demarrage + "Quatevia.Pmsi.ISatisfaction.IHM.exe" });
            File.WriteAllText(Fic.fichierCfgISatisfaction,
                "<Config Signature=\"" + signature + "\" N1=\"\" D1=\"\" N2=\"\" D2=\"\" NBPatMax=\"100\" />");

            Fic.allUsers = Path.Combine(dossier, "ISatisfaction.cfg");
            new IniFile(Fic.allUsers).Ecrit("Workspace", "RepTravail", Path.Combine(dossier, "travail"));
            new IniFile(Fic.allUsers).Ecrit("Workspace", "SousRepertoire", Path.Combine(dossier, "sauvegarde"));
            // The quick help, shown once on a first start, is taken as already seen.
            Directory.CreateDirectory(Path.Combine(dossier, "travail"));
            new IniFile(Path.Combine(dossier, "travail", Moteur.NameFichierIni)).Ecrit("FINESS", "BoolAffichePasseRapide", "0");

            Rep.RecalculeRepertoire();
            Assert.True(Init.InitialiserRepTravailSvg());
            return dossier;
        }
    }
}
