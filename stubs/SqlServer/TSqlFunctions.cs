// Stand-in for Microsoft SQL Server's built-in functions that SQLite lacks (GETDATE, GETUTCDATE,
// NEWID, LEN, DATALENGTH, CHARINDEX, DATEADD, DATEDIFF, DATEPART, YEAR, MONTH, DAY, LEFT, RIGHT),
// registered on every SQLite connection the stand-in opens.
using System;
using System.Globalization;
using System.Text;
using Mono.Data.Sqlite;

namespace SqlServer.StandIn
{
    internal static class TSqlFunctions
    {
        /// <summary>Dates are stored and compared as text in this form.</summary>
        public const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";

        private static readonly object registerLock = new object();
        private static bool registered;

        public static void Register()
        {
            lock (registerLock)
            {
                if (registered) return;
                foreach (var type in typeof(TSqlFunctions).GetNestedTypes(System.Reflection.BindingFlags.NonPublic))
                {
                    if (typeof(SqliteFunction).IsAssignableFrom(type)) SqliteFunction.RegisterFunction(type);
                }
                registered = true;
            }
        }

        public static string FormatDate(DateTime value) { return value.ToString(DateFormat, CultureInfo.InvariantCulture); }

        public static DateTime? ToDate(object value)
        {
            if (value == null || value is DBNull) return null;
            if (value is DateTime) return (DateTime)value;
            if (value is long || value is int || value is double) return new DateTime(1900, 1, 1).AddDays(Convert.ToDouble(value, CultureInfo.InvariantCulture));
            return DateTime.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces);
        }

        private static string Part(object value)
        {
            switch (Convert.ToString(value, CultureInfo.InvariantCulture).Trim('\'', '[', ']').ToLowerInvariant())
            {
                case "year": case "yy": case "yyyy": return "year";
                case "quarter": case "qq": case "q": return "quarter";
                case "month": case "mm": case "m": return "month";
                case "dayofyear": case "dy": case "y": return "dayofyear";
                case "day": case "dd": case "d": return "day";
                case "week": case "wk": case "ww": return "week";
                case "weekday": case "dw": case "w": return "weekday";
                case "hour": case "hh": return "hour";
                case "minute": case "mi": case "n": return "minute";
                case "second": case "ss": case "s": return "second";
                case "millisecond": case "ms": return "millisecond";
                // Part names that SQL Server also accepts, such as microsecond, nanosecond and
                // iso_week, end here with NotSupportedException.
                default: throw new NotSupportedException("Date part " + value + " is not supported by the SQL Server stand-in.");
            }
        }

        [SqliteFunction(Name = "GETDATE", Arguments = 0, FuncType = FunctionType.Scalar)]
        private sealed class GetDate : SqliteFunction
        {
            /// <summary>
            /// The result is text in DateFormat, not the datetime value SQL Server returns.
            /// SYSDATETIME below also stops at milliseconds, where SQL Server returns a datetime2
            /// value with finer precision.
            /// </summary>
            public override object Invoke(object[] args) { return FormatDate(DateTime.Now); }
        }

        [SqliteFunction(Name = "GETUTCDATE", Arguments = 0, FuncType = FunctionType.Scalar)]
        private sealed class GetUtcDate : SqliteFunction
        {
            public override object Invoke(object[] args) { return FormatDate(DateTime.UtcNow); }
        }

        [SqliteFunction(Name = "SYSDATETIME", Arguments = 0, FuncType = FunctionType.Scalar)]
        private sealed class SysDateTime : SqliteFunction
        {
            public override object Invoke(object[] args) { return FormatDate(DateTime.Now); }
        }

        [SqliteFunction(Name = "NEWID", Arguments = 0, FuncType = FunctionType.Scalar)]
        private sealed class NewId : SqliteFunction
        {
            public override object Invoke(object[] args) { return Guid.NewGuid().ToString("D").ToUpperInvariant(); }
        }

        /// <summary>LEN: characters without trailing blanks.</summary>
        [SqliteFunction(Name = "LEN", Arguments = 1, FuncType = FunctionType.Scalar)]
        private sealed class Len : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                if (args[0] == null || args[0] is DBNull) return null;
                return (long)Convert.ToString(args[0], CultureInfo.InvariantCulture).TrimEnd(' ').Length;
            }
        }

        [SqliteFunction(Name = "DATALENGTH", Arguments = 1, FuncType = FunctionType.Scalar)]
        private sealed class DataLength : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                if (args[0] == null || args[0] is DBNull) return null;
                var bytes = args[0] as byte[];
                // Text always counts two bytes per character here, as for nvarchar. SQL Server
                // counts a varchar value by its stored bytes, often one per character.
                return bytes != null ? bytes.Length : (long)Encoding.Unicode.GetByteCount(Convert.ToString(args[0], CultureInfo.InvariantCulture));
            }
        }

        /// <summary>CHARINDEX(find, text [, start]): 1-based position, 0 when absent, without case.</summary>
        [SqliteFunction(Name = "CHARINDEX", Arguments = -1, FuncType = FunctionType.Scalar)]
        private sealed class CharIndex : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                if (args[0] == null || args[0] is DBNull || args[1] == null || args[1] is DBNull) return null;
                string find = Convert.ToString(args[0], CultureInfo.InvariantCulture);
                string text = Convert.ToString(args[1], CultureInfo.InvariantCulture);
                int start = args.Length > 2 && args[2] != null && !(args[2] is DBNull) ? Math.Max(Convert.ToInt32(args[2], CultureInfo.InvariantCulture), 1) - 1 : 0;
                if (start > text.Length) return 0L;
                return (long)(text.IndexOf(find, start, StringComparison.OrdinalIgnoreCase) + 1);
            }
        }

        [SqliteFunction(Name = "TSQL_LEFT", Arguments = 2, FuncType = FunctionType.Scalar)]
        private sealed class Left : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                if (args[0] == null || args[0] is DBNull) return null;
                string text = Convert.ToString(args[0], CultureInfo.InvariantCulture);
                int n = Convert.ToInt32(args[1], CultureInfo.InvariantCulture);
                // A negative count gives an empty string here, where SQL Server raises an invalid
                // length error.
                return text.Substring(0, Math.Min(Math.Max(n, 0), text.Length));
            }
        }

        [SqliteFunction(Name = "TSQL_RIGHT", Arguments = 2, FuncType = FunctionType.Scalar)]
        private sealed class Right : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                if (args[0] == null || args[0] is DBNull) return null;
                string text = Convert.ToString(args[0], CultureInfo.InvariantCulture);
                // As in TSQL_LEFT, a negative count gives an empty string here instead of SQL
                // Server's error.
                int n = Math.Min(Math.Max(Convert.ToInt32(args[1], CultureInfo.InvariantCulture), 0), text.Length);
                return text.Substring(text.Length - n);
            }
        }

        [SqliteFunction(Name = "DATEADD", Arguments = 3, FuncType = FunctionType.Scalar)]
        private sealed class DateAdd : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                var date = ToDate(args[2]);
                if (date == null || args[1] == null || args[1] is DBNull) return null;
                double n = Convert.ToDouble(args[1], CultureInfo.InvariantCulture);
                int whole = (int)Math.Truncate(n);
                DateTime d = date.Value;
                switch (Part(args[0]))
                {
                    case "year": d = d.AddYears(whole); break;
                    case "quarter": d = d.AddMonths(3 * whole); break;
                    case "month": d = d.AddMonths(whole); break;
                    case "week": d = d.AddDays(7 * whole); break;
                    case "hour": d = d.AddHours(whole); break;
                    case "minute": d = d.AddMinutes(whole); break;
                    case "second": d = d.AddSeconds(whole); break;
                    case "millisecond": d = d.AddMilliseconds(whole); break;
                    default: d = d.AddDays(whole); break;
                }
                return FormatDate(d);
            }
        }

        /// <summary>DATEDIFF(part, start, end): the number of part boundaries crossed.</summary>
        [SqliteFunction(Name = "DATEDIFF", Arguments = 3, FuncType = FunctionType.Scalar)]
        private sealed class DateDiff : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                var start = ToDate(args[1]);
                var end = ToDate(args[2]);
                if (start == null || end == null) return null;
                DateTime x = start.Value, y = end.Value;
                switch (Part(args[0]))
                {
                    case "year": return (long)(y.Year - x.Year);
                    case "quarter": return (long)((y.Year - x.Year) * 4 + (y.Month - 1) / 3 - (x.Month - 1) / 3);
                    case "month": return (long)((y.Year - x.Year) * 12 + y.Month - x.Month);
                    case "week": return (long)((y.Date.AddDays(-(int)y.DayOfWeek) - x.Date.AddDays(-(int)x.DayOfWeek)).Days / 7);
                    case "hour": return Ticks(y, TimeSpan.TicksPerHour) - Ticks(x, TimeSpan.TicksPerHour);
                    case "minute": return Ticks(y, TimeSpan.TicksPerMinute) - Ticks(x, TimeSpan.TicksPerMinute);
                    case "second": return Ticks(y, TimeSpan.TicksPerSecond) - Ticks(x, TimeSpan.TicksPerSecond);
                    // Results here are long and never overflow. SQL Server's DATEDIFF returns int
                    // and raises an overflow error, for example on a millisecond difference longer
                    // than about 24.8 days.
                    case "millisecond": return Ticks(y, TimeSpan.TicksPerMillisecond) - Ticks(x, TimeSpan.TicksPerMillisecond);
                    default: return (long)(y.Date - x.Date).Days;
                }
            }

            private static long Ticks(DateTime d, long unit) { return d.Ticks / unit; }
        }

        [SqliteFunction(Name = "DATEPART", Arguments = 2, FuncType = FunctionType.Scalar)]
        private sealed class DatePart : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                var date = ToDate(args[1]);
                if (date == null) return null;
                DateTime d = date.Value;
                switch (Part(args[0]))
                {
                    case "year": return (long)d.Year;
                    case "quarter": return (long)((d.Month - 1) / 3 + 1);
                    case "month": return (long)d.Month;
                    case "dayofyear": return (long)d.DayOfYear;
                    case "week": return (long)CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(d, CalendarWeekRule.FirstDay, DayOfWeek.Sunday);
                    // Sunday is always 1 here, which matches SQL Server only while DATEFIRST is 7.
                    // SET DATEFIRST has no effect on this value.
                    case "weekday": return (long)d.DayOfWeek + 1;
                    case "hour": return (long)d.Hour;
                    case "minute": return (long)d.Minute;
                    case "second": return (long)d.Second;
                    case "millisecond": return (long)d.Millisecond;
                    default: return (long)d.Day;
                }
            }
        }

        [SqliteFunction(Name = "YEAR", Arguments = 1, FuncType = FunctionType.Scalar)]
        private sealed class Year : SqliteFunction
        {
            public override object Invoke(object[] args) { var d = ToDate(args[0]); return d == null ? null : (object)(long)d.Value.Year; }
        }

        [SqliteFunction(Name = "MONTH", Arguments = 1, FuncType = FunctionType.Scalar)]
        private sealed class Month : SqliteFunction
        {
            public override object Invoke(object[] args) { var d = ToDate(args[0]); return d == null ? null : (object)(long)d.Value.Month; }
        }

        [SqliteFunction(Name = "DAY", Arguments = 1, FuncType = FunctionType.Scalar)]
        private sealed class Day : SqliteFunction
        {
            public override object Invoke(object[] args) { var d = ToDate(args[0]); return d == null ? null : (object)(long)d.Value.Day; }
        }
    }
}
