// Stand-in for the maker's Quatevia.ControlIntegrite library (not available): SHA-256 hashes of
// files' bytes, used as version signatures and integrity manifests.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Quatevia.ControlIntegrite
{
    public static class ControlIntegrite
    {
        /// <summary>Hex SHA-256 of the file's bytes.</summary>
        public static string CalculHashFile(string fichier)
        {
            using (SHA256 sha = SHA256.Create())
            using (FileStream fs = File.OpenRead(fichier))
            {
                return Hex(sha.ComputeHash(fs));
            }
        }

        /// <summary>One signature over the files, in the given order: the hash of their hashes.</summary>
        public static string CalculVersion(string[] fichiers)
        {
            StringBuilder hashes = new StringBuilder();
            foreach (string fichier in fichiers)
            {
                hashes.Append(CalculHashFile(fichier));
            }
            using (SHA256 sha = SHA256.Create())
            {
                return Hex(sha.ComputeHash(Encoding.ASCII.GetBytes(hashes.ToString())));
            }
        }

        /// <summary>True when the manifest's first line is the file's hash.</summary>
        public static bool VerifieIntegrite(string fichier, string manifeste)
        {
            string attendu;
            using (StreamReader sr = new StreamReader(manifeste))
            {
                attendu = (sr.ReadLine() ?? string.Empty).Trim();
            }
            return string.Equals(attendu, CalculHashFile(fichier), StringComparison.OrdinalIgnoreCase);
        }

        private static string Hex(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", string.Empty);
        }
    }
}
