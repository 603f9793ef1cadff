/*
 * Before a patient export, checks in order that a patient file was imported, that the Finess
 * number is set and that the export folder is set. The first unmet condition shows its own warning
 * and returns false, so the user sees one problem at a time; true means all three hold.
 */
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Quatevia.Pmsi.ISatisfaction.Metier;

namespace ImportValidation
{
	internal class ImportPrerequisiteChecker
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool CheckImportPrerequisites()
		{
			if (!Moteur.BoolImportOK)
			{
				string importMessage = "Vous devez d'abord importer un fichier patients natifs";
				MessageBox.Show(importMessage, "Traitement non autorisé", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return false;
			}
			// Null and empty both count as missing; a whitespace-only value passes.
			if (Moteur.ChaineNoFiness == null || Moteur.ChaineNoFiness == string.Empty)
			{
				string finessMessage = "Le numéro Finess doit être renseigné avant d'exporter un fichier de patients";
				MessageBox.Show(finessMessage, "Traitement non autorisé", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return false;
			}
			if (Moteur.DossFicInstitut == null || Moteur.DossFicInstitut == string.Empty)
			{
				string folderMessage = "Le dossier d'export doit être renseigné avant d'exporter un fichier de patients";
				MessageBox.Show(folderMessage, "Traitement non autorisé", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return false;
			}
			return true;
		}
	}
}
