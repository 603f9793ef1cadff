/*
 * Computes the application signature from three binaries in the startup folder and loads the XML
 * configuration into Moteur, then compares the signature stored in the file with the computed one.
 * ChargerConfig calls CalculSignature and returns true only when both match; any failure shows a
 * message box and yields false.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using Quatevia.Pmsi.ISatisfaction.Metier;
using System.Xml;


namespace Quatevia.Pmsi.ISatisfaction.Metier
{
    public class VersionningAppli
    {
        /// <summary>
        /// recuperation de la signature en fonction du projet
        /// </summary>
        /// <returns></returns>
        public static string CalculSignature()
        {
            // Names are appended straight to Rep.Demarrage, so that path must end with a
            // separator.
            string[]  listFichiersFull = new string[3] { Rep.Demarrage + "Quatevia.Pmsi.ISatisfaction.Metier.dll",
                                                        Rep.Demarrage + "Quatevia.Pmsi.ISatisfaction.Donnees.dll",
                                                        Rep.Demarrage + "Quatevia.Pmsi.ISatisfaction.IHM.exe"
                                                       };

            string message;
            try
            {
                return Quatevia.ControlIntegrite.ControlIntegrite.CalculVersion(listFichiersFull);
            }
            catch (Exception exc)
            {
                // A failed calculation returns string.Empty, which ChargerConfig then compares
                // with the file's signature like any other value.
                message = "Erreur Control d'Intégrité :";
                message = message + Environment.NewLine + Environment.NewLine;
                message = message + exc.Message;
                MessageBox.Show(message, "ISatisfaction - QuateVia", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return string.Empty;
            }
        }

        /// <summary>
        /// Lecture du fichier de config et vérification de l'intégrité du logiciel
        /// </summary>
        /// <returns></returns>
        /// <remarks></remarks>
        public static bool ChargerConfig()
        {
            XmlTextReader xmlReader = null;
            try
            {
                string chainesigfichier = null;
                xmlReader = new XmlTextReader(Fic.fichierCfgISatisfaction);
                // Setting XmlResolver to null keeps the reader from resolving external resources
                // such as a DTD.
                xmlReader.XmlResolver = null;
                Moteur.ChainesPeriodesConfig = new Hashtable();
                while (xmlReader.Read())
                {
                    // Each element runs the Adds below, so the file must hold exactly one element:
                    // a second makes Hashtable.Add throw on the duplicate "N1" key, and the catch
                    // returns false.
                    if (xmlReader.NodeType == XmlNodeType.Element)
                    {
                        chainesigfichier = xmlReader.GetAttribute("Signature");
                        Moteur.ChainesPeriodesConfig.Add("N1", xmlReader.GetAttribute("N1"));
                        Moteur.ChainesPeriodesConfig.Add("D1", xmlReader.GetAttribute("D1"));
                        Moteur.ChainesPeriodesConfig.Add("N2", xmlReader.GetAttribute("N2"));
                        Moteur.ChainesPeriodesConfig.Add("D2", xmlReader.GetAttribute("D2"));
                        // A missing NBPatMax attribute gives null, which Convert.ToInt32 turns
                        // into 0; a non-numeric value throws FormatException.
                        Moteur.EntierNbPatMaxParametres = Convert.ToInt32(xmlReader.GetAttribute("NBPatMax"));
                    }
                }
                // The computed signature is kept in Moteur, where WriteSignatureFile later writes
                // it.
                Moteur.ChaineSignatureApplication = CalculSignature();
                if (chainesigfichier != Moteur.ChaineSignatureApplication)
                {
                    MessageBox.Show("Le fichier exécutable a été modifié.\r\nVeuillez le réinstaller.", "ISatisfaction-QuateVia", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                else
                    return true;
            }
            catch (Exception e)
            {
                MessageBox.Show("Erreur lors du chargement du fichier de paramétrage :\r\n" + e.Message, "ISatisfaction-QuateVia", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            finally
            {
                if (xmlReader != null)
                    xmlReader.Close();
            }
        }
    }
}
