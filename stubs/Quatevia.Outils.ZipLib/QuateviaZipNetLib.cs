// Stand-in for the maker's zip library (not available): zip, unzip and zip with a password,
// handed on to SharpZipLib. Paths may be written with '\' as on Windows.
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace Quatevia.Outils.ZipLib
{
    public class QuateviaZipNetLib
    {
        private readonly List<string> _fichiers = new List<string>();

        /// <summary>Folder whose files, subfolders included, ZipFolder and ZipFolderWithPassword zip.</summary>
        public string FolderToZip { get; set; }
        public string ZipFileName { get; set; }
        /// <summary>Folder that Unzip extracts into.</summary>
        public string OutputFolder { get; set; }
        /// <summary>Password used by ZipFolderWithPassword, and by Zip and Unzip when set.</summary>
        public string Password { get; set; }

        /// <summary>Queues a file for the next Zip; the queue stays until EmptyLOF.</summary>
        public void AddFileToZip(string fichier)
        {
            _fichiers.Add(fichier);
        }

        public void EmptyLOF()
        {
            _fichiers.Clear();
        }

        /// <summary>Zips the queued files, each under its own name, into ZipFileName.</summary>
        public void Zip()
        {
            using (ZipOutputStream zip = new ZipOutputStream(File.Create(Local(ZipFileName))))
            {
                if (!string.IsNullOrEmpty(Password))
                {
                    zip.Password = Password;
                }
                foreach (string fichier in _fichiers)
                {
                    string chemin = Local(fichier);
                    zip.PutNextEntry(new ZipEntry(Path.GetFileName(chemin)));
                    using (FileStream fs = File.OpenRead(chemin))
                    {
                        fs.CopyTo(zip);
                    }
                    zip.CloseEntry();
                }
            }
        }

        public void ZipFolder()
        {
            new FastZip().CreateZip(Local(ZipFileName), Local(FolderToZip), true, null);
        }

        public void ZipFolderWithPassword()
        {
            new FastZip { Password = Password }.CreateZip(Local(ZipFileName), Local(FolderToZip), true, null);
        }

        public void Unzip()
        {
            new FastZip { Password = Password }.ExtractZip(Local(ZipFileName), Local(OutputFolder), null);
        }

        private static string Local(string chemin)
        {
            return chemin.Replace('\\', Path.DirectorySeparatorChar);
        }
    }
}
