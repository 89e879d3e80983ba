using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace Belveza.Runtime.Wrappers.ELOIndexServerBS
{
    /// <summary>
    /// Conversions between ELO's stored forms and .NET values.
    /// ELO dates are ints: minutes since 1899-12-30 00:00 (local time), the base the wrappers' own date code uses.
    /// ELO ISO dates are strings "yyyyMMddHHmmss"; ELO GUIDs are "(XXXXXXXX-XXXX-XXXX-XXXX-XXXXXXXXXXXX)" in upper case.
    /// </summary>
    public static class ELOTools
    {
        private static readonly DateTime EloDateBase = new DateTime(1899, 12, 30, 0, 0, 0);
        private const string IsoDateFormat = "yyyyMMddHHmmss";

        public static int GetELODateNow()
        {
            return GetELODate(DateTime.Now).Value;
        }

        /// <summary>The ELO date of a point in time; null for DateTime.MinValue (no date).</summary>
        public static int? GetELODate(DateTime date)
        {
            if (date == DateTime.MinValue)
                return null;
            double minutes = (date - EloDateBase).TotalMinutes;
            return (int)Math.Max(int.MinValue, Math.Min(int.MaxValue, minutes));
        }

        /// <summary>The point in time of an ELO date; DateTime.MinValue for null or 0 (no date).</summary>
        public static DateTime ConvertELODate(int? eloDate)
        {
            if (!eloDate.HasValue || eloDate.Value == 0)
                return DateTime.MinValue;
            return EloDateBase.AddMinutes(eloDate.Value);
        }

        /// <summary>Reads an ELO ISO date ("yyyyMMddHHmmss", or its date part); other ISO 8601 forms are read as well.</summary>
        public static DateTime ConvertISODate(string isoDate)
        {
            DateTime result;
            string value = (isoDate ?? string.Empty).Trim();
            if (DateTime.TryParseExact(value, new[] { IsoDateFormat, "yyyyMMddHHmm", "yyyyMMdd" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
                return result;
            return DateTime.Parse(value, CultureInfo.InvariantCulture);
        }

        /// <summary>The ELO ISO date of a point in time; empty for DateTime.MinValue.</summary>
        public static string GetISODate(DateTime date)
        {
            return date == DateTime.MinValue ? string.Empty : date.ToString(IsoDateFormat, CultureInfo.InvariantCulture);
        }

        public static string NewGuid()
        {
            return EncodeGuid(Guid.NewGuid());
        }

        public static string EncodeGuid(Guid guid)
        {
            return guid.ToString("P").ToUpperInvariant();
        }

        public static string EncodeGuid(string guid)
        {
            return EncodeGuid(Guid.Parse(guid));
        }

        /// <summary>The GUID of an ELO GUID string; Guid.Empty if it is none.</summary>
        public static Guid ParseGuid(string guid)
        {
            Guid result;
            return Guid.TryParse((guid ?? string.Empty).Trim(), out result) ? result : Guid.Empty;
        }

        /// <summary>True for a GUID with hyphens, in parentheses, braces or bare.</summary>
        public static bool IsGUID(string value)
        {
            Guid guid;
            value = (value ?? string.Empty).Trim();
            return Guid.TryParseExact(value, "P", out guid) || Guid.TryParseExact(value, "B", out guid) || Guid.TryParseExact(value, "D", out guid);
        }

        public static bool IsNumeric(string value)
        {
            int number;
            return int.TryParse(value, out number);
        }

        /// <summary>
        /// Makes a column name of a field name: characters other than letters, digits and '_' become '_'; the prefix
        /// goes in front, and '_' if the name would start with a digit. An empty name stays empty.
        /// </summary>
        public static string EscapeFieldName(string fieldName, string prefix = "")
        {
            if (string.IsNullOrEmpty(fieldName))
                return string.Empty;
            var sb = new StringBuilder(prefix ?? string.Empty);
            foreach (char c in fieldName)
                sb.Append(c < 128 && (char.IsLetterOrDigit(c) || c == '_') ? c : '_');
            if (char.IsDigit(sb[0]))
                sb.Insert(0, '_');
            return sb.ToString();
        }

        /// <summary>MD5 of the UTF-8 text as upper case hex (the legacy password hash).</summary>
        public static string MD5String(string value)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(value ?? string.Empty)));
        }
    }
}
