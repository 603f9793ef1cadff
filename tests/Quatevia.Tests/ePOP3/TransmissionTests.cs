/*
 * Provides the loopback helpers that the other test classes share: FreePort, Server, which runs
 * EpmsiServer.Server for medecin/secret, and Configuration for a direct client configuration.
 * Closing is a timer that reads and hides each finished progress window, as a user would. The
 * tests send a basket with a wrong password, and send through the "Envoyer" button two archives
 * that split into three posts. They also run the connection test against a live server and then a
 * stopped one.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Quatevia.ePOP3;
using Quatevia.ePOP3.UI;
using Xunit;

namespace Quatevia.Tests.ePOP3
{
    /// <summary>Sending baskets over HTTP to the ePMSI stand-in on loopback.</summary>
    [Collection("Program")]
    public class TransmissionTests
    {
        internal static int FreePort()
        {
            // Port 0 lets the system choose a free port; the listener is stopped at once so that
            // the caller can bind that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>The stand-in, started for user "medecin" with password "secret".</summary>
        internal static EpmsiServer.Server Server(out string url, out string folder)
        {
            int port = FreePort();
            url = "http://127.0.0.1:" + port + "/";
            folder = BasketTests.NewFolder();
            // The server accepts only this user and password and writes what it receives into
            // folder.
            EpmsiServer.Server server = new EpmsiServer.Server(port, "medecin", "secret", folder);
            server.Start();
            return server;
        }

        internal static EPOPClientConfiguration Configuration(string url, string password)
        {
            return new EPOPClientConfiguration(Path.Combine(BasketTests.NewFolder(), "Config.xml"))
            {
                DirectConnect = true, EpmsiURL = url, EpmsiUser = "medecin", EpmsiPassword = password,
            };
        }

        /// <summary>The user closes each progress window once its transmission is over, after the test has read it.</summary>
        internal static Timer Closing(Action<string, string> read)
        {
            // Every 100 ms on the UI thread the timer looks for progress windows whose
            // transmission is over.
            Timer fermeture = new Timer { Interval = 100 };
            fermeture.Tick += delegate
            {
                // Only finished windows that are still visible are taken, so each one is read
                // once; ToList takes a snapshot before any window is hidden.
                foreach (ClientProgressionForm progression in Application.OpenForms.OfType<ClientProgressionForm>().Where(f => f.Terminated && f.Visible).ToList())
                {
                    // Hands over the last line of the message list and the details text, which
                    // holds the server's reply.
                    read(Dialogs.Field<ListBox>(progression, "lstMessages").Items.Cast<object>().Last().ToString(), Dialogs.Field<TextBox>(progression, "txtDetails").Text);
                    progression.Hide();
                }
            };
            fermeture.Start();
            return fermeture;
        }

        [Fact]
        public void AWrongPasswordIsRefusedAndTheServersAnswerShown()
        {
            string url, recus, derniere = null, details = null;
            using (Server(out url, out recus))
            using (Closing((ligne, detail) => { derniere = ligne; details = detail; }))
            {
                string dossier = BasketTests.NewFolder();
                Basket panier = new Basket(dossier);
                panier.AddFile(BasketTests.Archive(dossier, "lot", "123456789", "3"));

                // The password "faux" is refused, so TransmitBasket returns false, shows the
                // generic error line and puts the server's own refusal in the details.
                Assert.False(ClientTransmitter.TransmitBasket(panier, Configuration(url, "faux")));
                Assert.Equal("Erreur : Le client n'a pas pu transmettre le fichier à ePMSI, ePMSI a répondu par un code d'erreur.", derniere);
                Assert.Equal("ERREUR : identifiant ou mot de passe refusé pour l'utilisateur medecin", details);
                // A refused login leaves nothing in the server's folder.
                Assert.Empty(Directory.GetFiles(recus));
            }
        }

        [Fact]
        public void EnvoyerPostsEachPartOfEachFileWithTheLoginAndLeavesNothingToAskOrClean()
        {
            string url, recus, derniere = null;
            string travail = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // Counts the ePOP3-* working folders before the test so the count afterwards proves
            // that none is left behind.
            int dossiers = Directory.GetDirectories(travail, "ePOP3-*").Length;
            using (Server(out url, out recus))
            using (Closing((ligne, detail) => derniere = ligne))
            using (Form fenetre = new Form())
            {
                string dossier = BasketTests.NewFolder();
                ClientInterface client = new ClientInterface();
                fenetre.Controls.Add(client);
                fenetre.Show();
                ConfigurationInterface configuration = Dialogs.Field<ConfigurationInterface>(client, "configurationInterface1");
                configuration.Configuration = Configuration(url, "secret");
                configuration.ConfigurationToScreen();
                // The 6,000,000-byte archive splits into two parts and the small one stays whole,
                // so three posts are expected.
                client.AddToBasket(BasketTests.Archive(dossier, "gros", "123456789", "3", 6000000));
                client.AddToBasket(BasketTests.Archive(dossier, "petit", "987654321", "4"));

                // "Envoyer", then the window closes without asking about the batch.
                Assert.Empty(Dialogs.Answer(() => { Dialogs.Click(client, "sendBasketButton"); fenetre.Close(); }));
                Assert.True(fenetre.IsDisposed);
                Assert.Equal("Traitement du panier terminé !", derniere);
                Assert.Equal(dossiers, Directory.GetDirectories(travail, "ePOP3-*").Length);

                // Sorting the names puts the two parts of the large archive before the small one,
                // which is the order the NomFichier list expects.
                string[] champs = Directory.GetFiles(recus, "*.fields.txt").OrderBy(f => f).ToArray();
                Assert.Equal(3, champs.Length);
                foreach (string fichier in champs)
                {
                    string[] lignes = File.ReadAllLines(fichier);
                    Assert.Contains("EpmsiLogin=medecin", lignes);
                    // Each field file sits beside the received file of the same name without the
                    // .fields.txt suffix.
                    Assert.True(File.Exists(fichier.Substring(0, fichier.Length - ".fields.txt".Length)));
                }
                // Posted names follow Application.Year.Period[.Part].pop, with the part number
                // only on split archives.
                Assert.Equal(new[] { "NomFichier=TESTPMSI.2026.3.0.pop", "NomFichier=TESTPMSI.2026.3.1.pop", "NomFichier=TESTPMSI.2026.4.pop" },
                    champs.Select(f => File.ReadAllLines(f).Single(l => l.StartsWith("NomFichier="))));
                Assert.Contains("ArchivePatientFinessNumber=987654321", File.ReadAllLines(champs[2]));
            }
        }

        /// <summary>
        /// The configuration control outlives the server: the test passes while the server runs and
        /// throws NetworkException once it is disposed, as this is a direct connection and not
        /// through the relay.
        /// </summary>
        [Fact]
        public void TheConnectionTestPassesWhileTheServerRunsAndFailsOnceItStops()
        {
            string url, recus;
            ConfigurationInterface configuration = new ConfigurationInterface();
            using (Form fenetre = new Form())
            {
                fenetre.Controls.Add(configuration);
                fenetre.Show();
                using (Server(out url, out recus))
                {
                    configuration.Configuration = Configuration(url, "secret");
                    configuration.ConfigurationToScreen();
                    configuration.TestConnection();
                }
                Assert.Throws<Quatevia.ePOP3.Network.NetworkException>(() => configuration.TestConnection());
                fenetre.Close();
            }
        }
    }
}
