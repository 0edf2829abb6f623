// SQL Server 的替身（stand-in）：本文件不是 SQL Server，它给 SQLite 补上本项目 T-SQL 用到的函数和类型转换。
using System;
using System.Globalization;
using Mono.Data.Sqlite;

namespace SqlServer
{
    /// <summary>
    /// T-SQL 的值转换规则（按 SQL Server 的做法）
    /// </summary>
    internal static class TSqlValue
    {
        public const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";

        /// <summary>
        /// 把值转换为 T-SQL 类型（如 bigint、varchar(20)、datetime），style 为 CONVERT 的样式
        /// </summary>
        public static object Convert(object value, string type, int style = 0)
        {
            if (value == null || value is DBNull) return null;
            string baseType = type.Split('(')[0].Trim().ToLowerInvariant();
            switch (baseType)
            {
                case "bigint":
                case "int":
                // No range check is made, so int accepts values beyond 32-bit and bit keeps any
                // number; SQL Server raises an overflow for int, turns nonzero bit values into 1
                // and accepts 'TRUE'/'FALSE' for bit.
                case "bit":
                    if (value is string)
                    {
                        string s = ((string)value).Trim();
                        long l;
                        if (s.Length == 0) return 0L;
                        if (!long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out l))
                            throw new SqlServerException("Conversion failed when converting the varchar value '" + value + "' to data type " + baseType + ".");
                        return l;
                    }
                    return System.Convert.ToInt64(Math.Truncate(System.Convert.ToDouble(value, CultureInfo.InvariantCulture)));
                case "decimal":
                case "float":
                    return ToNumber(value, baseType);
                case "datetime":
                    return ToDate(value).ToString(DateFormat, CultureInfo.InvariantCulture);
                default:
                    // A type without a length is not cut here, whereas SQL Server gives CAST and
                    // CONVERT to varchar a default length of 30.
                    string text = ToText(value, style);
                    int open = type.IndexOf('('), length;
                    if (open > 0 && int.TryParse(type.Substring(open + 1).TrimEnd(')', ' '), out length) && text.Length > length)
                        text = text.Substring(0, length);
                    return text;
            }
        }

        /// <summary>
        /// 转为数字：整数保持 long，其余为 double
        /// </summary>
        public static object ToNumber(object value, string typeName)
        {
            if (value is long || value is double) return value;
            if (!(value is string)) return System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
            string s = ((string)value).Trim();
            long l;
            double d;
            if (long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out l)) return l;
            if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return d;
            if (s.Length == 0) return 0L;
            throw new SqlServerException("Conversion failed when converting the varchar value '" + value + "' to data type " + typeName + ".");
        }

        public static DateTime ToDate(object value)
        {
            if (value is DateTime) return (DateTime)value;
            DateTime d;
            string s = value.ToString().Trim();
            // SQL Server 把 '' 存为 1900-01-01
            if (s.Length == 0) return new DateTime(1900, 1, 1);
            if (DateTime.TryParse(s, CultureInfo.CurrentCulture, DateTimeStyles.None, out d)
                || DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out d))
                return d;
            throw new SqlServerException("Conversion failed when converting date and/or time from character string.");
        }

        static string ToText(object value, int style)
        {
            // A float becomes text with up to ten decimals, whereas SQL Server's default style
            // shows at most six significant digits.
            if (value is double) return ((double)value).ToString("0.##########", CultureInfo.InvariantCulture);
            if (value is DateTime) return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            DateTime d;
            // Only style 120 is applied; SQL Server also honours other styles, such as 112, that
            // this ignores.
            if (style == 120 && value is string && DateTime.TryParseExact((string)value, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out d))
                return d.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            return System.Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 转为可以交给 SQLite 的值
        /// </summary>
        public static object ToSqlite(object value)
        {
            if (value == null || value is DBNull) return DBNull.Value;
            if (value is DateTime) return ((DateTime)value).ToString(DateFormat, CultureInfo.InvariantCulture);
            if (value is int) return System.Convert.ToInt64(value);
            if (value is decimal) return System.Convert.ToDouble(value);
            return value;
        }

        /// <summary>
        /// SQLite 返回的值：DBNull 为 null
        /// </summary>
        public static object FromSqlite(object value)
        {
            return value is DBNull ? null : value;
        }
    }

    /// <summary>
    /// + ：两边都是字符串时连接，否则按数字相加（SQL Server 按操作数类型决定）
    /// </summary>
    [SqliteFunction(Name = "tsql_add", Arguments = 2, FuncType = FunctionType.Scalar)]
    internal class TSqlAdd : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            object a = TSqlValue.FromSqlite(args[0]), b = TSqlValue.FromSqlite(args[1]);
            if (a == null || b == null) return null;
            if (a is string && b is string) return (string)a + (string)b;
            a = TSqlValue.ToNumber(a, "int");
            b = TSqlValue.ToNumber(b, "int");
            if (a is long && b is long) return (long)a + (long)b;
            return System.Convert.ToDouble(a) + System.Convert.ToDouble(b);
        }
    }

    /// <summary>
    /// CONVERT/CAST：tsql_convert(类型, 值[, 样式])
    /// </summary>
    [SqliteFunction(Name = "tsql_convert", Arguments = -1, FuncType = FunctionType.Scalar)]
    internal class TSqlConvert : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            int style = args.Length > 2 && !(args[2] is DBNull) ? System.Convert.ToInt32(args[2]) : 0;
            return TSqlValue.Convert(TSqlValue.FromSqlite(args[1]), (string)args[0], style);
        }
    }

    /// <summary>
    /// GETDATE()
    /// </summary>
    [SqliteFunction(Name = "tsql_getdate", Arguments = 0, FuncType = FunctionType.Scalar)]
    internal class TSqlGetDate : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            return DateTime.Now.ToString(TSqlValue.DateFormat, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// DATEDIFF(datepart, start, end)：跨过的边界数
    /// </summary>
    [SqliteFunction(Name = "tsql_datediff", Arguments = 3, FuncType = FunctionType.Scalar)]
    internal class TSqlDateDiff : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            if (args[1] is DBNull || args[2] is DBNull) return null;
            DateTime a = TSqlValue.ToDate(args[1]), b = TSqlValue.ToDate(args[2]);
            switch (((string)args[0]).ToLowerInvariant())
            {
                case "yyyy":
                case "yy":
                case "year":
                    return (long)(b.Year - a.Year);
                case "dd":
                case "d":
                case "day":
                    return (long)(b.Date - a.Date).TotalDays;
                // Only year and day parts are handled here; SQL Server also accepts month, hour,
                // minute and the other dateparts.
                default:
                    throw new SqlServerException("DATEDIFF datepart '" + args[0] + "' is not supported.");
            }
        }
    }

    /// <summary>
    /// LEFT(s, n)
    /// </summary>
    [SqliteFunction(Name = "tsql_left", Arguments = 2, FuncType = FunctionType.Scalar)]
    internal class TSqlLeft : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            if (args[0] is DBNull || args[1] is DBNull) return null;
            string s = System.Convert.ToString(args[0], CultureInfo.InvariantCulture);
            // A negative length is clamped to 0 here, whereas SQL Server raises an invalid length
            // error for LEFT and RIGHT.
            int n = Math.Max(0, Math.Min(s.Length, System.Convert.ToInt32(args[1])));
            return s.Substring(0, n);
        }
    }

    /// <summary>
    /// RIGHT(s, n)
    /// </summary>
    [SqliteFunction(Name = "tsql_right", Arguments = 2, FuncType = FunctionType.Scalar)]
    internal class TSqlRight : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            if (args[0] is DBNull || args[1] is DBNull) return null;
            string s = System.Convert.ToString(args[0], CultureInfo.InvariantCulture);
            int n = Math.Max(0, Math.Min(s.Length, System.Convert.ToInt32(args[1])));
            return s.Substring(s.Length - n);
        }
    }

    /// <summary>
    /// LEN(s)：不计尾部空格
    /// </summary>
    [SqliteFunction(Name = "tsql_len", Arguments = 1, FuncType = FunctionType.Scalar)]
    internal class TSqlLen : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            if (args[0] is DBNull) return null;
            return (long)System.Convert.ToString(args[0], CultureInfo.InvariantCulture).TrimEnd(' ').Length;
        }
    }

    /// <summary>
    /// CHARINDEX(find, s)：从 1 起的位置，找不到为 0
    /// </summary>
    [SqliteFunction(Name = "tsql_charindex", Arguments = 2, FuncType = FunctionType.Scalar)]
    internal class TSqlCharIndex : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            if (args[0] is DBNull || args[1] is DBNull) return null;
            string find = System.Convert.ToString(args[0], CultureInfo.InvariantCulture);
            return (long)(System.Convert.ToString(args[1], CultureInfo.InvariantCulture).IndexOf(find, StringComparison.OrdinalIgnoreCase) + 1);
        }
    }
}
