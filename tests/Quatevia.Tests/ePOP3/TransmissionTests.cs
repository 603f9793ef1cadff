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

        [Fact]
        public void EachPartOfEachFileIsPostedWithTheLoginAndItsOwnFields()
        {
            string url, recus;
            using (Server(out url, out recus))
            {
                string dossier = BasketTests.NewFolder();
                Basket panier = new Basket(dossier);
                panier.AddFile(BasketTests.Archive(dossier, "gros", "123456789", "3", 6000000));
                panier.AddFile(BasketTests.Archive(dossier, "petit", "987654321", "4"));
                panier.Connect(url, "medecin", "secret", false, "", 0, false, "", "");

                Assert.True(panier.Transmit());
                string[] champs = Directory.GetFiles(recus, "*.fields.txt").OrderBy(f => f).ToArray();
                Assert.Equal(3, champs.Length);
                foreach (string fichier in champs)
                {
                    string[] lignes = File.ReadAllLines(fichier);
                    Assert.Contains("EpmsiLogin=medecin", lignes);
                    Assert.Single(lignes, l => l.StartsWith("NomFichier="));
                    Assert.True(File.Exists(fichier.Substring(0, fichier.Length - ".fields.txt".Length)));
                }
                Assert.Equal(new[] { "NomFichier=TESTPMSI.2026.3.0.pop", "NomFichier=TESTPMSI.2026.3.1.pop", "NomFichier=TESTPMSI.2026.4.pop" },
                    champs.Select(f => File.ReadAllLines(f).Single(l => l.StartsWith("NomFichier="))));
                Assert.Contains("ArchivePatientFinessNumber=987654321", File.ReadAllLines(champs[2]));
            }
        }

        [Fact]
        public void AWrongPasswordIsRefusedAndTheServersAnswerShown()
        {
            string url, recus;
            using (Server(out url, out recus))
            using (Timer fermeture = new Timer { Interval = 100 })
            {
                string dossier = BasketTests.NewFolder();
                Basket panier = new Basket(dossier);
                panier.AddFile(BasketTests.Archive(dossier, "lot", "123456789", "3"));
                string[] lignes = null;
                string details = null;
                // The user closes the progress window once the transmission is over.
                fermeture.Tick += delegate
                {
                    foreach (ClientProgressionForm progression in Application.OpenForms.OfType<ClientProgressionForm>().Where(f => f.Terminated && f.Visible).ToList())
                    {
                        lignes = progression.Messages;
                        details = Dialogs.Field<TextBox>(progression, "txtDetails").Text;
                        progression.Hide();
                    }
                };
                fermeture.Start();

                Assert.False(ClientTransmitter.TransmitBasket(panier, Configuration(url, "faux")));
                Assert.Equal("Erreur : Le client n'a pas pu transmettre le fichier à ePMSI, ePMSI a répondu par un code d'erreur.", lignes.Last());
                Assert.Equal("ERREUR : identifiant ou mot de passe refusé pour l'utilisateur medecin", details);
                Assert.Empty(Directory.GetFiles(recus));
            }
        }

        [Fact]
        public void TheClientControlSendsItsBasketAndShowsTheProgress()
        {
            string url, recus;
            using (Server(out url, out recus))
            using (Form fenetre = new Form())
            {
                string dossier = BasketTests.NewFolder();
                ClientInterface client = new ClientInterface();
                fenetre.Controls.Add(client);
                fenetre.Show();
                ConfigurationInterface configuration = Dialogs.Field<ConfigurationInterface>(client, "configurationInterface1");
                configuration.Configuration = Configuration(url, "secret");
                configuration.ConfigurationToScreen();
                client.AddToBasket(BasketTests.Archive(dossier, "premier", "123456789", "3"));
                client.AddToBasket(BasketTests.Archive(dossier, "second", "987654321", "4"));

                Assert.True(client.TransmitBasket());
                ClientProgressionForm progression = Dialogs.Field<ClientProgressionForm>(client, "m_progressionForm");
                Application.DoEvents();
                Assert.Equal("Traitement du panier terminé !", progression.Messages.Last());
                Assert.True(progression.Terminated);
                Assert.Equal(2, Directory.GetFiles(recus, "*.fields.txt").Length);
                progression.Close();
                fenetre.Close();
            }
        }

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
