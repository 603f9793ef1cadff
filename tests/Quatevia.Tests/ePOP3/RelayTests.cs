using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Quatevia.ePOP3;
using Quatevia.ePOP3.Network;
using Quatevia.ePOP3.UI;
using System.Windows.Forms;
using Xunit;

namespace Quatevia.Tests.ePOP3
{
    /// <summary>Sending baskets through the ePOP3 relay server, which posts them to the ePMSI stand-in.</summary>
    [Collection("Program")]
    public class RelayTests
    {
        internal static NetworkServerDispatcher Relay(string url, out int port)
        {
            // The relay binds the port that FreePort found free and then released.
            port = TransmissionTests.FreePort();
            EPOPServerConfiguration configuration = new EPOPServerConfiguration(Path.Combine(BasketTests.NewFolder(), "ePOP3Server.xml"))
            {
                UsedIPAddress = "127.0.0.1", UsedPort = port, EpmsiURL = url, AllowAllClients = false,
            };
            configuration.AllowedClients.Add("127.0.0.1");
            // The relay's log goes to its own folder, apart from the configuration file.
            return ePOP3Server.Program.Start(configuration, Path.Combine(BasketTests.NewFolder(), "relay.log"));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ABasketOfTwoFilesGoesThroughTheRelay(bool chiffre)
        {
            // Runs once in clear and once encrypted.
            string url, recus;
            int port;
            using (TransmissionTests.Server(out url, out recus))
            using (NetworkServerDispatcher relais = Relay(url, out port))
            {
                string dossier = BasketTests.NewFolder();
                Basket panier = new Basket(dossier);
                panier.AddFile(BasketTests.Archive(dossier, "premier", "123456789", "3"));
                panier.AddFile(BasketTests.Archive(dossier, "second", "987654321", "4"));
                panier.Connect("127.0.0.1", port, "medecin", "secret", chiffre);
                NetworkClientDispatcher client = Dialogs.Field<NetworkClientDispatcher>(panier, "_nd");
                // Each side has exactly one connection, and both report the encryption flag that
                // was passed to Connect.
                Assert.Equal(chiffre, client.Listener.Connections.Single().EncryptTransmission);
                Assert.Equal(chiffre, relais.Listener.Connections.Single().EncryptTransmission);
                try
                {
                    // Disconnect sits in finally so that the connection is closed even if Transmit
                    // fails or returns false.
                    Assert.True(panier.Transmit());
                }
                finally
                {
                    panier.Disconnect();
                }
                // Two archives give two posts, so two field files.
                Assert.Equal(2, Directory.GetFiles(recus, "*.fields.txt").Length);
            }
        }

        /// <summary>A proxy over a local object, as NetworkClientProxy allows.</summary>
        private class LocalTransmitter : NetworkClientProxy
        {
            /// <summary>
            /// The proxy wraps a BasketTransmitter created in this process instead of one on a
            /// relay.
            /// </summary>
            public LocalTransmitter() : base(new BasketTransmitter()) { }

            /// <summary>
            /// NoInlining keeps Add as a separate stack frame, which CallCurrentMethod relies on,
            /// since it is given only the arguments and not the method.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Add(string name, string value) => HandleMethodCallResult(CallCurrentMethod(new object[] { name, value }), null);
        }

        [Fact]
        public void AnEmptyFileAndANullPropertyGoThroughAndALocalProxyCallsTheOverload()
        {
            string url, recus;
            int port;
            using (TransmissionTests.Server(out url, out recus))
            using (NetworkServerDispatcher relais = Relay(url, out port))
            {
                string dossier = BasketTests.NewFolder();
                string vide = Path.Combine(dossier, "vide.pop");
                // A zero-byte file, not an archive, sent through the transmitter proxy directly.
                File.WriteAllBytes(vide, new byte[0]);
                Basket panier = new Basket(dossier);
                panier.Connect("127.0.0.1", port, "medecin", "secret", false);
                try
                {
                    // The basket's private proxy is used through the transmitter interface, so
                    // fields are added one by one: login, password and the file as a FileInfo.
                    IBasketTransmitterInterface transmetteur = Dialogs.Field<BasketTransmitterProxy>(panier, "_tpx");
                    transmetteur.Add("EpmsiLogin", "medecin");
                    transmetteur.Add("EpmsiPassword", "secret");
                    transmetteur.Add("NomFichier", new FileInfo(vide));
                    Assert.Equal("OK", transmetteur.TransmitData(false));
                    // The file reaches the server with its length of 0 preserved.
                    Assert.Equal(0, new FileInfo(Directory.GetFiles(recus, "*vide.pop").Single()).Length);

                    NetworkServerInstanciatedObject objet = relais.InstanciatedObjects.Single();
                    // Calls the dispatcher's property setter for the relay's only object with a
                    // null value, and Url on the real object becomes null.
                    relais.CallPropertySet(relais.Listener.Connections.Single().Id, objet.ObjectId,
                        new NetworkMessagePropertyHeader(objet.ObjectId, "Url", typeof(string)), new NetworkMessageValue(null));
                    Assert.Null(((BasketTransmitter)objet.InstanciatedObject).Url);
                }
                finally
                {
                    panier.Disconnect();
                }
            }
            // Outside any relay, the local proxy routes Add with two strings to the matching
            // overload without throwing.
            new LocalTransmitter().Add("Commentaire", "local");
        }

        [Fact]
        public void TheRelayRefusesClientsAndObjectsItDoesNotAllowAndListensOnTheGivenPort()
        {
            string url, recus;
            int port;
            using (TransmissionTests.Server(out url, out recus))
            using (NetworkServerDispatcher relais = Relay(url, out port))
            {
                Basket panier = new Basket(BasketTests.NewFolder());
                // Vetoing every instantiation makes Connect fail while it creates its
                // BasketTransmitter, with the French message naming the type.
                relais.ObjectInstanciated += (sender, e) => e.Allow = false;
                DispatcherException refus = Assert.Throws<DispatcherException>(() => panier.Connect("127.0.0.1", port, "medecin", "secret", false));
                Assert.Equal("Impossible d'instancier un objet Quatevia.ePOP3.BasketTransmitter : ce type n'est pas disponible.", refus.Message);
                // Disconnect after a failed Connect resets the basket so it can try to connect
                // again.
                panier.Disconnect();

                relais.ServerListener.AllowedClients.Clear();
                Assert.Throws<NetworkException>(() => panier.Connect("127.0.0.1", port, "medecin", "secret", false));
                panier.Disconnect();
            }
            using (NetworkServerDispatcher autre = new NetworkServerDispatcher())
            {
                // Once the relay is disposed its port can be bound again; an empty address still
                // listens on the given port.
                autre.Listen("", port);
                Assert.Equal(port, autre.Listener.EndPoint.Port);
            }
        }

        [Fact]
        public void TheClientControlSendsAndTestsThroughTheRelayWhenNotDirect()
        {
            string url, recus;
            int port;
            using (TransmissionTests.Server(out url, out recus))
            using (Form fenetre = new Form())
            {
                ClientInterface client = new ClientInterface();
                fenetre.Controls.Add(client);
                fenetre.Show();
                ConfigurationInterface configuration = Dialogs.Field<ConfigurationInterface>(client, "configurationInterface1");
                NetworkServerDispatcher relais = Relay(url, out port);
                // The client's own ePMSI URL points at port 1, where nothing listens, so the post
                // can reach the server only through the relay's URL.
                EPOPClientConfiguration parametres = TransmissionTests.Configuration("http://127.0.0.1:1/", "secret");
                parametres.DirectConnect = false;
                parametres.EpopServerIP = "127.0.0.1";
                parametres.EpopServerPort = port;
                configuration.Configuration = parametres;
                configuration.ConfigurationToScreen();
                string dossier = BasketTests.NewFolder();
                client.AddToBasket(BasketTests.Archive(dossier, "lot", "123456789", "3"));

                // With DirectConnect false, the control sends through the relay at EpopServerIP
                // and EpopServerPort, and exactly one field file arrives.
                Assert.True(client.TransmitBasket());
                Assert.Single(Directory.GetFiles(recus, "*.fields.txt"));
                configuration.TestConnection();
                relais.Close();
                // Once the relay is closed, the connection test fails with a SocketException whose
                // code is ConnectionRefused.
                Assert.Equal(System.Net.Sockets.SocketError.ConnectionRefused, Assert.Throws<System.Net.Sockets.SocketException>(() => configuration.TestConnection()).SocketErrorCode);
                // The progress window is closed by hand because no Closing timer runs in this
                // test.
                Dialogs.Field<ClientProgressionForm>(client, "m_progressionForm").Close();
                fenetre.Close();
            }
        }
    }
}
