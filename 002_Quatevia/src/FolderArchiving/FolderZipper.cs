using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Windows.Forms;
using Quatevia.Outils.ZipLib;
using Quatevia.Pmsi.ISatisfaction.Metier;
using Quatevia.Pmsi.Utils;
namespace FolderArchiving
{
    class FolderZipper
    {
        /// <summary>
        /// Compression avec mot de passe du fichier passé en premier paramètre dans le répertoire cible
        /// </summary> 
        /// <param name="pathFile"></param>
        /// <param name="targetPath"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool ZipFileWithPassword(string pathFile, string targetPath)
        {
            /*Cela retourne FALSE si :
             * - Erreur à l'instanciation de la DLL ;
             * - Paramètre manquant dans le zip à générer
             * - Erreur de zip */
            QuateviaZipNetLib oZip;
            try
            {
                // Created inside the try so that a failure to load the zip library is also shown
                // and turned into false.
                oZip = new QuateviaZipNetLib();

                string cPathWorkZip = Rep.Wks + Strings.ZipWorkFolder();
                // The work folder is either created or emptied, so the copied file below is the
                // only thing in it when the folder is zipped.
                if (!Directory.Exists(cPathWorkZip))
                {
                    Directory.CreateDirectory(cPathWorkZip);
                }
                else
                {
                    //Suppression des fichiers du repertoire de zip (au cas où)  
                    Dossier.SupprimeFichiers(cPathWorkZip);
                }

                // File.Copy does not overwrite an existing file, so this relies on the folder
                // having been emptied just above.
                File.Copy(pathFile, cPathWorkZip + Moteur.ChaineRacineNomFichier + Strings.ZipCopiedFileExtension());
                //On affecte le nom du fichier au zip
                oZip.FolderToZip = cPathWorkZip;
                // targetPath is concatenated as is, so it has to end with a directory separator.
                oZip.ZipFileName = targetPath + Moteur.ChaineRacineNomFichier + Strings.ZipFileExtension();
                oZip.Password = Moteur.ChaineMotDePasse;
                oZip.AddFileToZip(pathFile);

                //on lance le packaging
                oZip.ZipFolderWithPassword();
                return true;
            }
            catch (Exception ex)
            {
                /* En cas d'erreur de création de l'instance zip, il n'y a pas de dossier temporaire à supprimé */
                //Affichage de l'exception
                string msg = string.Format(Strings.ZipErrorFormat(), System.Environment.NewLine, ex.Message);

                MessageBox.Show(msg, Strings.ZipErrorTitle(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
        }

    }
}
