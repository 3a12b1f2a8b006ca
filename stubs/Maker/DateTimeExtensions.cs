// Replacement for the maker's date and time helpers (Runaway.Extensions).
using System;
using System.Globalization;

namespace Runaway.Extensions
{
    public static class DateTimeExtensions
    {
        /// <summary>Seconds since the Unix epoch (UTC) as local time.</summary>
        public static DateTime FromUnixEpochToLocal(this uint secondsSinceEpoch)
        {
            return DateTimeOffset.FromUnixTimeSeconds(secondsSinceEpoch).LocalDateTime;
        }

        /// <summary>Day, month and two-digit year: 2 January 2024 gives "02/01/24".</summary>
        public static string ConvertDateTimeToDDMMYY(this DateTime date)
        {
            return date.ToString("dd/MM/yy", CultureInfo.InvariantCulture);
        }
    }
}
