/*
 * Checks one parsed patient line field by field and records any problems against its line number.
 * ValiderInfos resets the shared static fields and applies each rule in turn. Every failed rule
 * appends a short token such as "#non valorisé;" or "#erroné;" to erreurs. The small Est* helpers
 * and CalculerAge supply the format and age tests. At the end, a non-empty error string is added
 * to Moteur.ErrImport under pat.noLigneFicImport. Because the state is static, each call fully
 * resets it before use.
 */
using System;

using System.Text.RegularExpressions;

using Quatevia.Pmsi.ISatisfaction.Metier;

namespace Quatevia.Pmsi.ISatisfaction.Metier.ImportFicPatEtab.CtlImport
{
    // CTL003 DIM-MCO
    public class Validation
    {
        private String texte = String.Empty;
        /// <summary>
        /// Tokens are appended in rule order with no field name. For example, an empty FINESS
        /// number alone yields "#non valorisé;#erroné;".
        /// </summary>
        private static String erreurs = String.Empty;
        private static String toutesErreurs = String.Empty;
        /// <summary>
        /// Entry and exit dates rebuilt as dd/MM/yyyy. They are filled only when both raw dates
        /// pass EstDateValide.
        /// </summary>
        private static String dateEntree = String.Empty;
        private static String dateSortie = String.Empty;
        private static int dureeSejour = 0;
        /// <summary>
        /// These flags block the duration and period checks when either date is missing, invalid or
        /// inconsistent.
        /// </summary>
        private static Boolean dateEntreeErronee = false;
        private static Boolean dateSortieErronee = false;

        // CTL003 DIM-MCO
        static public void ValiderInfos(FormatFicPatEtab pat)
        {
            // The static fields are cleared at every call, so nothing from the previous line leaks
            // into this one.
            erreurs = String.Empty;
            toutesErreurs = String.Empty;
            dateEntree = String.Empty;
            dateSortie = String.Empty;
            dureeSejour = 0;
            dateEntreeErronee = false;
            dateSortieErronee = false;

            // The age stays 0 when no birth date is given, so the under-18 responsible-person
            // rules below then apply.
            int mAgeAnnees = 0;

            // This is called before Moteur.DatePeriodeDebut and DatePeriodeFin are read for the
            // period check further down.
            Routines.RenseignerDatesPeriode();

            if (pat.noFiness.Length == 0)
            {
                erreurs +=
                    "#non valorisé;";
            }

            // Règle n° 3 
            if (pat.noFiness.Length != 9 || pat.noFiness != Moteur.ChaineNoFiness)
            {
                // An empty number also lands here, because length 0 is not 9. The value must equal
                // Moteur.ChaineNoFiness exactly.
                erreurs +=
                    "#erroné;";
            }

            // Règle n° 4 
            if (pat.raisonSociale.Length == 0)
            {
                erreurs +=
                    "#non valorisé;";
            }

            // Règle n° 5 
            if (pat.raisonSociale.Length > 50)
            {
                erreurs +=
                    "#trop long;";
            }

            // Règle n° 6 
            if (pat.civilite.Length == 0)
            {
                erreurs +=
                    "#non valorisé;";
            }

            // Règle n° 7 
            if (pat.civilite.Length > 5 || !EstCiviliteValide(pat.civilite))
            {
                // The civility must be at most 5 characters made only of digits and hyphens. An
                // empty value passes this test and is reported only by rule 6.
                erreurs +=
                    "#erroné;";
            }

            // Règle n° 8 
            if (pat.nomUsagePatient.Length == 0)
            {
                erreurs +=
                    "#non valorisé;";
            }

            // Règle n° 9 
            if (pat.nomUsagePatient.Length > 30)
            {
                erreurs +=
                    "#trop long;";
            }

            // Règle n° 9bis 
            if (pat.nomNaissancePatient.Length > 30)
            {
                erreurs +=
                    "#trop long;";
            }

            // Règle n° 10 
            if (pat.prenomPatient.Length == 0)
            {
                erreurs +=
                    "#non valorisé;";
            }

            // Règle n° 11 
            if (pat.prenomPatient.Length > 30)
            {
                erreurs +=
                    "#trop long;";
            }

            // Règle n° 12 
            if (pat.dateNaissance.Length == 0)
            {
                erreurs +=
                    "#non valorisé;";
            }

            // Règle n° 13 
            if (!EstDateValide(pat.dateNaissance))
            {
                // An empty or too short birth date fails EstDateValide too, so it gets both "non
                // valorisé" and "erroné".
                erreurs +=
                    "#erroné;";
            }

            // Règle n° 14 
            if (pat.sexePatient.Length == 0)
            {
                erreurs +=
                    "#non valorisé;";
            }
            else if (pat.sexePatient != "1" && pat.sexePatient != "2")
            {
                // Only the codes "1" and "2" are accepted for sex.
                erreurs +=
                    "#erroné;";
            }

            if (pat.dateNaissance.Length > 0)
            {
                DateTime dt1 = LOTAS.UtilsLoTas.Parse2DateTimeOrDefault(pat.dateNaissance, LOTAS.UtilsLoTas.DATE_DEB_DEFAUT);
                // An unparseable birth date gives age 199, which counts as an adult and skips the
                // responsible-person rules.
                if (dt1 == LOTAS.UtilsLoTas.DATE_DEB_DEFAUT)
                    mAgeAnnees = 199;
                else
                    mAgeAnnees = CalculerAge(dt1);
            }

            if (pat.NomUsageResponsable.Length == 0 && mAgeAnnees < 18)
            {
                // The responsible person's fields are required only for minors. For example, a
                // patient aged 17 with no responsible name gets "#non valorisé;".
                erreurs +=
                    "#non valorisé;";
            }

            // Règle n° 9bis 
            if (pat.NomUsageResponsable.Length > 30 && mAgeAnnees < 18)
            {
                erreurs +=
                    "#trop long;";
            }

            // Règle n° 9bis 
            if (pat.NomNaissanceResponsable.Length > 30 && mAgeAnnees < 18)
            {
                erreurs +=
                    "#trop long;";
            }

            // Règle n° 10 
            if (pat.PrenomResponsable.Length == 0 && mAgeAnnees < 18)
            {
                erreurs +=
                    "#non valorisé;";
            }

            // Règle n° 11 
            if (pat.PrenomResponsable.Length > 30 && mAgeAnnees < 18)
            {
                erreurs +=
                    "#trop long;";
            }

            // Règle n° 13 
            if (pat.NumTelFixe.Length != 0 && pat.NumTelFixe.Length > 30)
            {
                erreurs +=
                    "#trop long;";
            }

            // Règle n° 13 
            if (pat.NumTelPort.Length != 0 && pat.NumTelPort.Length > 30)
            {
                erreurs +=
                    "#trop long;";
            }

            if (pat.NumTelFixe.Length == 0 && pat.NumTelPort.Length == 0)
            {
                // Either phone number is enough. Parse has already added a leading "0" to
                // 9-character numbers.
                erreurs +=
                    "#non valorisé;";
            }

            // Règle n° 15 
            if (pat.adresse1.Length == 0 && pat.adresse2.Length == 0)
            {
                // One address line is enough, and each line may hold up to 120 characters.
                erreurs +=
                    "#non valorisé;";
            }

            // Règle n° 16 
            if (pat.adresse1.Length > 120 && pat.adresse1.Length != 0)
            {
                erreurs +=
                    "#trop long;";
            }

            // Règle n° 16 
            if (pat.adresse2.Length > 120 && pat.adresse2.Length != 0)
            {
                erreurs +=
                    "#trop long;";
            }

            // Règle n° 17 
            if (pat.codePostal.Length == 0)
            {
                erreurs +=
                    "#non valorisé;";
            }

            // Règle n° 18 
            if (pat.codePostal.Length != 0 && !EstCodePostalValide(pat.codePostal))
            {
                // The postal code must be exactly five digits.
                erreurs +=
                    "#erroné;";
            }

            // CTL017 DIM-MCO Module ville obligatoire
            if (pat.ville.Length == 0)
            {
                // The town is required, up to 50 characters.
                erreurs +=
                    "#non valorisé;";
            }
            else if (pat.ville.Length > 50)
            {
                erreurs +=
                    "#trop long;";
            }

            // Règle n° 20
            if (pat.noAdminSej.Length == 0)
            {
                erreurs +=
                    "#non valorisé;";
            }
            else if (!EstAlphanumerique(pat.noAdminSej) || pat.noAdminSej.Length > 20)
            {
                // Only letters, digits and hyphens are allowed, up to 20 characters. The IPP below
                // follows the same rule.
                erreurs +=
                    "#erroné;";
            }

            // Règle n° 22
            if (pat.noIPP.Length == 0)
            {
                erreurs +=
                    "#non valorisé;";
            }
            else if (!EstAlphanumerique(pat.noIPP) || pat.noIPP.Length > 20)
            {
                erreurs +=
                    "#erroné;";
            }

            // Règle n° 23
            if (pat.DateEntree.Length == 0)
            {
                erreurs +=
                    "#non valorisé;";
                // A missing entry date sets the flag, so the duration check below is skipped.
                dateEntreeErronee = true;
            }
            else if (EstDateValide(pat.DateEntree) && !EstDateValide(pat.DateSortie))
            {
                // A valid entry date with a wrong exit date: rule 25 reports the exit date.
            }
            else if (EstDateValide(pat.DateSortie) && EstDateValide(pat.DateEntree))
            {
                //convert to dd/mm/yyyy
                dateEntree = pat.DateEntree.Substring(0, 2) + "/" + pat.DateEntree.Substring(2, 2) + "/" + pat.DateEntree.Substring(4, 4);
                //convert to dd/mm/yyyy
                dateSortie = pat.DateSortie.Substring(0, 2) + "/" + pat.DateSortie.Substring(2, 2) + "/" + pat.DateSortie.Substring(4, 4);

                // The dd/MM/yyyy strings are parsed with Routines' format, whatever the culture.
                if (DateTime.ParseExact(dateEntree, Routines.DATE_FORMAT, Routines.DATE_PROVIDER) > DateTime.ParseExact(dateSortie, Routines.DATE_FORMAT, Routines.DATE_PROVIDER))
                {
                    // Equal dates do not trigger this, since the test is strictly "greater than".
                    // They are caught later by the minimum-duration rule.
                    erreurs +=
                        "#incohérente;";
                    dateEntreeErronee = true;
                }
            }
            else
            {
                erreurs +=
                    "#erroné;";
                // An invalid entry date goes through this branch.
                dateEntreeErronee = true;
            }


            // Règle n° 24
            if (pat.DateSortie.Length == 0)
            {
                // An empty exit date also fails rule 25 below, so it gets both tokens.
                erreurs +=
                    "#non valorisé;";
            }

            // Règle n° 25
            if (!EstDateValide(pat.DateSortie))
            {
                erreurs +=
                    "#erroné;";
                dateSortieErronee = true;
            }

            // Both flags are false only when the both-valid branch above ran without
            // inconsistency. That guarantees dateEntree and dateSortie are filled before
            // ParseExact reads them.
            if (!dateEntreeErronee && !dateSortieErronee)
            {
                TimeSpan d = DateTime.ParseExact(dateSortie, Routines.DATE_FORMAT, Routines.DATE_PROVIDER) - DateTime.ParseExact(dateEntree, Routines.DATE_FORMAT, Routines.DATE_PROVIDER);
                // Whole days between the dates. For example, entry on the 10th and exit on the
                // 11th of the same month gives 1.
                dureeSejour = d.Days;

                // The period bounds are stored as yyyyMMdd and are rebuilt here as dd/MM/yyyy to
                // match Routines.DATE_FORMAT.
                String s1 = Moteur.DatePeriodeDebut.Substring(6, 2) + "/" + Moteur.DatePeriodeDebut.Substring(4, 2) + "/" + Moteur.DatePeriodeDebut.Substring(0, 4);
                String s2 = Moteur.DatePeriodeFin.Substring(6, 2) + "/" + Moteur.DatePeriodeFin.Substring(4, 2) + "/" + Moteur.DatePeriodeFin.Substring(0, 4);

                if (DateTime.ParseExact(dateSortie, Routines.DATE_FORMAT, Routines.DATE_PROVIDER) < DateTime.ParseExact(s1, Routines.DATE_FORMAT, Routines.DATE_PROVIDER) || DateTime.ParseExact(dateSortie, Routines.DATE_FORMAT, Routines.DATE_PROVIDER) > DateTime.ParseExact(s2, Routines.DATE_FORMAT, Routines.DATE_PROVIDER))
                {
                    // The exit date must fall within the period, with both bounds inclusive.
                    erreurs +=
                        "#hors période;";
                }

                if (dureeSejour < 2)
                {
                    // Stays shorter than 2 days are rejected. Same-day and next-day exits, with 0
                    // or 1 days, fail here.
                    erreurs +=
                        "#erroné;";
                }
            }

            // Règle n° 27
            if (pat.modeSortie.Length == 0)
            {
                erreurs +=
                    "#non valorisé;";
            }
            else if (pat.modeSortie != "9")
            {
                // The exit mode must be exactly "9".
                erreurs +=
                    "#erroné;";
            }

            // Règle n° 28
            if (pat.derniereUF.Length == 0)
            {
                erreurs +=
                    "#non valorisé;";
            }
            else if (pat.derniereUF != "2203")
            {
                // The last unit must be exactly "2203".
                erreurs +=
                    "#erroné;";
            }

            if (Moteur.ColIppTransmis != null)
            {
                // The IPP is looked up among the collection's values, not its keys. When
                // ColIppTransmis is null, this check is skipped.
                if (Moteur.ColIppTransmis.ContainsValue(pat.noIPP))
                    erreurs +=
                        "#déjà fourni;";
            }

            if (erreurs != String.Empty)
            {
                // Only lines with at least one failed rule are recorded.
                Moteur.ErrImport.Add(pat.noLigneFicImport, erreurs);
            }
        }

        /// <summary>
        /// Expects ddMMyyyy; characters after the eighth are ignored. A string shorter than 8 makes
        /// Substring throw, non-digits make Convert throw, and an impossible day such as 29 in
        /// February of a non-leap year makes DateTime throw. Each of these ends in false.
        /// </summary>
        static Boolean EstDateValide(String date)
        {
            try
            {
                string jour = date.Substring(0, 2);
                string mois = date.Substring(2, 2);
                string annee = date.Substring(4, 4);

                new DateTime(Convert.ToInt32(annee), Convert.ToInt32(mois), Convert.ToInt32(jour));

                return true;
            }
            catch
            {
                return false;
            }
        }

        static Boolean EstCodePostalValide(String codePostal)
        {
            try
            {
                // The pattern is anchored at both ends, so "1234" and "123456" both fail.
                Regex regExp = new Regex(@"^\d{5}$");
                Match match = regExp.Match(codePostal);
                if (match.Success)
                {
                    return true;
                }

                return false;
            }
            catch
            {
                return false;
            }
        }

        static Boolean EstCiviliteValide(String civilite)
        {
            // This matches any character that is not a digit or a hyphen. A value is valid when no
            // such character exists, so the empty string counts as valid.
            Regex regExp = new Regex("[^0-9-]");
            return !regExp.IsMatch(civilite);
        }

        static Boolean EstAlphanumerique(String valeur)
        {
            // This is the same approach as EstCiviliteValide, with ASCII letters added to the
            // allowed set.
            Regex regExp = new Regex("[^a-zA-Z0-9-]");
            return !regExp.IsMatch(valeur);
        }

        static int CalculerAge(DateTime dateNaissance)
        {
            // Year difference, reduced by one when this year's birthday has not yet come. For
            // example, someone born on day 15 of a month and checked on day 10 of that month, 18
            // years later, is 17.
            int age = DateTime.Now.Year - dateNaissance.Year;
            if (DateTime.Now.Month < dateNaissance.Month || DateTime.Now.Month == dateNaissance.Month && DateTime.Now.Day < dateNaissance.Day) age--;
            return age;
        }
    }
}
