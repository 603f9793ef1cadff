/*
 * Tests that an ePOP archive built by BasketTests.Archive can be checked and read, and that it is
 * refused once its Desc.Xml comes from another archive. They also test that an archive over
 * 5,120,000 bytes is split into numbered .pop parts while a small one is sent whole, and that the
 * server configuration survives a save and reload. Each ePOPArchive that reads or sends gets its
 * own RepertoireTemporaire, created before the first call.
 */
using System.IO;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;
using Quatevia.ePOP3;
using Xunit;

namespace Quatevia.Tests.ePOP3
{
    public class ArchiveTests
    {
        [Fact]
        public void AnArchiveIsBuiltCheckedReadAndRefusedOnceAltered()
        {
            string dossier = BasketTests.NewFolder();
            string epop = BasketTests.Archive(dossier, "lot", "123456789", "5");
            // The reader works in a folder apart from the one Archive used to build the file, so
            // nothing read here can come from the build's leftovers.
            ePOPArchive lecture = new ePOPArchive { RepertoireTemporaire = Path.Combine(dossier, "lecture") };
            Directory.CreateDirectory(lecture.RepertoireTemporaire);

            // verifieArchive comes before recupereInfosArchive, and both must succeed on the
            // untouched file; the fields then equal what Archive wrote, with Commentaire being
            // "Envoi " plus the name.
            Assert.True(lecture.verifieArchive(epop));
            Assert.True(lecture.recupereInfosArchive(epop));
            Assert.Equal("123456789", lecture.Finess);
            Assert.Equal("5", lecture.Periode);
            Assert.Equal("Envoi lot", lecture.Commentaire);

            // The descriptor of another archive: its manifest no longer matches.
            string autre = BasketTests.Archive(dossier, "autre", "111111111", "6");
            // Rebuilds the archive entry by entry under the same names, taking only Desc.Xml from
            // the other archive, so the data is intact and just the descriptor disagrees with the
            // manifest.
            string melange = Path.Combine(dossier, "melange.epop");
            using (ZipFile source = new ZipFile(epop))
            using (ZipFile remplacement = new ZipFile(autre))
            using (ZipOutputStream sortie = new ZipOutputStream(File.Create(melange)))
            {
                foreach (ZipEntry entree in source)
                {
                    ZipFile origine = entree.Name == "Desc.Xml" ? remplacement : source;
                    // A new entry made from the name alone lets the output stream work out size
                    // and CRC from the copied bytes instead of carrying over the source's values.
                    sortie.PutNextEntry(new ZipEntry(entree.Name));
                    origine.GetInputStream(origine.GetEntry(entree.Name)).CopyTo(sortie);
                }
            }
            // A mismatch makes verifieArchive return false rather than throw.
            Assert.False(lecture.verifieArchive(melange));
        }

        [Fact]
        public void AnArchiveOverThePartSizeIsSentIn5120000BytePartsAndASmallOneInOne()
        {
            string dossier = BasketTests.NewFolder();
            // Random bytes barely compress, so a 6,000,000-byte data file gives an .epop larger
            // than one 5,120,000-byte part, hence two parts.
            string gros = BasketTests.Archive(dossier, "gros", "123456789", "5", 6000000);
            ePOPArchive envoi = new ePOPArchive { RepertoireTemporaire = Path.Combine(dossier, "envoi") };
            Directory.CreateDirectory(envoi.RepertoireTemporaire);

            Assert.True(envoi.genereFichierePMSI(gros, Path.Combine(dossier, "gros"), "SIGNATURE", false, ""));
            // Parts are named base.N.pop next to the given base path; sorting by name puts part 0
            // first so the index i matches the part number.
            string[] parties = Directory.GetFiles(dossier, "gros.*.pop").Select(Path.GetFileName).OrderBy(n => n).ToArray();
            Assert.Equal(new[] { "gros.0.pop", "gros.1.pop" }, parties);
            ePOPArchive partie = new ePOPArchive { RepertoireTemporaire = Path.Combine(dossier, "partie") };
            Directory.CreateDirectory(partie.RepertoireTemporaire);
            for (int i = 0; i < 2; i++)
            {
                // Each part carries the part count "2", its 0-based number and the signature; its
                // data entry is named from the 1-based number, so part 0 holds "1.pop" and part 1
                // holds "2.pop".
                Assert.True(partie.recupereInfosArchive(Path.Combine(dossier, parties[i])));
                Assert.Equal("2", partie.NbPartiesArchive);
                Assert.Equal(i.ToString(), partie.NumeroArchive);
                Assert.Equal("SIGNATURE", partie.SignaturePOP);
                Assert.Equal((i + 1) + ".pop", partie.DatafileName);
                using (ZipFile zip = new ZipFile(Path.Combine(dossier, parties[i])))
                {
                    long taille = zip.GetEntry(partie.DatafileName).Size;
                    // The first part is filled to exactly 5,120,000 bytes and the second holds the
                    // remainder, which is smaller.
                    Assert.True(i == 0 ? taille == 5120000 : taille < 5120000);
                }
            }

            // A small archive goes in one part, whose descriptor names the archive sent.
            string petit = BasketTests.Archive(dossier, "petit", "123456789", "5");
            // The 1000-byte archive fits in one part, written as petit.pop without a part number.
            Assert.True(envoi.genereFichierePMSI(petit, Path.Combine(dossier, "petit"), "SIGNATURE", false, ""));
            Assert.True(partie.recupereInfosArchive(Path.Combine(dossier, "petit.pop")));
            // A single part carries NumeroArchive "99", and DatafileName is the full path of the
            // archive that was sent instead of a numbered entry.
            Assert.Equal("99", partie.NumeroArchive);
            Assert.Equal(petit, partie.DatafileName);
        }
    }

    public class ConfigurationTests
    {
        [Fact]
        public void TheServerConfigurationComesBackFromItsFileWithThePasswordEncrypted()
        {
            string fichier = Path.Combine(BasketTests.NewFolder(), "Server.xml");
            EPOPServerConfiguration configuration = new EPOPServerConfiguration(fichier)
            {
                UsedPort = 4001, UseProxy = true, ProxyHost = "proxy.local", ProxyPort = 3128,
                UseProxyAutentification = true, ProxyUser = "pu", ProxyPassword = "proxy-secret",
                EpmsiURL = "http://127.0.0.1:8099/", AllowAllClients = false,
            };
            configuration.AllowedClients.Add("127.0.0.1");
            // Saving writes every property to the XML file, with the proxy password stored so that
            // its clear text never appears in the file.
            configuration.SaveToFile();

            Assert.DoesNotContain("proxy-secret", File.ReadAllText(fichier));
            EPOPServerConfiguration relue = new EPOPServerConfiguration(fichier);
            // The second instance only knows the file path until LoadFromFile is called, which
            // restores all nine values and decrypts the password back to clear text.
            relue.LoadFromFile();
            Assert.Equal(new object[] { 4001, true, "proxy.local", 3128, true, "pu", "proxy-secret", "http://127.0.0.1:8099/", false },
                new object[] { relue.UsedPort, relue.UseProxy, relue.ProxyHost, relue.ProxyPort, relue.UseProxyAutentification, relue.ProxyUser,
                    relue.ProxyPassword, relue.EpmsiURL, relue.AllowAllClients });
            Assert.Equal(new[] { "127.0.0.1" }, relue.AllowedClients);
        }
    }
}
