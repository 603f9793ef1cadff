// Stand-in for the maker's Quatevia.Pmsi.Commun library (not available): the application's names
// and the shared keys its windows use.
namespace Quatevia.Pmsi.Commun
{
    /// <summary>Application names: the root of the configuration file names and the per-user ini.</summary>
    public static class GLO
    {
        public static string m_strRacineMaj = "ISatisfaction";
        public static string m_strApplication = "ISatisfaction";
    }

    public static class Constantes
    {
        public const string AppCaption = "ISatisfaction";
        // The FINESS number lives in the working-folder ini under [general] nofiness, where
        // Init.LireParametrage reads it.
        public const string IniSection_USERAPPDATAFINESS = "general";
        public const string IniFileData_NOFINESS = "nofiness";
        // The database file in the bd folder of the working folder.
        public const string DbaseSqlite = "ISatisfaction.s3db";
    }
}
