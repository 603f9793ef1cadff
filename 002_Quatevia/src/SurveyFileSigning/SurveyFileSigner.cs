/*
 * Prepends a signature header line to the patient survey export file. The header joins the
 * facility number, the patient count padded to four digits, the year, the draw number and the
 * application signature. It then appends a Base64 MD5 hash of those fields plus a salt. The file
 * is rewritten as the header followed by its previous content, and any failure is shown in a
 * warning box and returns false.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using Quatevia.Pmsi.ISatisfaction.Metier;

namespace SurveyFileSigning
{
    class SurveyFileSigner
    {
        /// <summary>
        /// Méthode permettant d'ajouter l'entête du fichier Patient/instance/sondage
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool AppendSignatureToFile()
        {
            StreamReader streamPFileRead = null;
            StreamWriter streamPFileWrite = null;
            string sInLines = string.Empty;

            try
            {
                // The count is padded with zeros, so 37 becomes "0037"; counts above 9999 keep all
                // their digits and lengthen the header.
                sInLines = Moteur.ChaineNoFiness + Moteur.EntierNbPatFicExport.ToString().PadLeft(4, '0') + Moteur.Annee + Moteur.NumTirage + Moteur.ChaineSignatureApplication;
                MD5CryptoServiceProvider provider = new MD5CryptoServiceProvider();
                // The hash covers only the fields plus the salt, because it is computed before
                // being appended, so a checker must recompute it the same way.
                string HashPassword = Convert.ToBase64String(provider.ComputeHash(System.Text.Encoding.UTF8.GetBytes(sInLines + Strings.SignatureSalt())));

                // The whole file is read and closed first because the writer below opens the same
                // path with append false, which truncates it.
                streamPFileRead = new StreamReader(Moteur.FicPatientsInstSondage);
                string strFile = streamPFileRead.ReadToEnd();
                streamPFileRead.Close();

                sInLines += HashPassword;

                // Encoding.UTF8 writes a byte-order mark, and the file is re-encoded as UTF-8
                // whatever its original encoding.
                streamPFileWrite = new StreamWriter(Moteur.FicPatientsInstSondage, false, System.Text.Encoding.UTF8);
                streamPFileWrite.WriteLine(sInLines);
                streamPFileWrite.Write(strFile);
                return true;
            }
            catch (Exception ex)
            {
                //On construit le message d'erreur et on affiche dans une frmAlerte
                string msg = string.Format(Strings.SignatureErrorFormat(), Environment.NewLine, ex.Message);

                MessageBox.Show(msg, Strings.SignatureErrorTitle(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            finally
            {
                //Si on a ouvert un fichier, on le ferme.
                if (streamPFileRead != null)
                    streamPFileRead.Close();
                if (streamPFileWrite != null)
                    streamPFileWrite.Close();
            }
        }

    }
}
