/*
 * Provides the helpers every ePOP3 test uses: NewFolder for a unique temporary folder and Archive
 * for a real .epop built with ePOPArchive around one data file. The basket test fills a Basket
 * with two such archives. It then checks lookups, the dataset and XML views, the export file
 * names, and removal and clearing.
 */
using System;
using System.IO;
using System.Linq;
using Quatevia.ePOP3;
using Xunit;

namespace Quatevia.Tests.ePOP3
{
    /// <summary>Baskets of ePOP archives and the archives themselves.</summary>
    public class BasketTests
    {
        /// <summary>
        /// Each call makes a distinct folder under the temp path, named from a GUID in "N" form,
        /// and the tests never delete it.
        /// </summary>
        internal static string NewFolder()
        {
            string dossier = Path.Combine(Path.GetTempPath(), "epop-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dossier);
            return dossier;
        }

        /// <summary>An ePOP archive of one data file of the given size, as a PMSI tool builds it.</summary>
        internal static string Archive(string dossier, string nom, string finess, string periode, int taille = 1000)
        {
            string donnees = Path.Combine(dossier, nom + ".txt");
            byte[] octets = new byte[taille];
            // The generator is seeded with the size, so archives of the same size hold identical
            // bytes; every default 1000-byte archive has the same data.
            new Random(taille).NextBytes(octets);
            File.WriteAllBytes(donnees, octets);
            // Each archive gets its own working folder, so several archives built in one folder do
            // not share temporary files.
            string travail = Path.Combine(dossier, "construction-" + nom);
            Directory.CreateDirectory(travail);
            ePOPArchive archive = new ePOPArchive
            {
                RepertoireTemporaire = travail,
                Finess = finess,
                Annee = "2026",
                Periode = periode,
                TypeArchive = "RSS",
                ApplicationGeneratrice = "TESTPMSI",
                SignatureApplicationGeneratrice = "SIG",
                ApplicationCible = "EPMSI",
                ChampPMSI = "MCO",
                Statut = "1",
                ArchiveID = nom,
                Commentaire = "Envoi " + nom,
                ArchiveFilePath = Path.Combine(dossier, nom + ".epop"),
            };
            archive.ajoutFichier(donnees);
            // construitArchive writes the .epop at ArchiveFilePath; the assertion stops the test
            // at once if the build fails.
            Assert.True(archive.construitArchive());
            return archive.ArchiveFilePath;
        }

        [Fact]
        public void FilesAreAddedFoundRemovedListedAndExported()
        {
            string dossier = NewFolder();
            Basket panier = new Basket(dossier);
            string premier = Archive(dossier, "premier", "123456789", "3");
            // An annual period is displayed as "2026/T.A." and is exported with 0 as its period
            // number.
            string second = Archive(dossier, "second", "987654321", EpmsiTypePeriode.Annuelle);
            panier.AddFile(premier);
            panier.AddFile(second);

            Assert.Equal(2, panier.FilesCount);
            // Adding a path that is already in the basket throws BasketException instead of adding
            // a second row.
            Assert.Throws<Quatevia.ePOP3.Network.BasketException>(() => panier.AddFile(premier));
            Assert.Equal("123456789", panier.FindFileByPath(premier).Finess);
            // Ids start at 1 in the order files were added, and period "3" is displayed
            // zero-padded as "2026/03".
            Assert.Equal("2026/03", panier.FindFileById(1).PeriodeAffichage);
            // Evaluates to the second file's display period only when a file of type "RSS" is
            // found; a failed type lookup would give null and fail the assertion.
            Assert.Equal("2026/T.A.", panier.FindFileByType("RSS") == null ? null : panier.FindFileById(2).PeriodeAffichage);
            Assert.Equal(new[] { "1", "2" }, panier.ToDataset().Tables[0].Rows.Cast<System.Data.DataRow>().Select(r => r["FILEID"].ToString()));

            string xml = Path.Combine(dossier, "panier.xml");
            panier.GenerateXMLBasket(xml);
            // The XML basket puts each value in a CDATA section.
            Assert.Contains("<Finess><![CDATA[987654321]]></Finess>", File.ReadAllText(xml));

            string envoi = Path.Combine(dossier, "envoi");
            Directory.CreateDirectory(envoi);
            panier.Export(envoi);
            // Exported names follow Finess.Type.Year.Period.pop with the period unpadded: "3"
            // gives ...2026.3.pop and the annual period gives ...2026.0.pop.
            Assert.True(File.Exists(Path.Combine(envoi, "123456789.RSS.2026.3.pop")));
            Assert.True(File.Exists(Path.Combine(envoi, "987654321.RSS.2026.0.pop")));
            // Export leaves no ePOP3-* working folder behind in the basket folder.
            Assert.Empty(Directory.GetDirectories(dossier, "ePOP3-*"));

            panier.RemoveFile(premier);
            // After removal, the lookup by path returns null instead of throwing.
            Assert.Null(panier.FindFileByPath(premier));
            panier.Clear();
            Assert.Equal(0, panier.FilesCount);
        }
    }
}
