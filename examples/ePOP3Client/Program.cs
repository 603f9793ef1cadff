using System;
using System.Windows.Forms;
using Quatevia.ePOP3.UI;

namespace ePOP3Client
{
    /// <summary>
    /// A window hosting ePOP3's ClientInterface, which holds the basket and, below it, the
    /// ConfigurationInterface of the connection.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            ClientInterface client = new ClientInterface();
            Form fenetre = new Form { Text = "ePOP3 - Client", ClientSize = client.Size };
            fenetre.Controls.Add(client);
            Application.Run(fenetre);
        }
    }
}
