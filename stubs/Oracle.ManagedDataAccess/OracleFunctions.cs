// Part of the Oracle stand-in: Oracle's built-in functions over SQLite, and the one
// representation of DATE values. A date is stored as a REAL: days since 30-Dec-1899 (as
// DateTime.ToOADate), the time of day in steps of 2^-19 day, plus a marker of 2^-20 day.
// So date ± n and date - date (marker cancels: a plain number) work as SQLite arithmetic,
// comparisons and ORDER BY work, and a date can be told from a number in any result.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace Oracle.ManagedDataAccess.Client
{
    /// <summary>
    /// Encode, Decode and IsDate implement the date form, and DateToChar and TryToDate read and
    /// write dates through the format tokens that FormatParts splits out. ToDatabase and
    /// FromDatabase convert bound parameters and result columns at the client boundary. Register
    /// installs Oracle-named SQL functions on one SqliteConnection. Most of them treat null, DBNull
    /// and '' alike as NULL, convert their arguments through Number, Text and DateArg, and return a
    /// long, a double, a text or an encoded date. Oracle errors come out as a SqliteException whose
    /// message begins with the ORA- code.
    /// </summary>
    internal static class OracleFunctions
    {
        private const double mnStep = 1.0 / (1 << 20);
        private static readonly DateTime mdEpoch = new DateTime(1899, 12, 30);
        private static readonly CultureInfo moCulture = CultureInfo.InvariantCulture;

        #region Dates
        internal static double Encode(DateTime tdDate)
        {
            long lnDays = (long)Math.Floor((tdDate.Date - mdEpoch).TotalDays);
            long lnSteps = (long)Math.Round(tdDate.TimeOfDay.TotalDays * (1 << 19));
            return lnDays + (2 * lnSteps + 1) * mnStep;
        }

        internal static bool IsDate(double tnValue)
        {
            double lnUnits = tnValue * (1 << 20);
            return Math.Abs(tnValue) < 3e6 && lnUnits == Math.Floor(lnUnits) && ((long)lnUnits & 1) == 1;
        }

        internal static DateTime Decode(double tnValue)
        {
            if (!IsDate(tnValue)) return DateTime.FromOADate(tnValue);
            long lnUnits = ((long)(tnValue * (1 << 20)) - 1) / 2;
            long lnDays = (long)Math.Floor(lnUnits / (double)(1 << 19));
            long lnSteps = lnUnits - lnDays * (1 << 19);
            return mdEpoch.AddDays(lnDays).AddSeconds(Math.Round(lnSteps * 86400.0 / (1 << 19)));
        }

        private static readonly Regex moSessiondate = new Regex(@"^\d{1,2}([-/])[A-Za-z]{3}\1(\d{2}|\d{4})( \d{1,2}:\d{2}(:\d{2})?( ?[AaPp][Mm])?)?$");

        /// <summary>Text in the session's date format (DD-MON-YYYY, DD-MON-RR, with an optional time; '/' for '-' as Oracle allows).</summary>
        internal static bool TryParseSessionDate(string tcText, out DateTime tdDate)
        {
            tdDate = default(DateTime);
            if (tcText == null || !moSessiondate.IsMatch(tcText.Trim())) return false;
            return TryToDate(tcText.Trim(), "DD-MON-RR HH24:MI:SS", out tdDate);
        }

        private static readonly string[] maDateparts = { "YYYY", "RRRR", "YEAR", "YY", "RR", "MONTH", "MON", "MM", "DDD", "DD", "DY", "DAY", "HH24", "HH12", "HH", "MI", "SS", "AM", "PM", "FM", "Q", "D" };

        private static IEnumerable<string> FormatParts(string tcFormat)
        {
            for (int i = 0; i < tcFormat.Length;)
            {
                if (tcFormat[i] == '"')
                {
                    int lnEnd = tcFormat.IndexOf('"', i + 1);
                    if (lnEnd < 0) lnEnd = tcFormat.Length - 1;
                    yield return tcFormat.Substring(i, lnEnd - i + 1);
                    i = lnEnd + 1;
                    continue;
                }
                string lcPart = maDateparts.FirstOrDefault(p => string.Compare(tcFormat, i, p, 0, p.Length, StringComparison.OrdinalIgnoreCase) == 0 && i + p.Length <= tcFormat.Length);
                if (lcPart == null) { yield return tcFormat.Substring(i, 1); i++; }
                else { yield return tcFormat.Substring(i, lcPart.Length); i += lcPart.Length; }
            }
        }

        private static string Cased(string tcText, string tcPart) =>
            tcPart == tcPart.ToUpperInvariant() ? tcText.ToUpperInvariant() : tcPart == tcPart.ToLowerInvariant() ? tcText.ToLowerInvariant() : tcText;

        internal static string DateToChar(DateTime tdDate, string tcFormat)
        {
            StringBuilder loText = new StringBuilder();
            bool llFill = false;
            foreach (string lcPart in FormatParts(tcFormat))
            {
                switch (lcPart.ToUpperInvariant())
                {
                    case "FM": llFill = true; break;
                    case "YYYY": case "RRRR": loText.Append(tdDate.ToString("yyyy", moCulture)); break;
                    case "YY": case "RR": loText.Append(tdDate.ToString("yy", moCulture)); break;
                    case "MONTH": loText.Append(Cased(llFill ? tdDate.ToString("MMMM", moCulture) : tdDate.ToString("MMMM", moCulture).PadRight(9), lcPart)); break;
                    case "MON": loText.Append(Cased(tdDate.ToString("MMM", moCulture), lcPart)); break;
                    case "MM": loText.Append(tdDate.ToString(llFill ? "%M" : "MM", moCulture)); break;
                    case "DDD": loText.Append(tdDate.DayOfYear.ToString("000", moCulture)); break;
                    case "DD": loText.Append(tdDate.ToString(llFill ? "%d" : "dd", moCulture)); break;
                    case "DY": loText.Append(Cased(tdDate.ToString("ddd", moCulture), lcPart)); break;
                    case "DAY": loText.Append(Cased(llFill ? tdDate.ToString("dddd", moCulture) : tdDate.ToString("dddd", moCulture).PadRight(9), lcPart)); break;
                    // The day number always counts Sunday as 1 here. Oracle's D follows the
                    // session's territory setting, and in many territories Monday is 1.
                    case "D": loText.Append(((int)tdDate.DayOfWeek + 1).ToString(moCulture)); break;
                    case "Q": loText.Append(((tdDate.Month + 2) / 3).ToString(moCulture)); break;
                    case "HH24": loText.Append(tdDate.ToString("HH", moCulture)); break;
                    case "HH": case "HH12": loText.Append(tdDate.ToString("hh", moCulture)); break;
                    case "MI": loText.Append(tdDate.ToString("mm", moCulture)); break;
                    case "SS": loText.Append(tdDate.ToString("ss", moCulture)); break;
                    case "AM": case "PM": loText.Append(Cased(tdDate.ToString("tt", moCulture), lcPart)); break;
                    default: loText.Append(lcPart.Trim('"')); break;
                }
            }
            return loText.ToString();
        }

        internal static bool TryToDate(string tcText, string tcFormat, out DateTime tdDate)
        {
            tdDate = default(DateTime);
            int lnYear = DateTime.Today.Year, lnMonth = DateTime.Today.Month, lnDay = 1, lnHour = 0, lnMinute = 0, lnSecond = 0;
            bool llPm = false, llTwelve = false;
            int i = 0;
            string lcText = tcText.Trim();
            foreach (string lcPart in FormatParts(tcFormat))
            {
                string lcUpper = lcPart.ToUpperInvariant();
                if (lcUpper == "FM") continue;
                if (i >= lcText.Length) break;
                // MM takes a month name as well, as Oracle's TO_DATE does.
                if (lcUpper == "MONTH" || lcUpper == "MON" || (lcUpper == "MM" && char.IsLetter(lcText[i])))
                {
                    string lcName = Regex.Match(lcText.Substring(i), "^[A-Za-z]+").Value;
                    int lnFound = Array.FindIndex(moCulture.DateTimeFormat.AbbreviatedMonthNames, m => m.Length > 0 && lcName.StartsWith(m, StringComparison.OrdinalIgnoreCase));
                    if (lnFound < 0) return false;
                    lnMonth = lnFound + 1;
                    i += lcName.Length;
                    continue;
                }
                if (lcUpper == "AM" || lcUpper == "PM")
                {
                    llPm = lcText.Substring(i).StartsWith("P", StringComparison.OrdinalIgnoreCase);
                    i = Math.Min(i + 2, lcText.Length);
                    continue;
                }
                int lnWidth = lcUpper == "YYYY" || lcUpper == "RRRR" || (lcUpper == "RR" && Regex.IsMatch(lcText.Substring(i), @"^\d{4}(\D|$)")) ? 4 : lcUpper == "DDD" ? 3 : lcUpper.Length >= 2 && maDateparts.Contains(lcUpper) ? 2 : 0;
                if (lnWidth == 0) { if (!char.IsLetterOrDigit(lcText[i]) || lcPart.StartsWith("\"")) i++; continue; }
                string lcDigits = Regex.Match(lcText.Substring(i), @"^\d{1," + lnWidth + "}").Value;
                if (lcDigits.Length == 0) return false;
                int lnValue = int.Parse(lcDigits, moCulture);
                i += lcDigits.Length;
                switch (lcUpper)
                {
                    case "YYYY": case "RRRR": case "YY": case "RR":
                        lnYear = lcDigits.Length <= 2 ? (lcUpper.StartsWith("R") ? (lnValue < 50 ? 2000 : 1900) + lnValue : DateTime.Today.Year / 100 * 100 + lnValue) : lnValue; break;
                    case "MM": lnMonth = lnValue; break;
                    case "DD": lnDay = lnValue; break;
                    case "HH24": lnHour = lnValue; break;
                    case "HH": case "HH12": lnHour = lnValue; llTwelve = true; break;
                    case "MI": lnMinute = lnValue; break;
                    case "SS": lnSecond = lnValue; break;
                }
            }
            if (llTwelve && llPm && lnHour < 12) lnHour += 12;
            if (llTwelve && !llPm && lnHour == 12) lnHour = 0;
            try { tdDate = new DateTime(lnYear, lnMonth, lnDay, lnHour, lnMinute, lnSecond); return true; }
            catch (ArgumentOutOfRangeException) { return false; }
        }
        #endregion

        #region Values in and out
        /// <summary>A bound value as SQLite stores it.</summary>
        internal static object ToDatabase(object toValue)
        {
            switch (toValue)
            {
                case null: return DBNull.Value;
                case DateTime ldDate: return Encode(ldDate);
                case string lcText when lcText.Length == 0: return DBNull.Value;
                // Any string parameter that matches the session date pattern is stored as a date
                // here, even when it goes to a text column. The Oracle client sends a string as
                // text, and the server converts it only where a DATE is expected.
                case string lcText when TryParseSessionDate(lcText, out DateTime ldDate): return Encode(ldDate);
                case decimal lnValue: return lnValue == Math.Truncate(lnValue) && Math.Abs(lnValue) < long.MaxValue ? (object)(long)lnValue : (double)lnValue;
                case bool llValue: return llValue ? 1L : 0L;
                case char lcChar: return lcChar.ToString();
                default: return toValue;
            }
        }

        /// <summary>A value of a result column, as the Oracle client returns it.</summary>
        internal static object FromDatabase(object toValue, Type toType)
        {
            if (toValue == DBNull.Value || toValue == null) return DBNull.Value;
            if (toType == typeof(DateTime))
            {
                if (toValue is double || toValue is long) return Decode(Convert.ToDouble(toValue));
                if (toValue is string lcText && (TryParseSessionDate(lcText, out DateTime ldDate) || DateTime.TryParse(lcText, moCulture, DateTimeStyles.None, out ldDate))) return ldDate;
                return toValue;
            }
            if (toType == typeof(decimal)) return ToDecimal(toValue);
            if (toType == typeof(string)) return Text(toValue);
            return toValue;
        }

        private static decimal ToDecimal(object toValue)
        {
            if (toValue is long lnLong) return lnLong;
            if (toValue is double lnDouble) return decimal.Parse(lnDouble.ToString("R", moCulture), NumberStyles.Float, moCulture);
            return decimal.Parse(Convert.ToString(toValue, moCulture).Trim(), NumberStyles.Float, moCulture);
        }

        private static decimal? Number(object toValue)
        {
            if (toValue == null || toValue == DBNull.Value) return null;
            if (toValue is string lcText)
            {
                if (decimal.TryParse(lcText.Trim(), NumberStyles.Float, moCulture, out decimal lnParsed)) return lnParsed;
                throw new SqliteException("ORA-01722: invalid number", 1);
            }
            return ToDecimal(toValue);
        }

        private static object Out(decimal? tnValue)
        {
            if (tnValue == null) return DBNull.Value;
            decimal lnValue = tnValue.Value;
            if (lnValue == Math.Truncate(lnValue) && Math.Abs(lnValue) < long.MaxValue) return (long)lnValue;
            return (double)lnValue;
        }

        private static bool IsNull(object toValue) => toValue == null || toValue == DBNull.Value || (toValue is string lcText && lcText.Length == 0);
        private static bool IsDateValue(object toValue) => toValue is double lnValue && IsDate(lnValue);

        /// <summary>Text of a value as Oracle converts it implicitly (numbers without trailing zeros, .5, dates in DD-MON-RR).</summary>
        internal static string Text(object toValue)
        {
            if (IsNull(toValue)) return string.Empty;
            if (toValue is string lcText) return lcText;
            // Dates always come out as DD-MON-RR here. Oracle's implicit conversion follows the
            // session's NLS_DATE_FORMAT.
            if (IsDateValue(toValue)) return DateToChar(Decode((double)toValue), "DD-MON-RR");
            if (toValue is long || toValue is double || toValue is decimal)
            {
                string lcNumber = ToDecimal(toValue is decimal ? (object)toValue.ToString() : toValue).ToString(moCulture);
                if (lcNumber.Contains('.')) lcNumber = lcNumber.TrimEnd('0').TrimEnd('.');
                if (lcNumber.StartsWith("0.")) lcNumber = lcNumber.Substring(1);
                if (lcNumber.StartsWith("-0.")) lcNumber = "-" + lcNumber.Substring(2);
                return lcNumber;
            }
            if (toValue is byte[] laBytes) return Encoding.UTF8.GetString(laBytes);
            return Convert.ToString(toValue, moCulture);
        }

        private static object DateArg(object toValue)
        {
            if (IsNull(toValue)) return null;
            if (toValue is double lnValue) return Decode(lnValue);
            if (toValue is long lnLong) return DateTime.FromOADate(lnLong);
            // The session format matches any punctuation between its fields, as Oracle's does ('05/Jan/2024').
            if (toValue is string lcText && TryParseSessionDate(Regex.Replace(lcText, @"^(\d{1,2})[/.](\w{3})[/.]", "$1-$2-"), out DateTime ldDate)) return ldDate;
            throw new SqliteException("ORA-01858: a non-numeric character was found where a numeric was expected", 1);
        }
        #endregion

        #region Number formats
        private static string NumberToChar(decimal tnValue, string tcFormat)
        {
            bool llFill = tcFormat.StartsWith("FM", StringComparison.OrdinalIgnoreCase);
            string lcFormat = llFill ? tcFormat.Substring(2) : tcFormat;
            int lnPoint = lcFormat.IndexOfAny(new[] { '.', 'D', 'd' });
            string lcInteger = lnPoint < 0 ? lcFormat : lcFormat.Substring(0, lnPoint);
            string lcDecimals = lnPoint < 0 ? string.Empty : lcFormat.Substring(lnPoint + 1);
            string lcNet = lcInteger.Replace('9', '#').Replace('G', ',').Replace('g', ',');
            if (!lcNet.EndsWith("0")) lcNet = lcNet.Length > 0 ? lcNet.Substring(0, lcNet.Length - 1) + "0" : "0";
            if (lcDecimals.Length > 0) lcNet += "." + new string('0', lcDecimals.Count(char.IsDigit));
            string lcText = Math.Abs(tnValue).ToString(lcNet, moCulture);
            if (lcText.Replace(",", string.Empty).Split('.')[0].Length > lcInteger.Count(c => c == '9' || c == '0'))
                return new string('#', lcFormat.Length + 1);
            if (lcInteger.Length > 0 && lcInteger.Replace(",", string.Empty).All(c => c == '9') && lcText.StartsWith("0.") && tnValue != 0) lcText = lcText.Substring(1);
            lcText = (tnValue < 0 ? "-" : llFill ? string.Empty : " ") + lcText;
            return llFill ? lcText : lcText.PadLeft(lcFormat.Length + 1);
        }
        #endregion

        internal static void Register(SqliteConnection toConnection)
        {
            toConnection.CreateFunction("ORA_SYSDATE", () => Encode(DateTime.Now));
            toConnection.CreateFunction("ORA_STR", (object a) => Text(a));
            toConnection.CreateFunction("ORA_LISTVAL", (object a) => IsNull(a) ? null : Text(a));
            toConnection.CreateFunction("NVL", (object a, object b) => IsNull(a) ? b : a);
            toConnection.CreateFunction("DECODE", (object[] a) =>
            {
                for (int i = 1; i + 1 < a.Length; i += 2)
                    if (SameValue(a[0], a[i])) return a[i + 1];
                return a.Length % 2 == 0 ? a[a.Length - 1] : DBNull.Value;
            });
            toConnection.CreateFunction("TO_NUMBER", (object a) => Out(Number(a)));
            toConnection.CreateFunction("ORA_NUM", (object a) => a is string s && TryNumber(s) is decimal n ? Out(n) : a);
            toConnection.CreateFunction("TO_CHAR", (object a) => IsNull(a) ? (object)DBNull.Value : Text(a));
            toConnection.CreateFunction("TO_CHAR", (object a, string f) =>
                IsNull(a) ? (object)DBNull.Value : IsDateValue(a) ? DateToChar(Decode((double)a), f) : NumberToChar(Number(a).Value, f));
            toConnection.CreateFunction("TO_DATE", (object a) => IsNull(a) ? (object)DBNull.Value : Encode((DateTime)DateArg(a)));
            toConnection.CreateFunction("TO_DATE", (object a, string f) =>
            {
                if (IsNull(a)) return (object)DBNull.Value;
                if (IsDateValue(a)) return a;
                if (!TryToDate(Text(a), f, out DateTime ldDate)) throw new SqliteException("ORA-01861: literal does not match format string", 1);
                return Encode(ldDate);
            });
            toConnection.CreateFunction("TRUNC", (object a) => Trunc(a, null));
            toConnection.CreateFunction("TRUNC", (object a, object f) => Trunc(a, f));
            toConnection.CreateFunction("ROUND", (object a) => IsNull(a) ? DBNull.Value : Out(Math.Round(Number(a).Value, 0, MidpointRounding.AwayFromZero)));
            // A negative second argument is clamped to 0 here, so ROUND(1250, -2) gives 1250.
            // Oracle rounds to the left of the point and gives 1300.
            toConnection.CreateFunction("ROUND", (object a, object n) => IsNull(a) || IsNull(n) ? DBNull.Value : Out(Math.Round(Number(a).Value, Math.Max(0, (int)Number(n).Value), MidpointRounding.AwayFromZero)));
            toConnection.CreateFunction("SIGN", (object a) => IsNull(a) ? DBNull.Value : (object)(long)Math.Sign(Number(a).Value));
            toConnection.CreateFunction("MOD", (object a, object b) => IsNull(a) || IsNull(b) ? DBNull.Value : Out(Number(b).Value == 0 ? Number(a).Value : Number(a).Value % Number(b).Value));
            toConnection.CreateFunction("INSTR", (object s, object x) => Instr(s, x, 1, 1));
            toConnection.CreateFunction("INSTR", (object s, object x, object p) => Instr(s, x, p, 1));
            toConnection.CreateFunction("INSTR", (object s, object x, object p, object o) => Instr(s, x, p, o));
            toConnection.CreateFunction("SUBSTR", (object s, object p) => Substr(s, p, null));
            toConnection.CreateFunction("SUBSTR", (object s, object p, object n) => IsNull(n) ? DBNull.Value : Substr(s, p, n));
            toConnection.CreateFunction("LPAD", (object s, object n) => Lpad(s, n, " "));
            toConnection.CreateFunction("LPAD", (object s, object n, object c) => Lpad(s, n, c));
            toConnection.CreateFunction("INITCAP", (object s) => IsNull(s) ? (object)DBNull.Value : Regex.Replace(Text(s).ToLowerInvariant(), @"(^|[^A-Za-z0-9])([a-z])", m => m.Groups[1].Value + m.Groups[2].Value.ToUpperInvariant()));
            toConnection.CreateFunction("ADD_MONTHS", (object d, object n) =>
            {
                if (IsNull(d) || IsNull(n)) return (object)DBNull.Value;
                DateTime ldDate = (DateTime)DateArg(d);
                DateTime ldResult = ldDate.AddMonths((int)Number(n).Value);
                if (ldDate.Day == DateTime.DaysInMonth(ldDate.Year, ldDate.Month)) ldResult = ldResult.AddDays(DateTime.DaysInMonth(ldResult.Year, ldResult.Month) - ldResult.Day);
                return Encode(ldResult);
            });
            toConnection.CreateFunction("LAST_DAY", (object d) =>
            {
                if (IsNull(d)) return (object)DBNull.Value;
                DateTime ldDate = (DateTime)DateArg(d);
                return Encode(ldDate.AddDays(DateTime.DaysInMonth(ldDate.Year, ldDate.Month) - ldDate.Day));
            });
            toConnection.CreateFunction("REPLACE", (object s, object x, object y) => IsNull(s) ? (object)DBNull.Value : IsNull(x) ? Text(s) : NullIfEmpty(Text(s).Replace(Text(x), Text(y))));
            // Oracle's trims give NULL, not '', when nothing is left
            toConnection.CreateFunction("TRIM", (object s) => NullIfEmpty(Text(s).Trim(' ')));
            toConnection.CreateFunction("LTRIM", (object s) => NullIfEmpty(Text(s).TrimStart(' ')));
            toConnection.CreateFunction("LTRIM", (object s, object c) => IsNull(c) ? DBNull.Value : NullIfEmpty(Text(s).TrimStart(Text(c).ToCharArray())));
            toConnection.CreateFunction("RTRIM", (object s) => NullIfEmpty(Text(s).TrimEnd(' ')));
            toConnection.CreateFunction("RTRIM", (object s, object c) => IsNull(c) ? DBNull.Value : NullIfEmpty(Text(s).TrimEnd(Text(c).ToCharArray())));
        }

        private static object NullIfEmpty(string tcText) => tcText.Length == 0 ? (object)DBNull.Value : tcText;

        private static bool SameValue(object a, object b)
        {
            if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
            return Compare(a, b) == 0;
        }

        internal static int Compare(object a, object b)
        {
            if (a is string || b is string)
            {
                if (a is string && b is string) return string.CompareOrdinal((string)a, (string)b);
                decimal? lnA = TryNumber(a), lnB = TryNumber(b);
                if (lnA != null && lnB != null) return lnA.Value.CompareTo(lnB.Value);
                // A string that is not a number, compared with a number, falls back to text
                // comparison here. Oracle converts the string and raises ORA-01722.
                return string.CompareOrdinal(Text(a), Text(b));
            }
            return ToDecimal(a).CompareTo(ToDecimal(b));
        }

        private static decimal? TryNumber(object a) => a is string s ? (decimal.TryParse(s.Trim(), NumberStyles.Float, moCulture, out decimal n) ? n : (decimal?)null) : ToDecimal(a);

        private static object Trunc(object a, object f)
        {
            if (IsNull(a)) return DBNull.Value;
            if (IsDateValue(a) || a is string)
            {
                DateTime ldDate = (DateTime)DateArg(a);
                switch (IsNull(f) ? "DD" : Text(f).ToUpperInvariant())
                {
                    case "MM": case "MON": case "MONTH": ldDate = new DateTime(ldDate.Year, ldDate.Month, 1); break;
                    case "YYYY": case "YY": case "YEAR": case "Y": ldDate = new DateTime(ldDate.Year, 1, 1); break;
                    case "Q": ldDate = new DateTime(ldDate.Year, (ldDate.Month - 1) / 3 * 3 + 1, 1); break;
                    // Any format not listed above truncates to the day here. Oracle truncates to
                    // the start of the week for formats such as IW, and rejects a format it does
                    // not know.
                    default: ldDate = ldDate.Date; break;
                }
                return Encode(ldDate);
            }
            decimal lnScale = (decimal)Math.Pow(10, IsNull(f) ? 0 : (int)Number(f).Value);
            return Out(Math.Truncate(Number(a).Value * lnScale) / lnScale);
        }

        private static object Instr(object s, object x, object p, object o)
        {
            if (IsNull(s) || IsNull(x) || IsNull(p) || IsNull(o)) return DBNull.Value;
            string lcText = Text(s), lcFind = Text(x);
            int lnStart = (int)Number(p).Value, lnOccurrence = (int)Number(o).Value, lnFound = -1;
            if (lnStart > 0)
            {
                for (int i = lnStart - 1; i <= lcText.Length && lnOccurrence > 0; i = lnFound + 1, lnOccurrence--)
                    if ((lnFound = lcText.IndexOf(lcFind, i, StringComparison.Ordinal)) < 0) break;
            }
            else
            {
                for (int i = lcText.Length + lnStart; i >= 0 && lnOccurrence > 0; i = lnFound - 1, lnOccurrence--)
                    if ((lnFound = lcText.LastIndexOf(lcFind, Math.Min(i + lcFind.Length - 1, lcText.Length - 1), StringComparison.Ordinal)) < 0 || i < 0) break;
            }
            return lnOccurrence == 0 && lnFound >= 0 ? lnFound + 1L : 0L;
        }

        private static object Substr(object s, object p, object n)
        {
            if (IsNull(s) || IsNull(p)) return DBNull.Value;
            string lcText = Text(s);
            int lnStart = (int)Number(p).Value;
            if (lnStart == 0) lnStart = 1;
            if (lnStart < 0) lnStart = lcText.Length + lnStart + 1;
            if (lnStart < 1 || lnStart > lcText.Length) return DBNull.Value;
            int lnLength = n == null ? lcText.Length - lnStart + 1 : Math.Min((int)Number(n).Value, lcText.Length - lnStart + 1);
            return lnLength < 1 ? (object)DBNull.Value : lcText.Substring(lnStart - 1, lnLength);
        }

        private static object Lpad(object s, object n, object c)
        {
            if (IsNull(s) || IsNull(n) || IsNull(c)) return DBNull.Value;
            string lcText = Text(s), lcFill = Text(c);
            int lnLength = (int)Number(n).Value;
            if (lnLength <= 0) return DBNull.Value;
            if (lcText.Length >= lnLength) return lcText.Substring(0, lnLength);
            StringBuilder loFill = new StringBuilder();
            while (loFill.Length < lnLength - lcText.Length) loFill.Append(lcFill);
            string lcPad = loFill.ToString().Substring(0, lnLength - lcText.Length);
            return lcPad + lcText;
        }
    }
}
