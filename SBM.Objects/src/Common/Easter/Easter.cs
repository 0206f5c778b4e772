/*
 * Decides whether the game is in its Easter period. A per-year table of month and day is compared
 * with the current UTC date, and the period holds within about a week either side of that entry,
 * or whenever the debug flag is set. Nothing is cached, so each read of the property computes the
 * distance again.
 */
using SBM.Shared;
using UnityEngine;

namespace SBM.Objects.Common.Easter
{
    public static class Easter
    {
        public static bool IsEasterPeriod { get => DebugIsEaster || (CalculateDaysUntilEaster(System.DateTime.UtcNow) <= 7); }
        /// <summary>
        /// This flag is public and static so EasterTester can force the period on in the editor.
        /// When set, it overrides the date test entirely.
        /// </summary>
        public static bool DebugIsEaster = false;

        /// <summary>
        /// Returns the whole number of days between the given date and that year's table entry, in
        /// either direction. Only the entry for the same calendar year is looked up.
        /// </summary>
        private static int CalculateDaysUntilEaster(System.DateTime date)
        {
            // Solution for current years O.o
            int easterMonth = 0;
            int easterDay = 0;
            switch (date.Year)
            {
                case 2019:
                    easterMonth = 4;
                    easterDay = 21;
                    break;
                case 2020:
                    easterMonth = 4;
                    easterDay = 12;
                    break;
                case 2021:
                    easterMonth = 4;
                    easterDay = 4;
                    break;
                case 2022:
                    easterMonth = 4;
                    easterDay = 17;
                    break;
                case 2023:
                    easterMonth = 4;
                    easterDay = 9;
                    break;
                case 2024:
                    easterMonth = 3; // March is not a typeo!
                    easterDay = 31;
                    break;
                case 2025:
                    easterMonth = 4;
                    easterDay = 20;
                    break;
                case 2026:
                    easterMonth = 4;
                    easterDay = 5;
                    break;
                case 2027:
                    easterMonth = 3; // Again, March is NOT a type-o jesus...
                    easterDay = 28;
                    break;
                case 2028:
                    easterMonth = 4;
                    easterDay = 16;
                    break;
                case 2029:
                    easterMonth = 4;
                    easterDay = 1;
                    break;
                case 2030:
                    easterMonth = 4;
                    easterDay = 21;
                    break;
                case 2031:
                    easterMonth = 4;
                    easterDay = 13;
                    break;
                case 2032:
                    easterMonth = 3;
                    easterDay = 28;
                    break;
                case 2033:
                    easterMonth = 4;
                    easterDay = 17;
                    break;
                case 2034:
                    easterMonth = 4;
                    easterDay = 9;
                    break;
                case 2035:
                    easterMonth = 3;
                    easterDay = 25;
                    break;
                case 2036:
                    easterMonth = 4;
                    easterDay = 13;
                    break;
                case 2037:
                    easterMonth = 4;
                    easterDay = 5;
                    break;
                case 2038:
                    easterMonth = 4;
                    easterDay = 25;
                    break;
                case 2039:
                    easterMonth = 4;
                    easterDay = 10;
                    break;
            }
            // A year without a table entry leaves both values at zero. Returning int.MaxValue then
            // means the seven-day test can never pass.
            if (easterMonth == 0 || easterDay == 0)
                return int.MaxValue;

            // This date is built at midnight, while the input keeps its time of day, so the
            // difference has a fractional part.
            System.DateTime easterDate = new(date.Year, easterMonth, easterDay);

            // The cast truncates toward zero before Abs, so the window is a little wider than
            // seven days. For example, 7.9 days after gives 7, and 7.9 days before gives -7, then
            // 7; both count as the period.
            return Mathf.Abs((int)date.Subtract(easterDate).TotalDays);
        }
    }
}
