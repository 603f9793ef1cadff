/*
 * Holds the application's folder paths as static strings: the start-up folder, AppData, the
 * documentation folder, and a working folder with its bd, log, wks, exporter, sauvIn, sauvOut and
 * backup subfolders. The static constructor fills the paths that depend only on the start-up
 * folder and AppData. RepTravail is unset at that point, so its subfolders start as bare "\name"
 * strings. Each RecalculeRepertoire overload sets RepTravail and rebuilds the paths derived from
 * it, so callers must call one before they read those paths. No code here creates any folder.
 */
using System;
using System.Windows.Forms;



using System.Runtime.CompilerServices;

namespace Quatevia.Pmsi.ISatisfaction.Metier
{
    public class Rep
    {

        // Démarrage Utilisé pour savoir si l'on est en mode update ou mode actif ISS Il est calculé au démarrage du prog
        public static string Demarrage;
        



        public static string RepTravail;
        public static string RepSauvegarde;

        public static string AppData;
        public static string Sys;
        public static string Doc;

        public static string Sauvegarde;

        public static string Bd;
        public static string Exporter;
        public static string Wks;
       
        public static string Log;

        public static string SauvIn;
        public static string SauvOut;

        static Rep()
        {
            Demarrage = Application.StartupPath + "\\";
            AppData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\";
            Sys = Application.StartupPath + "\\Sys";
            Doc = Demarrage + "\\doc";
            // RepTravail is still null here, and C# joins null as an empty string. These paths
            // therefore start as "\Sauvegarde", "\bd" and so on until RecalculeRepertoire runs.
            Sauvegarde = RepTravail + "\\Sauvegarde";
            Bd = RepTravail + "\\bd";
            Exporter = RepTravail + "\\exporter";
            Wks = RepTravail + "\\wks";
            Log = RepTravail + "\\log";
            SauvIn = RepTravail + "\\sauvIn";
            SauvOut = RepTravail + "\\sauvOut";
        }

        // --------------------
        // Méthodes génériques
        // --------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RecalculeRepertoire()
        {

            // The working folder is rooted in the user's roaming AppData. AppData already ends
            // with a backslash, so the result contains two separators in a row before "Quatevia".
            RepTravail = AppData + "\\Quatevia\\ISatisfaction";
            Sys = Demarrage + "\\Sys";




            Sauvegarde = RepTravail + "\\Sauvegarde";

            Bd = RepTravail + "\\bd";
            Exporter = RepTravail + "\\exporter";

            Wks = RepTravail + "\\wks";
            Log = RepTravail + "\\log";

            SauvIn = RepTravail + "\\sauvIn";
            SauvOut = RepTravail + "\\sauvOut";

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RecalculeRepertoire(string monRepTravail)
        {
        
            // RepTravail gets a trailing backslash here, so subfolders are appended without one:
            // "D:\w" gives Bd "D:\w\bd". The backup folder is named "sauve", and Wks keeps its
            // previous value.
            RepTravail = monRepTravail + "\\";

            Sys = Demarrage + "\\Sys";
            Sauvegarde = RepTravail + "sauve";
            Bd = RepTravail + "bd";
            Exporter = RepTravail + "exporter";
            Log = RepTravail + "log";
            SauvIn = RepTravail + "sauvIn";
            SauvOut = RepTravail + "sauvOut";

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RecalculeRepertoire(string monRepTravail, String monRepSauvegarde)
        {
        
            // Sys moves under the working folder instead of the start-up folder. Sauvegarde goes
            // under a separate root, so ("D:\w", "E:\s") gives Bd "D:\w\bd" and Sauvegarde
            // "E:\s\sauve". RepSauvegarde is set only by this overload.
            RepTravail = monRepTravail + "\\";
            RepSauvegarde = monRepSauvegarde + "\\";


            Sys = RepTravail + "sys";
            Sauvegarde = RepSauvegarde + "sauve"; // Différent : besoin particulier sauvegarde devodernier qui n'est pas effacé
            Bd = RepTravail + "bd";
            Log = RepTravail + "log";
            Wks = RepTravail + "wks";
            SauvIn = RepTravail + "sauvIn";
            SauvOut = RepTravail + "sauvOut";
            Exporter = RepTravail + "exporter";

        }


    
}
}
