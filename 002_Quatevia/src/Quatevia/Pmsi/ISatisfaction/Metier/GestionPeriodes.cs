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
	/// <summary>
	/// Loads the survey periods, shows which one is current and stores the chosen period number.
	/// </summary>
	public class GestionPeriodes
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool PeriodeEnCours()
		{
			SQLiteConnection i = null;
			SQLiteCommand o = null;
			SQLiteCommand p = null;
			Moteur.ChaineNumPeriode = string.Empty;
			string s = string.Empty;
			// The period table is rebuilt on every call, so keys added earlier do not raise
			// duplicate-key errors.
			Moteur.ChainesPeriodes = new Hashtable();
			string @as = string.Empty;
			string bf = string.Empty;
			SQLiteDataReader bg = null;
			try
			{
				string bh = "Data Source=" + Quatevia.Pmsi.ISatisfaction.Donnees.paramSQLite.baseSQLite + ";Version=3;";
				i = new SQLiteConnection(bh);
				i.Open();
				o = i.CreateCommand();
				o.CommandText = "SELECT COUNT(*) FROM PERIODES";
				s = o.ExecuteScalar().ToString();
				// COUNT(*) returns a number: an empty table, "0", gets the four configured periods.
				if (s == "0")
				{
					Moteur.ChainesPeriodes.Add("1", Moteur.ChainesPeriodesConfig["1"]);
					Moteur.ChainesPeriodes.Add("2", Moteur.ChainesPeriodesConfig["2"]);
					Moteur.ChainesPeriodes.Add("3", Moteur.ChainesPeriodesConfig["3"]);
					Moteur.ChainesPeriodes.Add("4", Moteur.ChainesPeriodesConfig["4"]);
					foreach (DictionaryEntry bi in Moteur.ChainesPeriodes)
					{
						bf = Convert.ToString(bi.Key);
						@as = Convert.ToString(bi.Value);
						o.CommandText = "INSERT INTO PERIODES VALUES (@cle,@valeur);";
						o.Parameters.Clear();
						o.Parameters.AddWithValue("@cle", bf);
						o.Parameters.AddWithValue("@valeur", @as);
						o.ExecuteNonQuery();
					}
					o.Parameters.Clear();
				}
				else
				{
					o.CommandText = "SELECT LIBELLE,NUM FROM PERIODES";
					bg = o.ExecuteReader();
					while (bg.Read())
					{
						// Keys are the LIBELLE column and values the NUM column; a repeated
						// LIBELLE makes Hashtable.Add throw and lands in the catch.
						Moteur.ChainesPeriodes.Add(bg[0].ToString(), bg[1].ToString());
					}
					bg.Close();
				}
				// The current period number is read from the PERIODEENC parameter row.
				o.CommandText = "SELECT VAL FROM PARAMETRES WHERE CLE='PERIODEENC'";
				Moteur.ChaineNumPeriode = o.ExecuteScalar().ToString();
				// A set value is parsed only so that a non-numeric setting throws and is reported
				// through the catch below; an empty one is handled next.
				if (Moteur.ChaineNumPeriode != string.Empty)
					int.Parse(Moteur.ChaineNumPeriode);
				if (Moteur.ChaineNumPeriode == string.Empty)
				{
					p = i.CreateCommand();
					p.CommandText = MessageCatalog.ResourceStrings.HyPgfLMnu(15982);
					int bj = Convert.ToInt32(p.ExecuteScalar());
					// Fewer than 4 from the catalogued query still allows export without a current
					// period.
					if (bj < 4)
					{
						Moteur.BoolExportPossible = true;
						return true;
					}
					Moteur.BoolExportPossible = false;
					string bk = MessageCatalog.ResourceStrings.HyPgfLMnu(16084);
					MessageBox.Show(bk, MessageCatalog.ResourceStrings.HyPgfLMnu(16324), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					return false;
				}
				Moteur.BoolExportPossible = true;
				return true;
			}
			catch (Exception)
			{
				string bl = "Chargement des périodes impossible pour la raison suivante : " + Environment.NewLine + Environment.NewLine + "le serveur de base de données n'est pas disponible ou mal installé";
				MessageBox.Show(bl, "Erreurs", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				bool result = false;
				return result;
			}
			finally
			{
				if (bg != null)
				{
					bg.Close();
				}
				if (o != null)
				{
					o.Dispose();
				}
				if (p != null)
				{
					p.Dispose();
				}
				if (i != null)
				{
					if (i.State == ConnectionState.Open)
					{
						i.Close();
					}
				}
			}
		}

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
					// In the last period the label turns IndianRed once BoolExport is set,
					// otherwise it stays Green.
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
			SQLiteConnection i = null;
			SQLiteCommand o = null;
			try
			{
				string p = "Data Source=" + Quatevia.Pmsi.ISatisfaction.Donnees.paramSQLite.baseSQLite + ";Version=3;";
				i = new SQLiteConnection(p);
				i.Open();
				o = i.CreateCommand();
				// The current period's row gets the period after the one just exported, the last
				// period staying the last.
				o.CommandText = "UPDATE PARAMETRES SET VAL=@val WHERE CLE='PERIODEENC'";
				o.Parameters.AddWithValue("@val", Math.Min(int.Parse(Moteur.ChaineNumPeriode) + 1, 4).ToString());
				o.ExecuteNonQuery();
				return true;
			}
			catch (Exception s)
			{
				string @as = string.Format("Anomalie technique détectée : {0}{1}", Environment.NewLine, s.Message);
				MessageBox.Show(@as, "Import Patients", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return false;
			}
			finally
			{
				if (o != null)
				{
					o.Dispose();
				}
				if (i != null)
				{
					if (i.State == ConnectionState.Open)
					{
						i.Close();
					}
				}
			}
		}
	}
}
