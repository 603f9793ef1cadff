using System;

using Quatevia.Pmsi.ISatisfaction.Metier;

namespace Quatevia.Pmsi.ISatisfaction.Metier.ImportFicPatEtab
{

    /// <summary>
    /// One line of the discharge file, fields in column order.
    /// </summary>
    public class FormatFicPatEtab
    {
        /// <summary>
        /// No ligne du fichier d'import
        /// </summary>
        public int noLigneFicImport;
        /// <summary>
        /// Numéro FINESS de l'établissement séjournant
        /// </summary>
        public String noFiness;
        /// <summary>
        /// Raison sociale de l'établissement séjournant
        /// </summary>
        public String raisonSociale;
        /// <summary>
        /// civilité du patient
        /// </summary>
        public String civilite;
        /// <summary>
        /// Nom du patient 
        /// </summary>
        public String nomUsagePatient;
        /// <summary>
        /// Nom de naissance du patient
        /// </summary>
        public String nomNaissancePatient;
        /// <summary>
        /// Prénom du patient
        /// </summary>
        public String prenomPatient;
        /// <summary>
        /// Date de naissance du patient
        /// </summary>
        public String dateNaissance;
        /// <summary>
        /// Sex du patient
        /// </summary>
        public String sexePatient;
        /// <summary>
        /// Nom du responsable
        /// </summary>
        public String NomUsageResponsable;
        /// <summary>
        /// Nom de naissance du responsable
        /// </summary>
        public String NomNaissanceResponsable;
        /// <summary>
        /// Prénom du responsable
        /// </summary>
        public String PrenomResponsable;
        /// <summary>
        /// Téléphone Fixe
        /// </summary>
        public String NumTelFixe;
        /// <summary>
        /// Téléphone Portable
        /// </summary>
        public String NumTelPort;
        /// <summary>
        /// Adresse ligne 1
        /// </summary>
        public String adresse1;
        /// <summary>
        /// Adresse ligne 2
        /// </summary>
        public String adresse2;
        /// <summary>
        /// Code postal
        /// </summary>
        public String codePostal;
        /// <summary>
        /// Commune
        /// </summary>
        public String ville;
        /// <summary>
        /// Numéro identifiant du séjour
        /// </summary>
        public String noAdminSej;
        /// <summary>
        /// Numéro identifiant patient
        /// </summary>
        public String noIPP;
        /// <summary>
        /// Date d’entrée
        /// </summary>
        public String DateEntree;
        /// <summary>
        /// Date de sortie
        /// </summary>
        public String DateSortie;
        /// <summary>
        /// Mode de sortie
        /// </summary>
        public String modeSortie;
        /// <summary>
        /// Dernier niveau
        /// </summary>
        public String derniereUF;

        /// <summary>
        /// Expects at least 23 columns; fewer throws IndexOutOfRangeException. Every field is
        /// trimmed.
        /// </summary>
        public void Parse(String[] champs)
        {
           noFiness = champs[0].Trim();
           raisonSociale = champs[1].Trim();
           civilite = champs[2].Trim();
           nomUsagePatient = champs[3].Trim();
           nomNaissancePatient = champs[4].Trim();
           prenomPatient = champs[5].Trim();
           // A 7-digit date lost its leading zero to a numeric export, so it is padded back to
           // ddMMyyyy: 1032024 becomes 01032024.
           dateNaissance = champs[6].Trim().Length == 7 ? "0" + champs[6].Trim() : champs[6].Trim();
           sexePatient = champs[7].Trim();
           NomUsageResponsable = champs[8].Trim();
           NomNaissanceResponsable = champs[9].Trim();
           PrenomResponsable = champs[10].Trim();
           // A 9-digit phone number gets its leading zero restored to reach 10 digits.
           NumTelFixe = champs[11].Trim().Length == 9 ? "0" + champs[11].Trim() : champs[11].Trim();
           NumTelPort = champs[12].Trim().Length == 9 ? "0" + champs[12].Trim() : champs[12].Trim();
           adresse1 = champs[13].Trim();
           adresse2 = champs[14].Trim();
           codePostal = champs[15].Trim();
           ville = champs[16].Trim();
           noAdminSej = champs[17].Trim();
           noIPP = champs[18].Trim();
           // Entry and exit dates are padded the same way as the birth date.
           DateEntree = champs[19].Trim().Length == 7 ? "0" + champs[19].Trim() : champs[19].Trim();
           DateSortie = champs[20].Trim().Length == 7 ? "0" + champs[20].Trim() : champs[20].Trim();
           modeSortie = champs[21].Trim();
           derniereUF = champs[22].Trim();
        }
    }
}
