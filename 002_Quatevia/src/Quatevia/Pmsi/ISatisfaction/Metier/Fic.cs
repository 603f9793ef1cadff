/*
 * Builds the full paths of the iSatisfaction document, configuration and ini files by joining Rep
 * folders with the GLO name fields.
 */
using Quatevia.Pmsi.Utils;
using System;
using System.Data.SQLite;
using System.Windows.Forms;





using Quatevia.Pmsi.Commun.Ini;

using Quatevia.Pmsi.Commun;

using System.Runtime.CompilerServices;

namespace Quatevia.Pmsi.ISatisfaction.Metier
{
    public class Fic
    {
        public static string docISatisfaction;

        public static string allUsers;
 
        public static string user;

        // ------------
        //fichiers iSatisfaction
        // ------------
        public static String fichierCfgISatisfaction;
        public static String fichierIniISatisfaction;



        /// <summary>
        /// This runs once, on the first access to Fic. The paths therefore use whatever Rep holds
        /// at that moment, and a later RecalculeRepertoire call does not change them. A null
        /// RepTravail is joined as an empty string.
        /// </summary>
        static Fic()
        {
            docISatisfaction = Rep.Doc + "\\" + GLO.m_strRacineMaj + ".xls";
            allUsers = Rep.Demarrage + "\\" + GLO.m_strRacineMaj + ".cfg";
            user = Rep.AppData + "\\" + GLO.m_strApplication + ".ini";

            fichierCfgISatisfaction = Rep.Demarrage + "\\" + GLO.m_strRacineMaj + ".ini";
            fichierIniISatisfaction = Rep.RepTravail + "\\" + GLO.m_strRacineMaj + ".ini";
            }

    }

    }
