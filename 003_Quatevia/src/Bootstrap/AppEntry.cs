/*
 * Starts the Windows Forms application as a single instance. A named mutex, requested as initially
 * owned, shows whether another process already holds it. Only the first instance prepares its
 * working directories, runs startup initialization and shows the main form, and later launches
 * only display a warning box.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Threading;
using Quatevia.Pmsi.ISatisfaction.Metier;

namespace Bootstrap {
    internal static class AppEntry {
        /// <summary>
        /// Point d'entrée principal de l'application.
        /// </summary>
        [STAThread]
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Main() {
            bool createdNew;
            string mutexName = ResourceStrings.StringTable.nXAgGhLoS(33056);
            // createdNew is true only when this call created the mutex, so a second launch gets
            // false and takes the else branch.
            Mutex mutex = new Mutex(true, mutexName, out createdNew);
            if (createdNew) {
                Rep.RecalculeRepertoire();
                // A false result from InitialiserRepTravailSvg only shows a message, and startup
                // carries on.
                if(Quatevia.Pmsi.ISatisfaction.Metier.Init.InitialiserRepTravailSvg() == false) {
				    MessageBox.Show (ResourceStrings.StringTable.nXAgGhLoS(33150));
			    }
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Utilities.Startup.StartupHelper.Initialize();
                Application.Run(new Quatevia.Pmsi.ISatisfaction.UI.frmIsatisf());
                // Runs after Application.Run returns when the main form closes, giving up
                // ownership of the mutex.
                mutex.ReleaseMutex();
            }
            else {
                MessageBox.Show(ResourceStrings.StringTable.nXAgGhLoS(33232), ResourceStrings.StringTable.nXAgGhLoS(33332), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }
    }
}
