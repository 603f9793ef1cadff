/*
 * Small helpers for the patient workflow: checking import inputs, turning eight-digit ddMMyyyy
 * strings into display or DateTime values, computing an age, zipping a folder and opening a file
 * with its associated program. They also derive the current period's start and end as yyyyMMdd
 * strings from Moteur state. Date parsing relies on the format and culture set in the static
 * constructor.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Quatevia.Outils.ZipLib;
using Quatevia.Pmsi.ISatisfaction.Metier;

namespace Quatevia.Pmsi.ISatisfaction.Metier
{
	public class Routines
	{
		public static CultureInfo DATE_PROVIDER;

		public static string DATE_FORMAT;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool VerifSaisieImportFicEtab()
		{
			// Only the empty string fails; a null value differs from string.Empty and passes.
			if (Moteur.ChaineNoFiness == string.Empty)
			{
				return false;
			}
			if (Moteur.FicPatientsEtab == string.Empty)
			{
				return false;
			}
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static int CalculateAge(DateTime birthdate)
		{
			int result = DateTime.Now.Year - birthdate.Year;
			// The year difference drops by one before the birthday: for someone born 15/06/2000,
			// on 10/06/2024 it gives 24 - 1 = 23.
			if (DateTime.Now.Month >= birthdate.Month && (DateTime.Now.Month != birthdate.Month || DateTime.Now.Day >= birthdate.Day))
			{
				return result;
			}
			return --result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool IsAlphaNumeric(string strToCheck)
		{
			Regex regex = new Regex("^[a-zA-Z0-9 ]*$");
			// True means strToCheck holds some character other than an ASCII letter, digit or
			// space; an empty string gives false.
			return !regex.IsMatch(strToCheck);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string GetStringFormatDate(string date)
		{
			// "25122023" becomes "25/12/2023"; an input of fewer than eight characters throws
			// ArgumentOutOfRangeException.
			return date.Substring(0, 2) + "/" + date.Substring(2, 2) + "/" + date.Substring(4, 4);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static DateTime Parse2DateTime(string str2parse)
		{
			// An impossible date such as "31022023" fails ParseExact with a FormatException.
			return DateTime.ParseExact(string.Format("{0}/{1}/{2}", str2parse.Substring(0, 2), str2parse.Substring(2, 2), str2parse.Substring(4, 4)), DATE_FORMAT, DATE_PROVIDER);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool ArchiverDossier(string rep, string fichier, string repDest)
		{
			try
			{
				new QuateviaZipNetLib
				{
					FolderToZip = rep,
					ZipFileName = fichier
				}.ZipFolder();
				return true;
			}
			catch (Exception ex)
			{
				string text = "Un problème est survenu lors de l'archivage du dossier des patients : ";
				text = text + Environment.NewLine + Environment.NewLine;
				text += ex.Message;
				MessageBox.Show(text, "Archivage dossier", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return false;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void AfficheFichier(string fichier)
		{
			string text = string.Empty;
			if (File.Exists(fichier))
			{
				Process.Start(fichier);
				return;
			}
			// File.Exists returns false for null, so a null argument reaches this branch.
			if (fichier != null)
			{
				text = "Le fichier " + fichier + " n'a pas pu être trouvé";
			}
			else
			{
				text = "Aucun fichier n'a été sélectionné";
			}
			MessageBox.Show(text, "Affichage du fichier", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void RenseignerDatesPeriode()
		{
			// A period number missing from the map makes the indexer return null and ToString
			// throw.
			string chaine = Moteur.ChainesPeriodes[Moteur.ChaineNumPeriode].ToString();
			Moteur.DatePeriodeDebut = PeriodeMin(chaine);
			Moteur.DatePeriodeFin = PeriodeMax(chaine);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string PeriodeMin(string periode)
		{
			// Characters 3 to 12 hold a dd/MM/yyyy date, reordered so that "01/04/2024" gives
			// "20240401", a form whose string order matches date order.
			return periode.Substring(9, 4) + periode.Substring(6, 2) + periode.Substring(3, 2);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string PeriodeMax(string periode)
		{
			// Reads a second dd/MM/yyyy date at characters 17 to 26 the same way; strings shorter
			// than 27 characters throw.
			return periode.Substring(23, 4) + periode.Substring(20, 2) + periode.Substring(17, 2);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		static Routines()
		{
			DATE_PROVIDER = CultureInfo.InvariantCulture;
			DATE_FORMAT = "dd/MM/yyyy";
		}
	}
}
