namespace Quatevia.Pmsi.ISatisfaction.Metier
{
    /// <summary>
    /// SQL and messages of the import (SatisfactionRepository), the zip (FolderZipper) and the
    /// export signature (SurveyFileSigner). The imported rows go to PATIENTS_IMPORTES
    /// (CreationBase.sql); every value is passed as a parameter.
    /// </summary>
    internal static class Strings
    {
        private const string ConnectionPrefix = "Data Source=";

        // ---- Patients already transmitted: their IPP may not be imported again
        public static string IppConnectionPrefix() { return ConnectionPrefix; }
        public static string IppTransmittedQuery() { return "SELECT NUM, NO_IPP FROM PATIENTS_IMPORTES WHERE EXPORT = 1"; }
        public static string IppErrorMessage() { return "Lecture des patients déjà transmis impossible."; }
        public static string IppErrorDetail() { return " La base de données est peut-être inaccessible."; }
        public static string IppErrorTitle() { return "ISatisfaction - Patients transmis"; }

        // ---- Saving the imported patients: 26 positional parameters, in the order
        //      SaveImportedPatients adds them
        public static string ImportConnectionPrefix() { return ConnectionPrefix; }
        public static string ImportInsertPart1() { return "INSERT INTO PATIENTS_IMPORTES (ACTIF, EXPORT, NO_FINESS, RAISON_SOCIALE, CIVILITE, "; }
        public static string ImportInsertPart2() { return "NOM_USAGE, NOM_NAISSANCE, PRENOM, DATE_NAISSANCE, SEXE, NOM_USAGE_RESP, NOM_NAISSANCE_RESP, PRENOM_RESP, "; }
        public static string ImportInsertPart3() { return "TEL_FIXE, TEL_PORT, ADRESSE1, ADRESSE2, CODE_POSTAL, VILLE, "; }
        public static string ImportInsertPart4() { return "NO_RECUEIL, NO_IPP, DATE_ENTREE, DATE_SORTIE, MODE_SORTIE, DERNIERE_UF, LIGNE_FIC) "; }
        public static string ImportInsertPart5() { return "VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)"; }
        /// <summary>ACTIF: a new row is active.</summary>
        public static string ImportFixedValue1() { return "1"; }
        /// <summary>EXPORT: a new row is not exported.</summary>
        public static string ImportFixedValue2() { return "0"; }
        public static string ImportErrorMessage() { return "L'enregistrement des patients importés a échoué."; }
        public static string ImportErrorDetail() { return " Aucun patient du fichier n'a été enregistré."; }
        public static string ImportErrorTitle() { return "ISatisfaction - Import des patients"; }

        // ---- Stays of the same IPP: only the latest exit is kept
        public static string DedupConnectionPrefix() { return ConnectionPrefix; }
        public static string DedupCountQuery() { return "SELECT COUNT(*) FROM PATIENTS_IMPORTES WHERE ACTIF = 1 AND EXPORT = 0"; }
        public static string DedupSelectQuery() { return "SELECT LIGNE_FIC, NO_IPP, DATE_SORTIE FROM PATIENTS_IMPORTES WHERE ACTIF = 1 AND EXPORT = 0 ORDER BY NO_IPP, LIGNE_FIC"; }
        public static string DedupLinesQueryStart() { return "SELECT LIGNE_FIC FROM PATIENTS_IMPORTES WHERE ACTIF = 1 AND EXPORT = 0 AND LIGNE_FIC IN ("; }
        public static string DedupLinesQueryEnd() { return ")"; }
        public static string DedupDeactivateStart() { return "UPDATE PATIENTS_IMPORTES SET ACTIF = 0 WHERE ACTIF = 1 AND EXPORT = 0 AND LIGNE_FIC IN ("; }
        public static string DedupDeactivateEnd() { return ")"; }
        public static string DedupErrorLabel() { return "#Un séjour plus récent du même IPP est présent dans le fichier;"; }
        public static string DedupErrorLabelAppend() { return "#Un séjour plus récent du même IPP est présent dans le fichier;"; }
        public static string DedupErrorMessage() { return "Le contrôle des séjours d'un même patient a échoué."; }
        public static string DedupErrorDetail() { return " Les doublons n'ont pas été écartés."; }
        public static string DedupErrorTitle() { return "ISatisfaction - Doublons"; }

        // ---- Count of the imported patients
        public static string CountConnectionPrefix() { return ConnectionPrefix; }
        public static string CountQuery() { return "SELECT COUNT(*) FROM PATIENTS_IMPORTES WHERE ACTIF = 1 AND EXPORT = 0"; }
        public static string CountErrorMessage() { return "Le comptage des patients importés a échoué."; }
        public static string CountErrorDetail() { return " L'import n'est pas confirmé."; }
        public static string CountErrorTitle() { return "ISatisfaction - Import des patients"; }

        // ---- Zip of the export file
        /// <summary>Subfolder of Rep.Wks, which has no trailing separator.</summary>
        public static string ZipWorkFolder() { return "\\zip\\"; }
        public static string ZipCopiedFileExtension() { return ".dat"; }
        public static string ZipFileExtension() { return ".zip"; }
        public static string ZipErrorFormat() { return "La compression du fichier a échoué.{0}{1}"; }
        public static string ZipErrorTitle() { return "ISatisfaction - Compression"; }

        // ---- Signature line of the export file
        public static string SignatureSalt() { return "ISatisfaction"; }
        public static string SignatureErrorFormat() { return "La signature du fichier d'export a échoué.{0}{1}"; }
        public static string SignatureErrorTitle() { return "ISatisfaction - Signature"; }
    }
}
