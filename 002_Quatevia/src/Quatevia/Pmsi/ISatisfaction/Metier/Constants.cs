/*
 * Groups the application's fixed strings and one length limit in nested classes, so callers write
 * names such as Constants.App.nomFichierIni or Constants.Param.Element.Finess instead of literals.
 */
namespace Quatevia.Pmsi.ISatisfaction.Metier
{
    public class Constants
    {
        /// <summary>
        /// This is the same ';' that the patient file reader splits on and that the import error
        /// log writes as a literal.
        /// </summary>
        public const string Sep = ";";

        /// <summary>
        /// Lowercase text for the closed and open period states.
        /// </summary>
        public const string PeriodeFerme = "ferme";
        public const string PeriodeOuvert = "ouvert";

        private const string PrefixeTitre = "ISatisfaction - ";

        public class App
        {
            public const string nomManuelUtilisation = "isatisfaction.pdf";

            public const string nomFichierBaseISatisfaction = "ISatisfaction.s3db";

            public const string nomFichierIni = "ISatisfaction.ini";

            public const string nomFicAllUsers = "allusers.par";
            public const string nomFicAllUsersTxt = "allusers.txt";

            public const string nomFicUser = "user.par";
        }

        public class Param
        {
            public class Section
            {
                public const string Param = "Param";
                public const string Svg = "Svg";
            }

            public class Element
            {
                public const string Finess = "Finess";

                public const string AideRapide = "AideRapide";

                public const string ReinitBase = "ReinitBase";

                public const string FicPatientsEtab = "FicPatientsEtab";

                public const string DossFicInstitut = "DossFicInstitut";

                public const string RepTravail = "RepTravail";

                public const string RepSauvegarde = "RepSauvegarde";
            }
        }

        public class Msg
        {
            public class Version
            {
                public const string SignatureErronee = "La signature calculée de l'application ne correspond pas à celle définie dans les paramètres";
            }
        }

        public class Titre
        {
            public const string CalculVersionLogiciel = "ISatisfaction - Versionnalisation : Calcul de la version du logiciel";
        }

        public class Longueurs
        {
            /// <summary>
            /// This is a static field rather than a const, so it is read at run time and can be
            /// reassigned, unlike every other value here.
            /// </summary>
            public static int FicPatEtabLgMax = 450;
        }

    }
}
