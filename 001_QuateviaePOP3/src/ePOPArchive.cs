/*
 * Builds, reads, checks and splits zip-based ".pop" archives, using a working directory for all
 * intermediate files. Setting RepertoireTemporaire must come first, because it derives the five
 * working paths that every operation reads and writes. construitArchive zips the queued files into
 * Archive.pop and wraps that in manifesteArchive.pop. It then writes Desc.Xml from the properties,
 * plus hash manifests for both, and zips those four into ArchiveFilePath. recupereInfosArchive and
 * verifieArchive unzip an archive back into the working directory to reload the properties or
 * compare the hashes. genereFichierePMSI repackages a loaded archive, splitting large ones into
 * numbered parts, and every operation wipes the working directory's files before and after it
 * runs.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Web;

using Quatevia.Outils.ZipLib;
using Quatevia.ControlIntegrite;

// -----------------------------------------------------------------------------
//
//      Classe gérant les archives préfixées Pop
//
// -----------------------------------------------------------------------------
namespace Quatevia.ePOP3
{
    /// <summary>
    /// One instance holds the descriptor fields of one archive, and each public operation
    /// overwrites them along with the shared working directory. Calls on one instance must
    /// therefore run one at a time.
    /// </summary>
    public class ePOPArchive
    {
        /// <summary>
        /// Working path of the inner zip of queued files, set only by the RepertoireTemporaire
        /// setter. razArchive leaves it unchanged.
        /// </summary>
        private string m_sFileArchive = ""; //Non propagé
        /// <summary>
        /// Working path of the XML descriptor that genereDesc writes and recupereInfosArchive
        /// parses.
        /// </summary>
        private string m_sFileDesc = "";//Non propagé
        /// <summary>
        /// Working path of the file holding the hash of the payload (manifesteArchive.pop, or one
        /// chunk when splitting). verifieArchive compares it against manifesteArchive.pop.
        /// </summary>
        private string m_sFileManifesteDaily = "";//Non propagé
        /// <summary>
        /// Working path of the zip that wraps Archive.pop. It is the payload that the daily
        /// manifest hashes and that chunkiseFichier splits.
        /// </summary>
        private string m_sFileManifesteArchive = ""; //Non propagé
        /// <summary>
        /// Working path of the file holding the hash of Desc.Xml, written right after the
        /// descriptor by genereDesc.
        /// </summary>
        private string m_sFileManifesteDesc = "";//Non propagé
        /// <summary>
        /// Paths queued by ajoutFichier and zipped by construitArchive. razArchive clears it, and
        /// recupereInfosArchive and genereFichierePMSI both call razArchive, so any queued files
        /// are lost.
        /// </summary>
        private ArrayList m_sFilesArchive = new ArrayList();
        /// <summary>
        /// Directory that every operation empties of files before and after it runs, so it must not
        /// hold anything else worth keeping.
        /// </summary>
        private string m_sRepertoireTemporaire = "";
        public string RepertoireTemporaire
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return m_sRepertoireTemporaire; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                m_sRepertoireTemporaire = value;
                // The paths are built by plain concatenation with a backslash, e.g. "C:\Tmp" gives
                // "C:\Tmp\Archive.pop" and "C:\Tmp\Desc.Xml".
                m_sFileArchive = m_sRepertoireTemporaire + @"\Archive.pop";
                m_sFileDesc = m_sRepertoireTemporaire + @"\Desc.Xml";
                m_sFileManifesteDaily = m_sRepertoireTemporaire + @"\manifesteDaily.pop";
                m_sFileManifesteArchive = m_sRepertoireTemporaire + @"\manifesteArchive.pop";
                m_sFileManifesteDesc = m_sRepertoireTemporaire + @"\ManifesteDesc.pop";
            }
        }

        //Mentions légales
        private string m_sFiness = "";
        /// <summary>
        /// Like the other descriptor properties below, it is written by genereDesc as a CDATA
        /// element ("finess") and refilled by recupereInfosArchive from the element of the same
        /// name.
        /// </summary>
        public string Finess
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return m_sFiness; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { m_sFiness = value; }
        }
        private string m_sAnnee = "";
        public string Annee
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return m_sAnnee; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { m_sAnnee = value; }
        }
        private string m_sApplicationGeneratrice = "";
        /// <summary>
        /// Stored in the descriptor under the element name "applicationGenerateur", not under the
        /// property's own name.
        /// </summary>
        public string ApplicationGeneratrice
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return m_sApplicationGeneratrice; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { m_sApplicationGeneratrice = value; }
        }
        private string m_sSignatureApplicationGeneratrice = "";
        /// <summary>
        /// Stored under "signatureApplicationGenerateur" in the descriptor.
        /// </summary>
        public string SignatureApplicationGeneratrice
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return m_sSignatureApplicationGeneratrice; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { m_sSignatureApplicationGeneratrice = value; }
        }
        private string m_sChampPMSI = "";
        public string ChampPMSI
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return m_sChampPMSI; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { m_sChampPMSI = value; }
        }
        private string m_sStatut = "";
        public string Statut
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return m_sStatut; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { m_sStatut = value; }
        }
        private string m_sApplicationCible = "";
        public string ApplicationCible
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return m_sApplicationCible; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { m_sApplicationCible = value; }
        }
        private string m_sPeriode = "";
        public string Periode
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return m_sPeriode; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { m_sPeriode = value; }
        }

        private string m_sTypeArchive = "";
        public string TypeArchive
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return m_sTypeArchive; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { m_sTypeArchive = value; }
        }
        private string m_sArchiveFilePath = "";
        public string ArchiveFilePath
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return m_sArchiveFilePath; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { m_sArchiveFilePath = value; }
        }
        private string m_sNbPartiesArchive = "";
        /// <summary>
        /// Kept as a string, and genereFichierePMSI sets it to "1" for a single output or to the
        /// chunk count when splitting. It is stored under "nbPartieArchive" (singular).
        /// </summary>
        public string NbPartiesArchive
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return m_sNbPartiesArchive; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { m_sNbPartiesArchive = value; }
        }
        private string m_sNumeroArchive = "";
        /// <summary>
        /// Set by genereFichierePMSI to "99" for a single output or to the zero-based part index
        /// when splitting.
        /// </summary>
        public string NumeroArchive
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return m_sNumeroArchive; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { m_sNumeroArchive = value; }
        }
        private string m_sArchiveID = "";
        /// <summary>
        /// Stored under "idArchive" in the descriptor.
        /// </summary>
        public string ArchiveID
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return m_sArchiveID; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { m_sArchiveID = value; }
        }
        private string m_sSignaturePOP = "";
        /// <summary>
        /// genereFichierePMSI replaces the loaded value with its sSignaturePOP argument before
        /// writing the new descriptor.
        /// </summary>
        public string SignaturePOP
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return m_sSignaturePOP; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { m_sSignaturePOP = value; }
        }
        private string m_sDatafileName = "";
        /// <summary>
        /// Stored under "nomFichier". genereFichierePMSI sets it to the full panier path for a
        /// single output, or to the chunk's file name (e.g. "1.pop") for a part.
        /// </summary>
        public string DatafileName
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return m_sDatafileName; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { m_sDatafileName = value; }
        }
        private string m_sCommentaire = "";
        public string Commentaire
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return m_sCommentaire; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { m_sCommentaire = value; }
        }
        // -----------------------------------------------------------------------------
        //
        // Constructeur
        //
        // -----------------------------------------------------------------------------
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ePOPArchive()
        {
        }

        // -----------------------------------------------------------------------------
        //
        // Ajoute un fichier à l'archive
        //
        // -----------------------------------------------------------------------------
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ajoutFichier(string sFilePath)
        {
            try
            {
                // Only the path is stored here, with no existence check and duplicates kept. The
                // file is read when construitArchive zips it.
                m_sFilesArchive.Add(sFilePath);
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        // -----------------------------------------------------------------------------
        //
        // Met les string à vide
        //
        // -----------------------------------------------------------------------------
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void razArchive()
        {
            // Resets the queued files and every descriptor property. The working directory and the
            // paths derived from it are left as they are.
            m_sFilesArchive.Clear();
            m_sAnnee = "";
            m_sApplicationCible = "";
            m_sApplicationGeneratrice = "";
            m_sArchiveFilePath = "";
            m_sChampPMSI = "";
            m_sStatut = "";
            m_sSignaturePOP = "";
            m_sFiness = "";
            m_sNbPartiesArchive = "";
            m_sNumeroArchive = "";
            m_sPeriode = "";
            m_sSignatureApplicationGeneratrice = "";
            m_sTypeArchive = "";
            m_sArchiveID = "";
            m_sDatafileName = "";
            m_sCommentaire = "";
        }
        // -----------------------------------------------------------------------------
        //
        // Genere le fichier Desc.Xml servant d'entête à une archive
        //
        // -----------------------------------------------------------------------------
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void genereDesc(string sFileDesc, string sFileManifesteDesc)
        {
            // Writes the descriptor first and then its hash file. The order matters: the hash must
            // be computed over the finished, closed XML, or it would not match what verifieArchive
            // recomputes.
            XmlWriter xmlwDesc = null;
            StreamWriter sw = null;
            // Try to create the XML document
            try
            {
                //Génération du fichier
                xmlwDesc = new XmlTextWriter(sFileDesc, System.Text.Encoding.Default);
                //Debut du document
                xmlwDesc.WriteStartDocument(true);
                //Debut de l'element desc
                xmlwDesc.WriteStartElement("desc");

                //Ecriture des elements
                xmlwDesc.WriteStartElement("finess");
                // Each value is written as CDATA, so characters such as '<' or '&' in a field need
                // no escaping. recupereInfosArchive reads them back as the element text.
                xmlwDesc.WriteCData(m_sFiness);
                xmlwDesc.WriteEndElement();
                xmlwDesc.WriteStartElement("annee");
                xmlwDesc.WriteCData(m_sAnnee);
                xmlwDesc.WriteEndElement();
                xmlwDesc.WriteStartElement("typeArchive");
                xmlwDesc.WriteCData(m_sTypeArchive);
                xmlwDesc.WriteEndElement();
                xmlwDesc.WriteStartElement("applicationCible");
                xmlwDesc.WriteCData(m_sApplicationCible);
                xmlwDesc.WriteEndElement();
                xmlwDesc.WriteStartElement("applicationGenerateur");
                xmlwDesc.WriteCData(m_sApplicationGeneratrice);
                xmlwDesc.WriteEndElement();
                xmlwDesc.WriteStartElement("signatureApplicationGenerateur");
                xmlwDesc.WriteCData(m_sSignatureApplicationGeneratrice);
                xmlwDesc.WriteEndElement();
                xmlwDesc.WriteStartElement("periode");
                xmlwDesc.WriteCData(m_sPeriode);
                xmlwDesc.WriteEndElement();
                xmlwDesc.WriteStartElement("champPMSI");
                xmlwDesc.WriteCData(m_sChampPMSI);
                xmlwDesc.WriteEndElement();
                xmlwDesc.WriteStartElement("statut");
                xmlwDesc.WriteCData(m_sStatut);
                xmlwDesc.WriteEndElement();
                xmlwDesc.WriteStartElement("nbPartieArchive");
                xmlwDesc.WriteCData(m_sNbPartiesArchive);
                xmlwDesc.WriteEndElement();
                xmlwDesc.WriteStartElement("numeroArchive");
                xmlwDesc.WriteCData(m_sNumeroArchive);
                xmlwDesc.WriteEndElement();
                xmlwDesc.WriteStartElement("idArchive");
                xmlwDesc.WriteCData(m_sArchiveID);
                xmlwDesc.WriteEndElement();
                xmlwDesc.WriteStartElement("signaturePop");
                xmlwDesc.WriteCData(m_sSignaturePOP);
                xmlwDesc.WriteEndElement();
                xmlwDesc.WriteStartElement("nomFichier");
                xmlwDesc.WriteCData(m_sDatafileName);
                xmlwDesc.WriteEndElement();
                xmlwDesc.WriteStartElement("commentaire");
                xmlwDesc.WriteCData(m_sCommentaire);
                xmlwDesc.WriteEndElement();

                //Fin du document
                xmlwDesc.WriteEndDocument();
                // Flushing and closing before the hash is taken ensures the file on disk is
                // complete when CalculHashFile reads it.
                xmlwDesc.Flush();
                xmlwDesc.Close();

                //Génération du fichier de control d'intégrité
                sw = new System.IO.StreamWriter(sFileManifesteDesc, false);
                // The integrity line comes from ControlIntegrite and is later checked with
                // VerifieIntegrite against the same Desc.Xml, so both must use the matching pair.
                sw.WriteLine(Quatevia.ControlIntegrite.ControlIntegrite.CalculHashFile(sFileDesc));
            }
            // Catch any exception and rethrow it with context
            catch (Exception exp)
            {
                // Only the inner message is kept in the new exception. The original exception type
                // and stack are not passed on.
                throw new System.Exception("Erreur de création de l'enveloppe d'archive. Détail : " + exp.Message);
            }
            finally
            {
                // The writers are closed here too, so a failure partway through still releases the
                // files before the exception leaves.
                if (xmlwDesc != null)
                {
                    xmlwDesc.Close();
                }
                if (sw != null)
                {
                    sw.Close();
                }
            }
        }


        // -----------------------------------------------------------------------------
        //
        // Efface les fichiers temporaires
        //
        // -----------------------------------------------------------------------------
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void effaceFichiersTemporaires()
        {
            // Deletes only the files directly in the working directory, not subdirectories.
            // GetFiles throws if the directory is missing or the path is empty, so
            // RepertoireTemporaire must name an existing directory.
            DirectoryInfo di = new DirectoryInfo(m_sRepertoireTemporaire);
            FileInfo[] fiTabFic = di.GetFiles(); //Toute la liste des fichiers du répertoire
            foreach (FileInfo fi in fiTabFic)
            {
                supprimeFichierSiExiste(fi.FullName);
            }
        }

        // -----------------------------------------------------------------------------
        //
        // Construit l'archive POP
        //
        // -----------------------------------------------------------------------------
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool construitArchive()
        {
            // Builds the final archive in three zip passes over the working directory, then
            // returns true. Every failure surfaces as an exception instead of false.
            QuateviaZipNetLib azpEnvoi = null;
            StreamWriter sw = null;
            try
            {
                // Clearing first keeps stale files from an earlier operation from being mistaken
                // for this build's intermediate files.
                effaceFichiersTemporaires();
                azpEnvoi = new QuateviaZipNetLib();
                // On ajoute les fichiers à l'archive
                foreach (String sFilePath in m_sFilesArchive)
                {
                    // The queued source files go into Archive.pop at their original locations.
                    // They are not copied into the working directory.
                    azpEnvoi.AddFileToZip(sFilePath);
                }
                azpEnvoi.ZipFileName = m_sFileArchive;
                azpEnvoi.Zip();

                // On genere le descripteur
                azpEnvoi.EmptyLOF();
                azpEnvoi.AddFileToZip(m_sFileArchive);
                azpEnvoi.ZipFileName = m_sFileManifesteArchive;
                // An existing manifesteArchive.pop is removed before zipping, so the new one is
                // written fresh.
                supprimeFichierSiExiste(azpEnvoi.ZipFileName);
                azpEnvoi.Zip();
                // The descriptor is generated only after the payload zip exists, so the
                // descriptor's hash file and the payload describe the same build.
                genereDesc(m_sFileDesc, m_sFileManifesteDesc);

                try
                {
                    // The daily manifest holds the hash of manifesteArchive.pop, which is the pair
                    // verifieArchive checks first.
                    sw = new System.IO.StreamWriter(m_sFileManifesteDaily, false);
                    // ecriture de l'entete
                    sw.WriteLine(Quatevia.ControlIntegrite.ControlIntegrite.CalculHashFile(m_sFileManifesteArchive));
                }
                catch (Exception exp)
                {
                    throw exp;
                }
                finally
                {
                    if (sw != null)
                    {
                        sw.Close();
                        sw = null;
                    }
                }

                // On zippe tout ça
                supprimeFichierSiExiste(ArchiveFilePath);
                // The final archive holds the four files manifesteArchive.pop, manifesteDaily.pop,
                // Desc.Xml and ManifesteDesc.pop. Archive.pop reaches it only inside
                // manifesteArchive.pop.
                azpEnvoi.EmptyLOF();
                azpEnvoi.AddFileToZip(m_sFileManifesteArchive);
                azpEnvoi.AddFileToZip(m_sFileManifesteDaily);
                azpEnvoi.AddFileToZip(m_sFileDesc);
                azpEnvoi.AddFileToZip(m_sFileManifesteDesc);
                azpEnvoi.ZipFileName = ArchiveFilePath;
                azpEnvoi.Zip();
            }
            catch (Exception exp)
            {
                throw new System.Exception("Erreur de construction de l'archive POP. Détail : " + exp.Message);
            }
            finally
            {
                if (azpEnvoi != null)
                {
                    azpEnvoi.EmptyLOF();
                }
                // The working directory is wiped even after a successful build. ArchiveFilePath
                // must therefore lie outside it, or the finished archive is deleted here.
                effaceFichiersTemporaires();
            }
            return true;
        }


        // -----------------------------------------------------------------------------
        //
        // Recupere les infos de l'archive
        //
        // -----------------------------------------------------------------------------
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool recupereInfosArchive(string sFile)
        {
            QuateviaZipNetLib azpChargement = null;
            XmlTextReader xmlr = null;
            // Resetting first means any field missing from the descriptor stays empty instead of
            // keeping a value from an earlier archive.
            razArchive();
            try
            {
                azpChargement = new QuateviaZipNetLib();
                //on efface ce qu il y a dans la sortie
                effaceFichiersTemporaires();

                azpChargement.ZipFileName = sFile;
                azpChargement.OutputFolder = m_sRepertoireTemporaire;
                // The archive is expected to unpack Desc.Xml at the top of the working directory,
                // where m_sFileDesc points.
                azpChargement.Unzip();

                //On regarde les info du fichier
                xmlr = new XmlTextReader(m_sFileDesc);
                // With no resolver, the reader fetches no external DTDs or entities referenced by
                // the descriptor.
                xmlr.XmlResolver = null;
                // ReadElementString leaves the reader on the next node, so the following checks in
                // this same pass can consume the next element. This works because the checks
                // follow genereDesc's write order. An element placed earlier in the check order
                // but appearing right after a consumed one would be stepped over by the next Read.
                // For example, "annee" followed by "finess" would leave Finess empty.
                while (xmlr.Read())
                {
                    if (xmlr.Name.Equals("finess"))
                    {
                        Finess = xmlr.ReadElementString();
                    }

                    if (xmlr.Name.Equals("annee"))
                    {
                        Annee = xmlr.ReadElementString();
                    }

                    if (xmlr.Name.Equals("typeArchive"))
                    {
                        TypeArchive = xmlr.ReadElementString();
                    }

                    if (xmlr.Name.Equals("applicationCible"))
                    {
                        ApplicationCible = xmlr.ReadElementString();
                    }

                    if (xmlr.Name.Equals("applicationGenerateur"))
                    {
                        ApplicationGeneratrice = xmlr.ReadElementString();
                    }

                    if (xmlr.Name.Equals("signatureApplicationGenerateur"))
                    {
                        SignatureApplicationGeneratrice = xmlr.ReadElementString();
                    }

                    if (xmlr.Name.Equals("periode"))
                    {
                        Periode = xmlr.ReadElementString();
                    }

                    if (xmlr.Name.Equals("champPMSI"))
                    {
                        ChampPMSI = xmlr.ReadElementString();
                    }

                    if (xmlr.Name.Equals("statut"))
                    {
                        Statut = xmlr.ReadElementString();
                    }

                    if (xmlr.Name.Equals("nbPartieArchive"))
                    {
                        NbPartiesArchive = xmlr.ReadElementString();
                    }

                    if (xmlr.Name.Equals("numeroArchive"))
                    {
                        NumeroArchive = xmlr.ReadElementString();
                    }

                    if (xmlr.Name.Equals("idArchive"))
                    {
                        ArchiveID = xmlr.ReadElementString();
                    }

                    if (xmlr.Name.Equals("signaturePop"))
                    {
                        SignaturePOP = xmlr.ReadElementString();
                    }

                    if (xmlr.Name.Equals("nomFichier"))
                    {
                        DatafileName = xmlr.ReadElementString();
                    }

                    if (xmlr.Name.Equals("commentaire"))
                    {
                        Commentaire = xmlr.ReadElementString();
                    }
                }
            }
            catch (Exception exp)
            {
                throw new System.Exception("Erreur de récupération des infos dans l'archive. Détail : " + exp.Message);
            }
            finally
            {
                if (xmlr != null)
                {
                    xmlr.Close();
                }

                if (azpChargement != null)
                {
                    azpChargement.EmptyLOF();
                }

                // The extracted files are removed on the way out, so callers that need them
                // afterwards, such as genereFichierePMSI, must unzip again.
                effaceFichiersTemporaires();
            }
            return true;
        }

        // -----------------------------------------------------------------------------
        //
        // Verifie l'intégrité d'une archive POP
        //
        // -----------------------------------------------------------------------------
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool verifieArchive(string sFileArchivePop)
        {
            // A missing file returns false before the working directory is touched.
            if (!File.Exists(sFileArchivePop))
            {
                return false;
            }


            QuateviaZipNetLib azpVerification = null;
            try
            {
                azpVerification = new QuateviaZipNetLib();
                effaceFichiersTemporaires();

                azpVerification.ZipFileName = sFileArchivePop;
                azpVerification.OutputFolder = m_sRepertoireTemporaire;
                azpVerification.Unzip();

                //Verification de la présence des fichiers.
                if (!System.IO.File.Exists(m_sFileManifesteArchive) ||
                    !System.IO.File.Exists(m_sFileManifesteDaily) ||
                    !System.IO.File.Exists(m_sFileDesc) ||
                    !System.IO.File.Exists(m_sFileManifesteDesc)
                    )
                {
                    // The early returns inside the try still pass through the finally block, so
                    // the working directory is wiped in every outcome.
                    return false;
                }


                //Verification de l'intégrité des archives.
                //Tout d'abord celle des fichiers de managment
                if (!Quatevia.ControlIntegrite.ControlIntegrite.VerifieIntegrite(m_sFileManifesteArchive, m_sFileManifesteDaily))
                {
                    return false;
                }
                // This second check compares the descriptor against the hash stored by genereDesc.
                if (!Quatevia.ControlIntegrite.ControlIntegrite.VerifieIntegrite(m_sFileDesc, m_sFileManifesteDesc))
                {
                    return false;
                }
            }
            catch (Exception exp)
            {
                throw new System.Exception("Erreur de verification de l'archive POP. Détail : " + exp.Message);
            }
            finally
            {
                if (azpVerification != null)
                {
                    azpVerification.EmptyLOF();
                }

                effaceFichiersTemporaires();
            }
            return true;
        }

        // -----------------------------------------------------------------------------
        //
        // Génére le fichier d'envoi
        //
        // -----------------------------------------------------------------------------
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool genereFichierePMSI(string sFileArchivePanier, string sFileArchiveExportPop, string sSignaturePOP
            , bool bExportPop, string sRepertoireEnvoi)
        {
            // Produces either one output ".pop" or numbered parts from an existing archive. Both
            // are named from sFileArchiveExportPop and hold a freshly generated descriptor
            // carrying sSignaturePOP.
            FileInfo fi;
            FileInfo[] fiTab;
            DirectoryInfo di;
            QuateviaZipNetLib azpEnvoi = null;
            StreamWriter sw = null;
            try
            {
                azpEnvoi = new QuateviaZipNetLib();
                effaceFichiersTemporaires();
                razArchive();
                // recupereInfosArchive fills the properties but empties the working directory when
                // it finishes. That is why the same archive is unzipped again just below.
                recupereInfosArchive(sFileArchivePanier); // On recupere les infos de l'archive panier
                azpEnvoi.ZipFileName = sFileArchivePanier;
                azpEnvoi.OutputFolder = m_sRepertoireTemporaire;
                azpEnvoi.Unzip();
                m_sSignaturePOP = sSignaturePOP;
                fi = new FileInfo(sFileArchivePanier);
                // 5120000 bytes is 5000 × 1024. The size tested is that of the input archive,
                // while the split branch cuts manifesteArchive.pop. Setting bExportPop always
                // takes the single-output branch whatever the size.
                if (fi.Length < 5120000 || bExportPop) //si l'envoi est inf à 5000Ko, pas de chunkisation ou chunkisation blanche
                {
                    // Only the descriptor and its hash are rebuilt. The extracted
                    // manifesteArchive.pop and daily manifest are repacked unchanged.
                    supprimeFichierSiExiste(m_sFileDesc);
                    supprimeFichierSiExiste(m_sFileManifesteDesc);
                    m_sNbPartiesArchive = "1";
                    m_sNumeroArchive = "99";
                    // The descriptor names the panier archive as its data file.
                    m_sDatafileName = sFileArchivePanier;
                    genereDesc(m_sFileDesc, m_sFileManifesteDesc);

                    azpEnvoi.EmptyLOF();
                    azpEnvoi.AddFileToZip(m_sFileManifesteArchive);
                    azpEnvoi.AddFileToZip(m_sFileManifesteDaily);
                    azpEnvoi.AddFileToZip(m_sFileDesc);
                    azpEnvoi.AddFileToZip(m_sFileManifesteDesc);

                    // For example, sFileArchiveExportPop "C:\Envoi\Lot" gives "C:\Envoi\Lot.pop".
                    azpEnvoi.ZipFileName = sFileArchiveExportPop + ".pop";

                    supprimeFichierSiExiste(azpEnvoi.ZipFileName);
                    azpEnvoi.Zip();
                }
                else
                {

                    // The chunks are written outside the working directory, because the working
                    // directory gets wiped. creeRepertoire empties this folder first, so only this
                    // call's chunks end up in it.
                    String sCheminExportPourResteDeUneZip = sRepertoireEnvoi + @"\ExportPourResteDeUneZip";

                    // On effectue preferenciellement cette action dans le repertoire ou on lance cette methode

                    creeRepertoire(sCheminExportPourResteDeUneZip);

                    // On decoupe pour obtenir les bouts d'archives

                    // Dans des fichiers appelés 1,2,3 etc...
                    chunkiseFichier(m_sFileManifesteArchive, sCheminExportPourResteDeUneZip + @"\"
                      , 5120000);

                    // On zippe le tout, en commencant par identifier les bouts           
                    di = new DirectoryInfo(sCheminExportPourResteDeUneZip);
                    fiTab = di.GetFiles(); //Toute la liste des fichiers du répertoire
                    List<FileInfo> l = new List<FileInfo>(fiTab);

                    // On sort par ordre de 1 a n
                    l.Sort(
                            delegate(FileInfo fiA, FileInfo fiB)
                            {
                                // Sorting on the number before the first dot keeps the order
                                // numeric. A name sort would place "10.pop" before "2.pop". A file
                                // name without a leading number would make Int32.Parse throw.
                                return Int32.Parse(Path.GetFileName(fiA.Name).Split('.')[0])
                                    .CompareTo(Int32.Parse(Path.GetFileName(fiB.Name).Split('.')[0]));
                            }
                          );

                    // Pour chaque bout, il faut un fichier manifest

                    int nbDecoupage = l.Count;
                    // If the payload is empty, chunkiseFichier writes no chunk, the count is 0 and
                    // no part is produced.
                    m_sNbPartiesArchive = nbDecoupage.ToString();

                    for (int i = 0; i < nbDecoupage; i++)
                    {
                        // The part index starts at 0 while chunk names start at 1. Part 0 carries
                        // chunk "1.pop" and is written as "<sFileArchiveExportPop>.0.pop".
                        m_sNumeroArchive = i.ToString();

                        supprimeFichierSiExiste(m_sFileDesc);
                        supprimeFichierSiExiste(m_sFileManifesteDesc);

                        // On genere toutes les infos de placement
                        m_sDatafileName = l[i].Name;
                        genereDesc(m_sFileDesc, m_sFileManifesteDesc);

                        // On genere un fichier daily qui ne concerne que ce morceau
                        try
                        {
                            // The extracted daily manifest is overwritten with the hash of this
                            // chunk alone, so each part can be checked on its own.
                            sw = new System.IO.StreamWriter(m_sFileManifesteDaily, false);
                            // ecriture de l'entete
                            sw.WriteLine(Quatevia.ControlIntegrite.ControlIntegrite.CalculHashFile(l[i].FullName));
                        }
                        catch (Exception exp)
                        {
                            throw exp;
                        }
                        finally
                        {
                            if (sw != null)
                            {
                                sw.Close();
                                sw = null;
                            }
                        }

                        // Each part zip holds one chunk plus the daily manifest, the descriptor
                        // and the descriptor's hash file regenerated for that chunk.
                        azpEnvoi.EmptyLOF();
                        azpEnvoi.AddFileToZip(l[i].FullName);
                        azpEnvoi.AddFileToZip(m_sFileManifesteDaily);
                        azpEnvoi.AddFileToZip(m_sFileDesc);
                        azpEnvoi.AddFileToZip(m_sFileManifesteDesc);

                        azpEnvoi.ZipFileName = sFileArchiveExportPop + @"." + i.ToString() + ".pop";

                        supprimeFichierSiExiste(azpEnvoi.ZipFileName);
                        azpEnvoi.Zip();

                    }

                    //Purge du repertoire temporaire des envois par bout
                    supprimeRepertoire(sCheminExportPourResteDeUneZip);
                }
            }
            catch (Exception exp)
            {
                throw new System.Exception("Erreur de génération du fichier pmsi exporté. Détail : " + exp.Message);
            }
            finally
            {
                // Extracted and regenerated working files are removed whether the export succeeded
                // or failed. The output files are written outside the working directory and
                // remain.
                effaceFichiersTemporaires();
            }
            return true;
        }


        // -----------------------------------------------------------------------------
        //
        // Efface un fichier s'il existe
        //
        // -----------------------------------------------------------------------------
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void supprimeFichierSiExiste(string sFichier)
        {
            // An absent file is not an error. A failed delete is rethrown with the path in the
            // message.
            if (System.IO.File.Exists(sFichier))
            {
                try
                {
                    System.IO.File.Delete(sFichier);
                }
                catch (Exception exp)
                {
                    throw new System.Exception("Impossible d'effacer le fichier " + sFichier + " Détail : " + exp.Message);
                }
            }
        }

        // -----------------------------------------------------------------------------
        //
        // Supprime un repertoire s'il existe
        //
        // -----------------------------------------------------------------------------
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void supprimeRepertoire(string sRepertoire)
        {
            if (System.IO.Directory.Exists(sRepertoire))
            {
                try
                {
                    // The delete is recursive, so the directory's files and subdirectories go with
                    // it.
                    System.IO.Directory.Delete(sRepertoire, true);
                }
                catch (Exception exp)
                {
                    throw new System.Exception("Impossible de supprimer le repertoire " + sRepertoire + " Détail : " + exp.Message);
                }
            }
        }

        // -----------------------------------------------------------------------------
        //
        // Cree un repertoire vide (supprime l'ancien s'il existe)
        //
        // -----------------------------------------------------------------------------
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void creeRepertoire(string sRepertoire)
        {
            // Removing any existing directory first means the new one always starts empty.
            supprimeRepertoire(sRepertoire);
            try
            {
                System.IO.Directory.CreateDirectory(sRepertoire);
            }
            catch (Exception exp)
            {
                throw new System.Exception("Impossible de créer le repertoire " + sRepertoire + " Détail : " + exp.Message);
            }
        }


        // -----------------------------------------------------------------------------
        //
        // Decoupe du fichier signé en morceaux inferieurs à 5000000 pour per net
        //
        // -----------------------------------------------------------------------------
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool chunkiseFichier(string sFichier, string sFichierDecoupage, int lineSize)
        {
            // Copies the file in consecutive blocks of lineSize bytes into files named
            // sFichierDecoupage + "1.pop", "2.pop", and so on. The caller must pass
            // sFichierDecoupage ending with a separator.
            System.IO.FileStream fs = null;
            System.IO.BinaryReader br = null;
            byte[] bTab;
            int taille = lineSize;
            try
            {
                fs = new FileStream(sFichier, FileMode.Open, FileAccess.Read, FileShare.Read, 10000, true);

                br = new BinaryReader(fs);
                // On recupere dans l'ordre les octets qu'on met dans le fichier de fin
                int iNbBloc = 1;
                // The loop stops after the first short read. For a length that is an exact
                // multiple, such as 10,240,000 with 5,120,000, the third read returns 0 bytes,
                // nothing is written and two chunks result.
                do
                {
                    bTab = br.ReadBytes(taille);
                    // il faut ecrire ce qu'on a lu dans un nouveau fichier de 5000ko
                    if (bTab.Length > 0)
                    {
                        System.IO.FileStream fsDecoupage = null;
                        System.IO.BinaryWriter bw = null;
                        try
                        {
                            // OpenOrCreate does not truncate an existing file. This relies on
                            // creeRepertoire having just emptied the target folder.
                            fsDecoupage = new FileStream(sFichierDecoupage + iNbBloc.ToString() + ".pop",
                                            System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Write, System.IO.FileShare.Write,
                                            10000, true);
                            bw = new System.IO.BinaryWriter(fsDecoupage);
                            bw.Write(bTab);
                        }
                        catch (Exception exp)
                        {
                            throw exp;
                        }
                        finally
                        {
                            if (fsDecoupage != null)
                            {
                                fsDecoupage.Close();
                                fsDecoupage = null;
                            }
                            if (bw != null)
                            {
                                bw.Close();
                                bw = null;
                            }
                        }
                        iNbBloc++;
                    }
                }
                while (bTab.Length == taille);

            }
            catch (Exception exp)
            {
                throw new System.Exception("Impossible de decouper le fichier. Détail : " + exp.Message);
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                    fs = null;
                }
                if (br != null)
                {
                    br.Close();
                    br = null;
                }
            }
            // The result is always true when no exception occurs. Failures are reported only as
            // exceptions.
            return true;
        }

    }
}
