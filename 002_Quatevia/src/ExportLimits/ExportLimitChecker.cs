/*
 * Decides whether a patient export may go ahead by counting rows of the PATIENTS table in the
 * SQLite file named by paramSQLite.baseSQLite. It leaves the exported count, the exportable count
 * and the remaining quota on Moteur for later steps. A reached quota or any exception shows a
 * warning box and returns false. The command and connection are released in finally on every path.
 */
using System;
using System.Data.SQLite;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Quatevia.Pmsi.ISatisfaction.Donnees;
using Quatevia.Pmsi.ISatisfaction.Metier;

namespace ExportLimits
{
	internal class ExportLimitChecker
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool CheckExportLimits()
		{
			SQLiteConnection connection = null;
			SQLiteCommand command = null;
			try
			{
				string connectionString = "Data Source=" + Quatevia.Pmsi.ISatisfaction.Donnees.paramSQLite.baseSQLite + ";Version=3;";
				connection = new SQLiteConnection(connectionString);
				connection.Open();
				command = connection.CreateCommand();
				// Already exported means EXPORT=1 with a non-empty surname and first name;
				// reaching EntierNbPatMaxParametres stops here, before the second count runs.
				command.CommandText = "SELECT COUNT(*) FROM PATIENTS WHERE NOM <> '' AND PRENOM <> '' AND EXPORT=1;";
				Moteur.EntierNbPatExportes = System.Convert.ToInt32(command.ExecuteScalar().ToString());
				if (Moteur.EntierNbPatExportes >= Moteur.EntierNbPatMaxParametres)
				{
					string message = "Vous ne pouvez pas exporter de nouveaux patients puisque leur nombre maxi a déjà été atteint pour la période en cours. Supprimez d'abord les patients déjà exportés pour continuer.";
					MessageBox.Show(message, "Export Patients", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					return false;
				}
				// Exportable rows also need a sex, an establishment reference and a birth date
				// shaped like 12/05/1980, since each LIKE underscore matches exactly one
				// character.
				command.CommandText = "SELECT COUNT(*) FROM PATIENTS WHERE NOM <> '' AND PRENOM <> '' AND SEXE <> '' AND DATE_NAIS LIKE '__/__/____' AND NUM_ETAB_REF <> '';";
				Moteur.EntierNbPatExportables = System.Convert.ToInt32(command.ExecuteScalar().ToString());
				// Remaining quota: for example, a maximum of 100 with 40 already exported leaves
				// 60.
				Moteur.EntierNbPatAexporter = Moteur.EntierNbPatMaxParametres - Moteur.EntierNbPatExportes;
				if (Moteur.EntierNbPatAexporter <= 0)
				{
					string limitMessage = "Vous ne pouvez pas exporter de nouveaux patients puisque leur nombre maxi a déjà été atteint pour la période en cours. Supprimez d'abord les patients déjà exportés pour continuer.";
					MessageBox.Show(limitMessage, "Export Patients", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					return false;
				}
				return true;
			}
			catch (Exception ex)
			{
				string errorMessage = string.Format("Anomalie technique détectée : {0}{1}", Environment.NewLine, ex.Message);
				MessageBox.Show(errorMessage, "Import Patients", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return false;
			}
			finally
			{
				if (command != null)
				{
					command.Dispose();
				}
				if (connection != null)
				{
					// The connection is closed only when Open succeeded; a failed Open leaves it
					// not open.
					if (connection.State == System.Data.ConnectionState.Open)
					{
						connection.Close();
					}
				}
			}
		}
	}
}
