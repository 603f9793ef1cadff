using System.Data;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace Encryption
{
    /// <summary>
    /// Decrypts the backup file in the working folder. The key and IV are derived from a passphrase
    /// held in the resource catalog.
    /// </summary>
    class FileCipher
    {
        /// <summary>
        /// Decrypts the backup file into a second file in the same working folder. The output file
        /// is created or overwritten.
        /// </summary>
        public static void DecryptBackupFiles()
        {
            // On choisi un mot de passe.
            List<byte[]> KeyIv = new List<byte[]>();
            // The list holds the key at index 0 and the IV at index 1.
            KeyIv = GetRijndaelKeyIVbyPassphrase(MessageCatalog.ResourceStrings.GetString(4868));

            //on dechiffre avec les valeurs obtenues
            DechiffrerFichier(KeyIv[0], KeyIv[1], Quatevia.Pmsi.ISatisfaction.Metier.Rep.Wks + MessageCatalog.ResourceStrings.GetString(4932), Quatevia.Pmsi.ISatisfaction.Metier.Rep.Wks + MessageCatalog.ResourceStrings.GetString(4962));

        }

        /// <summary>
        /// Derives the AES key and IV from the passphrase, using the passphrase's UTF-8 bytes as
        /// the salt. The same passphrase always gives the same pair, and decrypting depends on
        /// matching the pair used to encrypt.
        /// </summary>
        private static List<byte[]> GetRijndaelKeyIVbyPassphrase(string PassPhrase)
        {
            // Le paramètre PassPhrase est un mot ou une phrase qui sera utilisé comme clef.

            byte[] key2;
            byte[] iv2;
            List<byte[]> List_key_iv = new List<byte[]>();

            // Traite le mot ou la phrase en clef de l'algorithme.
            // Retourne une paire de clef et d'IV pour l'algorithme.
            var pdb = new Rfc2898DeriveBytes(PassPhrase, System.Text.Encoding.UTF8.GetBytes(PassPhrase));

            // Récupère la key de 32 bytes pour l'algorithme.
            key2 = pdb.GetBytes(32);

            // Récupère l'IV en tant que valeur de 16 bytes pour l'algorithme.
            iv2 = pdb.GetBytes(16);

            // Ajoute aux variables resources
            List_key_iv.Add(key2);
            // Order matters: callers read the key at [0] and the IV at [1]. The IV is the 16 bytes
            // that follow the 32 key bytes from the same derivation, so reordering the GetBytes
            // calls changes both values.
            List_key_iv.Add(iv2);

            return List_key_iv;
        }

        // si on veut chiffrer un fichier
        private static void ChiffrerFichier(byte[] key, byte[] iv, string fichierentree, string fichiersortie)
        {
            FileStream fsOut = new FileStream(fichiersortie, FileMode.Create);
            RijndaelManaged myRM = new RijndaelManaged
            {
                Mode = CipherMode.CBC,
                Key = key,
                IV = iv
            };

            // création du chiffreur
            ICryptoTransform icrypt = myRM.CreateEncryptor();

            // création du flux crypté en sortie
            CryptoStream cs = new CryptoStream(fsOut, icrypt, CryptoStreamMode.Write);

            // ouverture du fichier d'entrée à crypter
            FileStream fs = new FileStream(fichierentree, FileMode.OpenOrCreate);

            // lecture du fichier d'entrée puis écriture du flux crypté
            int p;
            // The file is copied one byte at a time. The CryptoStream buffers the bytes into
            // 16-byte blocks.
            while ((p = fs.ReadByte()) != -1)
            {
                cs.WriteByte((byte)p);
            }

            // fermeture des flux
            fs.Close();
            // Closing the CryptoStream writes the final padded block. It must happen before fsOut
            // is closed, or the output is truncated.
            cs.Close();
            fsOut.Close();
        }

        // pour Déchiffrer le fichier
        private static void DechiffrerFichier(byte[] key, byte[] iv, string fichierentree, string fichiersortie)
        {
            // The output file is created or overwritten before the input is opened.
            FileStream fsOut = new FileStream(fichiersortie, FileMode.Create);

            // création de l'algo sous Rijndael
            RijndaelManaged myRM = new RijndaelManaged
            {
                Mode = CipherMode.CBC,
                Key = key,
                IV = iv
            };

            // création du déchiffreur
            ICryptoTransform icrypt = myRM.CreateDecryptor();

            // création du flux en sortie
            CryptoStream cs = new CryptoStream(fsOut, icrypt, CryptoStreamMode.Write);

            // ouverture du fichier en entrée : a missing file is an error, not an empty input
            FileStream fs = null;
            try
            {
                fs = new FileStream(fichierentree, FileMode.Open);

                // lecture du fichier crypté et écriture des données déchiffrées en entrée
                int p;
                // Bytes written to the CryptoStream come out decrypted into fsOut.
                while ((p = fs.ReadByte()) != -1)
                {
                    cs.WriteByte((byte)p);
                }

                // fermeture des flux
                cs.Close();
            }
            finally
            {
                // The CryptoStream has already been closed above, which flushes the last block and
                // strips the padding. A wrong key or corrupt input can throw there, and the files
                // are closed all the same.
                if (fs != null)
                    fs.Close();
                fsOut.Close();
            }
        }
    }
}
