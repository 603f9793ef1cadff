// Stand-in for the maker's Quatevia.Pmsi.Utils library (not available): folder and date helpers.
using System;
using System.IO;

namespace Quatevia.Pmsi.Utils
{
    public static class Dossier
    {
        /// <summary>Deletes every file directly inside the folder; subfolders stay.</summary>
        public static void SupprimeFichiers(string dossier)
        {
            foreach (string fichier in Directory.GetFiles(dossier))
            {
                File.SetAttributes(fichier, FileAttributes.Normal);
                File.Delete(fichier);
            }
        }
    }

    public static class DateHeure
    {
        /// <summary>The current date and time as yyyyMMddHHmmss, for file names.</summary>
        public static string RenvoiChaine()
        {
            return DateTime.Now.ToString("yyyyMMddHHmmss");
        }
    }
}
