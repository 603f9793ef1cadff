/*
 * Drives the two Windows Forms client controls inside a shown Form, reaching their private fields
 * through Dialogs. Dialogs also clicks buttons by field name and answers the message boxes that
 * pop up. ClientInterface is checked for how its grid follows basket changes and for generating
 * the basket into a folder. ConfigurationInterface is checked for moving values between screen,
 * object and XML file, and for rejecting an out-of-range port. The shared "Program" collection
 * keeps these tests from running in parallel with the other classes of that collection.
 */
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Quatevia.ePOP3;
using Quatevia.ePOP3.Api.Common;
using Quatevia.ePOP3.UI;
using Xunit;

namespace Quatevia.Tests.ePOP3
{
    /// <summary>The two client controls, hosted in a window as the example program hosts them.</summary>
    [Collection("Program")]
    public class ControlsTests
    {
        [Fact]
        public void TheClientControlAddsRemovesClearsAndGeneratesTheBasket()
        {
            string dossier = BasketTests.NewFolder();
            string premier = BasketTests.Archive(dossier, "premier", "123456789", "3");
            string second = BasketTests.Archive(dossier, "second", "987654321", "4");
            using (Form fenetre = new Form())
            {
                ClientInterface client = new ClientInterface();
                fenetre.Controls.Add(client);
                fenetre.Show();
                client.AddToBasket(premier);
                client.AddToBasket(second);
                // Each grid row shows id, Finess, display period and archive path, in that column
                // order.
                DataGridView grille = Dialogs.Field<DataGridView>(client, "basketDataGridVw");
                Assert.Equal(new[] { "1|123456789|2026/03|" + premier, "2|987654321|2026/04|" + second },
                    grille.Rows.Cast<DataGridViewRow>().Select(r => string.Join("|", r.Cells.Cast<DataGridViewCell>().Select(c => c.Value))));

                // "Retirer" on the chosen row of the grid sorted by its header, confirmed.
                grille.Sort(grille.Columns[0], ListSortDirection.Descending);
                grille.CurrentCell = grille.Rows[0].Cells[0];
                // Removal asks for confirmation; answering Yes lets it go through, leaving only id
                // 1.
                Dialogs.Answer(() => Dialogs.Click(client, "suppressionButton"), DialogResult.Yes);
                Assert.Equal(new object[] { "1" }, grille.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[0].Value));

                string envoi = Path.Combine(dossier, "envoi");
                Directory.CreateDirectory(envoi);
                // The export is already on disk before the folder is opened, so the file check
                // below holds even when opening throws Win32Exception.
                try
                {
                    client.GenerateBasket(envoi);
                }
                catch (Win32Exception)
                {
                    // The generated folder is then opened with the shell, which this machine lacks.
                }
                // Only the first archive is left in the basket, so the folder holds one file named
                // Finess.Type.Year.Period.pop.
                Assert.Equal(new[] { "123456789.RSS.2026.3.pop" }, Directory.GetFiles(envoi).Select(Path.GetFileName));

                // Clearing also asks for confirmation before it empties the grid.
                Dialogs.Answer(() => Dialogs.Click(client, "clearBasketButton"), DialogResult.Yes);
                Assert.Equal(0, grille.Rows.Count);
                fenetre.Close();
            }
        }

        [Fact]
        public void TheConfigurationControlGoesToAndFromTheScreenAndTheFileAndRefusesAWrongPort()
        {
            string fichier = Path.Combine(BasketTests.NewFolder(), "Config.xml");
            using (Form fenetre = new Form())
            {
                ConfigurationInterface configuration = new ConfigurationInterface();
                fenetre.Controls.Add(configuration);
                fenetre.Show();
                // The ePMSI user, password and URL are set on the object directly; the values the
                // screen does not overwrite must survive the round trip.
                configuration.Configuration = new EPOPClientConfiguration(fichier) { EpmsiUser = "eu", EpmsiPassword = "epmsi-secret", EpmsiURL = "http://127.0.0.1:8099/" };
                Dialogs.Field<RadioButton>(configuration, "rbDirect").Checked = true;
                Dialogs.Field<TextBox>(configuration, "tbEpopServerIP").Text = "127.0.0.1";
                TextBox port = Dialogs.Field<TextBox>(configuration, "tbEpopServerPort");

                // 70000 is out of range, so reading the screen throws InputControlException
                // pointing at the port box, with a message that ends in 65536.
                port.Text = "70000";
                InputControlException refus = Assert.Throws<InputControlException>(() => configuration.ConfigurationFromScreen(true));
                Assert.Same(port, refus.InputControl);
                Assert.Equal("IPMessage#348" + 65536, refus.Message);

                port.Text = "4000";
                Dialogs.Field<CheckBox>(configuration, "cbCryptTransmission").Checked = true;
                Dialogs.Field<CheckBox>(configuration, "cbControlProxy").Checked = true;
                Dialogs.Field<TextBox>(configuration, "txProxyAddress").Text = "proxy.local";
                Dialogs.Field<TextBox>(configuration, "txProxyPort").Text = "8080";
                Dialogs.Field<CheckBox>(configuration, "cbProxtAutentification").Checked = true;
                Dialogs.Field<TextBox>(configuration, "txProxyUser").Text = "pu";
                Dialogs.Field<TextBox>(configuration, "txProxyPassword").Text = "proxy-secret";
                // The same read now succeeds with port 4000 and the proxy and encryption boxes
                // ticked; ConfigurationToFile then saves the result.
                configuration.ConfigurationFromScreen(true);
                configuration.ConfigurationToFile();

                // Back from the file, the passwords not in clear there.
                string texte = File.ReadAllText(fichier);
                Assert.DoesNotContain("proxy-secret", texte);
                Assert.DoesNotContain("epmsi-secret", texte);
                // A fresh object on the same file is read back, and the port box is emptied first
                // so that "4000" can only come from ConfigurationToScreen.
                configuration.Configuration = new EPOPClientConfiguration(fichier);
                port.Text = string.Empty;
                configuration.ConfigurationToScreen();
                Assert.Equal("4000", port.Text);
                Assert.True(Dialogs.Field<RadioButton>(configuration, "rbDirect").Checked);
                EPOPClientConfiguration relue = configuration.Configuration;
                // Thirteen values come back from the file; with rbDirect ticked, DirectConnect is
                // read as false, and both passwords return in clear text.
                Assert.Equal(new object[] { false, "127.0.0.1", 4000, true, "proxy.local", 8080, true, "pu", "proxy-secret", "eu", "epmsi-secret", "http://127.0.0.1:8099/", true },
                    new object[] { relue.DirectConnect, relue.EpopServerIP, relue.EpopServerPort, relue.UseProxy, relue.ProxyHost, relue.ProxyPort,
                        relue.UseProxyAutentification, relue.ProxyUser, relue.ProxyPassword, relue.EpmsiUser, relue.EpmsiPassword, relue.EpmsiURL, relue.EncryptTransmission });

                // Detecting the proxy, shown with the web service, on a machine that has none leaves it unticked and empty.
                Dialogs.Field<RadioButton>(configuration, "rbWebService").Checked = true;
                // With the web-service option chosen, detection on a machine without a proxy
                // leaves the proxy box unticked and the address empty.
                Dialogs.Click(configuration, "btnDetectProxy");
                Assert.False(Dialogs.Field<CheckBox>(configuration, "cbControlProxy").Checked);
                Assert.Equal(string.Empty, Dialogs.Field<TextBox>(configuration, "txProxyAddress").Text);
                fenetre.Close();
            }
        }
    }
}
