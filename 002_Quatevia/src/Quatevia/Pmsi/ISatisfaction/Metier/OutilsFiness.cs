/*
 * Collects the backup files whose path contains "ISatis-S" and appends to the caller's list, for
 * each group of names sharing a prefix, the one most recently created. Returns false after a
 * warning box if any step fails, true otherwise.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System;
using System.IO;


namespace Quatevia.Pmsi.ISatisfaction.Metier
{
    public class OutilsFiness
{
		public static bool RecupSauvegardes(List<string> listeSauv)
		{
			string[] listefic;
			string nomfic;
			FileInfo infosauv1 = null;
			FileInfo infosauv2 = null;
			ArrayList ListeFichiers = new ArrayList();
			string fichierProbable = string.Empty;
			string nomfichiersauv1;
			string nomfichiersauv2;
			string nomfiltre;
			int lgfic = 14;
			string message;
			bool ficMultiVersion;
			try
			{
				listefic = Directory.GetFiles(Rep.Sauvegarde);
				foreach (string fic in listefic)
				{
					nomfic = fic;
					if ((nomfic.Contains("ISatis-S")))
					{
						// Named as Windows names it, folder and file joined by a backslash.
						ListeFichiers.Add(Rep.Sauvegarde + "\\" + Path.GetFileName(fic));
					}
				}
				ListeFichiers.Sort();
			    nomfichiersauv2 = "";
				foreach (string fic in ListeFichiers)
				{
					// The key starts at the last backslash, so its first 9 characters are the
					// backslash plus 8 name characters; names under 13 characters make Substring
					// throw, handled by the catch.
					nomfiltre = fic.Substring(fic.LastIndexOf("\\"));
					nomfichiersauv1 = nomfiltre.Substring(0, lgfic);
					infosauv1 = new FileInfo(fic);
					if (nomfichiersauv2 == "")
					{
						fichierProbable = fic;
						nomfichiersauv2 = fic.Substring(0, lgfic);
					}
					else
					{
						nomfiltre = fichierProbable.Substring(fichierProbable.LastIndexOf("\\"));
						nomfichiersauv2 = nomfiltre.Substring(0, lgfic);
						infosauv2 = new FileInfo(fichierProbable);
						if ((nomfichiersauv1.Substring(0, 9) == nomfichiersauv2.Substring(0, 9)))
						{
							// Within a group the newest creation time wins; on a tie the later
							// name in sort order wins.
							if ((infosauv1.CreationTime >= infosauv2.CreationTime))
							{
								fichierProbable = fic;
							}
						}
						else
						{
							// A new prefix closes the previous group, whose winner is appended.
							listeSauv.Add(fichierProbable);
							fichierProbable = fic;
						}
					}
				}
				// Appends the last group's winner; with no matching file nothing is added and the
				// method still returns true.
				if (fichierProbable != string.Empty)
				{
					listeSauv.Add(fichierProbable);
				}
				ficMultiVersion = true;
			}
			catch (Exception ex)
			{
				message = string.Format("le répertoire{0} des sauvegardes n'a pas être lu{0}le message d'erreur est {1}", System.Environment.NewLine, ex.Message);
				MessageBox.Show(message, "ISatisfaction - QuateVia", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				ficMultiVersion = false;
			}
			return ficMultiVersion;
		}
}
}
