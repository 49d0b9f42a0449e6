/*
 * Turns raw values into French display text: an age from two dates, a sex label, a normative class
 * label, and a list of fields to correct. GetAge handles the two edge cases itself and relies on
 * ComputeAge for the years, months and days.
 */
using System;
using System.Collections.Generic;
using Quavelix.Domain.Enums;

namespace Quavelix.Domain.Tools
{
    public class Utils
    {
        #region Methods

        public static string GetAge(DateTime now, DateTime dateNaissance)
        {
            if (now < dateNaissance)
            {
                return "Age invalide";
            }

            if (now == dateNaissance)
            {
                return "Premier jour";
            }

            int annees;
            int mois;
            int jours;

            ComputeAge(now, dateNaissance, out annees, out mois, out jours);

            string age;

            if (annees == 1)
            {
                age = string.Format("1 an, {0} mois", mois);
            }
            else
            {
                age = string.Format("{0} ans, {1} mois", annees, mois);
            }

            // Only exactly one day uses the singular form; zero days reads as "0 jours".
            if (jours == 1)
            {
                age += ", 1 jour";
            }
            else
            {
                age += string.Format(", {0} jours", jours);
            }

            return age;
        }

        /// <summary>
        /// Counts the whole monthly anniversaries since birth, splits them into years and months,
        /// then takes the leftover days. Example: born on the 15th and now five days after the 26th
        /// monthly anniversary gives 26 months, which is 2 years, 2 months and 5 days.
        /// </summary>
        private static void ComputeAge(DateTime now, DateTime dateNaissance, out int annees, out int mois, out int jours)
        {
            // On an exact yearly anniversary the result is whole years with no months or days, and
            // the counting loop is skipped.
            if (dateNaissance.Month == now.Month && dateNaissance.Day == now.Day)
            {
                annees = now.Year - dateNaissance.Year;
                mois = 0;
                jours = 0;

                return;
            }

            int nbMois = 0;
            DateTime tempDate = dateNaissance;

            // Each pass tests the next anniversary. One that lands exactly on now is counted and
            // ends the loop; one past now is not counted.
            do
            {
                tempDate = dateNaissance.AddMonths(nbMois + 1);

                if (tempDate <= now)
                {
                    nbMois += 1;
                }
            }
            while (tempDate < now);

            annees = nbMois / 12;
            mois = nbMois % 12;

            // Days since the last monthly anniversary (AddMonths clamps a 31st to a shorter month's
            // last day).
            jours = (now - dateNaissance.AddMonths(nbMois)).Days;
        }

        public static string GetSexe(SexeType sexeType)
        {
            switch (sexeType)
            {
                case SexeType.Masculin:
                    return "Masculin";
                case SexeType.Feminin:
                    return "Féminin";
                default:
                    return "Non renseigné";
            }
        }

        public static string GetNormativClassText(NormativClassType normativClassType)
        {
            switch (normativClassType)
            {
                case NormativClassType.Strong:
                    return "Force normative";
                case NormativClassType.Weak:
                    return "Faiblesse normative";
                case NormativClassType.Medium:
                    return "Moyenne normative";
                default:
                    return "Inconnu";
            }
        }

        /// <summary>
        /// Each name goes on its own line after a dash, with a trailing newline. An empty list
        /// returns only the heading line.
        /// </summary>
        public static string GetInvalidNotesTextMessage(List<string> invalidNotes)
        {
            string message = "Veuillez corriger les champs suivants :" + Environment.NewLine;

            foreach (string note in invalidNotes)
            {
                message += "- " + note + Environment.NewLine;
            }

            return message;
        }
        #endregion
    }
}
