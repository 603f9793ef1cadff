/*
 * Manages the reporting periods kept in the PERIODES and PARAMETRES tables of the SQLite database
 * and mirrors them in shared Moteur state. PeriodeEnCours loads the period map into
 * Moteur.ChainesPeriodes, seeding the table from Moteur.ChainesPeriodesConfig when it is empty. It
 * also reads the current period number into Moteur.ChaineNumPeriode and sets
 * Moteur.BoolExportPossible. GestionCouleursPeriodes colours the four period labels from that
 * number, so it reads what PeriodeEnCours last stored. ChangerPeriode moves the stored current
 * period forward by one, up to period 4.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SQLite;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Quatevia.Pmsi.ISatisfaction.Donnees;
using Quatevia.Pmsi.ISatisfaction.Metier;

namespace Quatevia.Pmsi.ISatisfaction.Metier
{
	public class GestionPeriodes
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool PeriodeEnCours()
		{
			SQLiteConnection connection = null;
			SQLiteCommand command = null;
			SQLiteCommand catalogCommand = null;
			// Shared state is reset first, so after a failure the period number is empty and the
			// map holds only what was read before the error.
			Moteur.ChaineNumPeriode = string.Empty;
			string nbPeriodes = string.Empty;
			Moteur.ChainesPeriodes = new Hashtable();
			string valeur = string.Empty;
			string cle = string.Empty;
			SQLiteDataReader reader = null;
			try
			{
				string connectionString = "Data Source=" + Quatevia.Pmsi.ISatisfaction.Donnees.paramSQLite.baseSQLite + ";Version=3;";
				connection = new SQLiteConnection(connectionString);
				connection.Open();
				command = connection.CreateCommand();
				command.CommandText = "SELECT COUNT(*) FROM PERIODES";
				nbPeriodes = command.ExecuteScalar().ToString();
				// COUNT(*) returns a number: an empty table, "0", gets the four configured periods.
				if (nbPeriodes == "0")
				{
					Moteur.ChainesPeriodes.Add("1", Moteur.ChainesPeriodesConfig["1"]);
					Moteur.ChainesPeriodes.Add("2", Moteur.ChainesPeriodesConfig["2"]);
					Moteur.ChainesPeriodes.Add("3", Moteur.ChainesPeriodesConfig["3"]);
					Moteur.ChainesPeriodes.Add("4", Moteur.ChainesPeriodesConfig["4"]);
					foreach (DictionaryEntry entry in Moteur.ChainesPeriodes)
					{
						cle = Convert.ToString(entry.Key);
						valeur = Convert.ToString(entry.Value);
						// Values are bound as parameters, and the list is cleared for each row so
						// each insert carries only the current key and value.
						command.CommandText = "INSERT INTO PERIODES VALUES (@cle,@valeur);";
						command.Parameters.Clear();
						command.Parameters.AddWithValue("@cle", cle);
						command.Parameters.AddWithValue("@valeur", valeur);
						command.ExecuteNonQuery();
					}
					command.Parameters.Clear();
				}
				else
				{
					command.CommandText = "SELECT LIBELLE,NUM FROM PERIODES";
					reader = command.ExecuteReader();
					while (reader.Read())
					{
						// Hashtable.Add throws on a duplicate LIBELLE, which lands in the catch
						// and is reported as a database failure.
						Moteur.ChainesPeriodes.Add(reader[0].ToString(), reader[1].ToString());
					}
					reader.Close();
				}
				command.CommandText = "SELECT VAL FROM PARAMETRES WHERE CLE='PERIODEENC'";
				// With no PERIODEENC row, ExecuteScalar returns null and ToString throws, so a
				// missing row is also reported through the catch.
				Moteur.ChaineNumPeriode = command.ExecuteScalar().ToString();
				// A set value is parsed only so that a non-numeric setting throws and is reported
				// through the catch below; an empty one is handled next.
				if (Moteur.ChaineNumPeriode != string.Empty)
					int.Parse(Moteur.ChaineNumPeriode);
				if (Moteur.ChaineNumPeriode == string.Empty)
				{
					catalogCommand = connection.CreateCommand();
					// The scalar result of this catalog query decides the empty-period case. Below
					// 4, for example 3, export stays possible and true is returned; 4 or more
					// blocks export with a warning and returns false.
					catalogCommand.CommandText = MessageCatalog.ResourceStrings.HyPgfLMnu(15982);
					int resultatRequete = Convert.ToInt32(catalogCommand.ExecuteScalar());
					if (resultatRequete < 4)
					{
						Moteur.BoolExportPossible = true;
						return true;
					}
					Moteur.BoolExportPossible = false;
					string message = MessageCatalog.ResourceStrings.HyPgfLMnu(16084);
					MessageBox.Show(message, MessageCatalog.ResourceStrings.HyPgfLMnu(16324), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					return false;
				}
				Moteur.BoolExportPossible = true;
				return true;
			}
			catch (Exception)
			{
				// Every failure, including a non-numeric period or a duplicate key, gets this same
				// database-unavailable message and returns false.
				string message = "Chargement des périodes impossible pour la raison suivante : " + Environment.NewLine + Environment.NewLine + "le serveur de base de données n'est pas disponible ou mal installé";
				MessageBox.Show(message, "Erreurs", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return false;
			}
			finally
			{
				// The reader may still be open if an exception hit between ExecuteReader and the
				// explicit Close.
				if (reader != null)
				{
					reader.Close();
				}
				if (command != null)
				{
					command.Dispose();
				}
				if (catalogCommand != null)
				{
					catalogCommand.Dispose();
				}
				if (connection != null)
				{
					if (connection.State == ConnectionState.Open)
					{
						connection.Close();
					}
				}
			}
		}

		/// <summary>
		/// Periods before the current one are IndianRed, the current one Green and later ones
		/// Black; for example, "3" gives red, red, green, black. In period 4 the last label is
		/// green only while Moteur.BoolExport is false. Any other value, including the empty string
		/// left by a failed load, turns all four red.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void GestionCouleursPeriodes()
		{
			switch (Moteur.ChaineNumPeriode)
			{
				case "1":
					Moteur.lblPeriode1.ForeColor = Color.Green;
					Moteur.lblPeriode2.ForeColor = Color.Black;
					Moteur.lblPeriode3.ForeColor = Color.Black;
					Moteur.lblPeriode4.ForeColor = Color.Black;
					break;
				case "2":
					Moteur.lblPeriode1.ForeColor = Color.IndianRed;
					Moteur.lblPeriode2.ForeColor = Color.Green;
					Moteur.lblPeriode3.ForeColor = Color.Black;
					Moteur.lblPeriode4.ForeColor = Color.Black;
					break;
				case "3":
					Moteur.lblPeriode1.ForeColor = Color.IndianRed;
					Moteur.lblPeriode2.ForeColor = Color.IndianRed;
					Moteur.lblPeriode3.ForeColor = Color.Green;
					Moteur.lblPeriode4.ForeColor = Color.Black;
					break;
				case "4":
					Moteur.lblPeriode1.ForeColor = Color.IndianRed;
					Moteur.lblPeriode2.ForeColor = Color.IndianRed;
					Moteur.lblPeriode3.ForeColor = Color.IndianRed;
					Moteur.lblPeriode4.ForeColor = ((!Moteur.BoolExport) ? Color.Green : Color.IndianRed);
					break;
				default:
					Moteur.lblPeriode1.ForeColor = Color.IndianRed;
					Moteur.lblPeriode2.ForeColor = Color.IndianRed;
					Moteur.lblPeriode3.ForeColor = Color.IndianRed;
					Moteur.lblPeriode4.ForeColor = Color.IndianRed;
					break;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool ChangerPeriode()
		{
			SQLiteConnection connection = null;
			SQLiteCommand command = null;
			try
			{
				string connectionString = "Data Source=" + Quatevia.Pmsi.ISatisfaction.Donnees.paramSQLite.baseSQLite + ";Version=3;";
				connection = new SQLiteConnection(connectionString);
				connection.Open();
				command = connection.CreateCommand();
				// The current period's row gets the period after the one just exported, the last
				// period staying the last.
				command.CommandText = "UPDATE PARAMETRES SET VAL=@val WHERE CLE='PERIODEENC'";
				// For example, "2" is stored as "3", while "4" gives min(5, 4) and stays "4". An
				// empty or non-numeric ChaineNumPeriode makes int.Parse throw into the catch.
				command.Parameters.AddWithValue("@val", Math.Min(int.Parse(Moteur.ChaineNumPeriode) + 1, 4).ToString());
				// If no PERIODEENC row exists, the update changes nothing and true is still
				// returned.
				command.ExecuteNonQuery();
				return true;
			}
			catch (Exception ex)
			{
				string message = string.Format("Anomalie technique détectée : {0}{1}", Environment.NewLine, ex.Message);
				MessageBox.Show(message, "Import Patients", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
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
					if (connection.State == ConnectionState.Open)
					{
						connection.Close();
					}
				}
			}
		}
	}
}
