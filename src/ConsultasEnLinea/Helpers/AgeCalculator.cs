using System;
using System.Collections.Generic;

namespace ConsultasEnLinea.Helpers
{

    /// <summary>
    /// Calendar difference in years, months and days, borrowing days from the month before the
    /// later date.
    /// </summary>
    public class AgeCalculator
    {
        public static Age Between(DateOnly from, DateOnly to)
        {
            // Reversed dates are swapped, so the result is never negative.
            if (to < from) (from, to) = (to, from);

            int years = to.Year - from.Year;
            int months = to.Month - from.Month;
            int days = to.Day - from.Day;

            // Example: 2000-05-20 to 2024-03-10 gives 24, -2 and -10. Borrowing February 2024 (29)
            // gives 19 days, then 9 months, 23 years.
            // A day past the end of that month (the 31st before February) takes a second borrow
            // from the month before it.
            var prevMonth = to.AddMonths(-1);
            while (days < 0)
            {
                // add the number of days in the month before "to"
                int daysInPrev = DateTime.DaysInMonth(prevMonth.Year, prevMonth.Month);
                days += daysInPrev;
                months--;
                prevMonth = prevMonth.AddMonths(-1);
            }

            if (months < 0)
            {
                months += 12;
                years--;
            }

            return new Age(years, months, days);
        }

        /// <summary>
        /// The time of day is dropped before comparing.
        /// </summary>
        public static Age Between(DateTime from, DateTime to)
            => Between(DateOnly.FromDateTime(from.Date), DateOnly.FromDateTime(to.Date));

        /// <summary>
        /// Units equal to zero are omitted. All zero yields "0 días".
        /// </summary>
        public static string ToSpanishString(Age age)
        {
            // "X años [, Y meses] [y Z días]" con mínimos (omite unidades en 0)
            var parts = new List<string>();
            if (age.Years > 0) parts.Add($"{age.Years} {(age.Years == 1 ? "año" : "años")}");
            if (age.Months > 0) parts.Add($"{age.Months} {(age.Months == 1 ? "mes" : "meses")}");
            if (age.Days > 0) parts.Add($"{age.Days} {(age.Days == 1 ? "día" : "días")}");

            if (parts.Count == 0) return "0 días";
            if (parts.Count == 1) return parts[0];
            if (parts.Count == 2) return parts[0] + " y " + parts[1];
            // 3
            return $"{parts[0]}, {parts[1]} y {parts[2]}";
        }

        // Conveniencias para strings de fecha
        public static string ToSpanishString(DateOnly birthDate, DateOnly asOfDate)
            => ToSpanishString(Between(birthDate, asOfDate));

        public static string ToSpanishString(DateTime birthDate, DateTime asOfDate)
            => ToSpanishString(Between(birthDate, asOfDate));

        // Hoy por defecto
        public static string ToSpanishString(DateOnly birthDate)
            => ToSpanishString(birthDate, DateOnly.FromDateTime(DateTime.Today));

        public static string ToSpanishString(DateTime birthDate)
            => ToSpanishString(DateOnly.FromDateTime(birthDate.Date), DateOnly.FromDateTime(DateTime.Today));
    }

}
