// 厂商框架 COSystemLib 的替身（stand-in），按本库的调用写成。
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

namespace COSystemLib.Base
{
    /// <summary>SQL 参数与 BusinessBase.submit 的 WHERE 条件</summary>
    public class ParameterList
    {
        private readonly List<Tuple<string, SqlDbType, int, object>> parameters = new List<Tuple<string, SqlDbType, int, object>>();

        /// <summary>加一个参数，执行时按 type 转换（BigInt 的 "7" 为数字 7），size &gt; 0 时截断字符串</summary>
        public void addParameter(string name, SqlDbType type, int size, object value) => parameters.Add(Tuple.Create(name, type, size, value));

        /// <summary>加一个参数，类型取自值本身（sql_variant）</summary>
        public void addParameter(string name, object value) => addParameter(name, SqlDbType.Variant, 0, value);

        /// <summary>加一个 WHERE 条件，andOr（AND / OR）把它接在前一个条件之后</summary>
        public void addConditions(string andOr, string condition) => Where += (Where.Length == 0 ? " WHERE " : " " + andOr + " ") + condition;

        /// <summary>清除参数和条件</summary>
        public void clareParameters()
        {
            parameters.Clear();
            Where = "";
        }

        /// <summary>" WHERE ..."，无条件时为空串</summary>
        internal string Where { get; private set; } = "";

        /// <summary>参数名（不带 @）</summary>
        internal List<string> Names => parameters.ConvertAll(p => p.Item1.TrimStart('@'));

        /// <summary>按 SqlDbType 转换后的参数值（null 为 DBNull），转换失败时抛出异常</summary>
        internal Dictionary<string, object> ToDictionary()
        {
            var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (var p in parameters)
            {
                values[p.Item1] = ConvertValue(p.Item2, p.Item3, p.Item4);
            }
            return values;
        }

        private static object ConvertValue(SqlDbType type, int size, object value)
        {
            if (value == null || value is DBNull)
            {
                return DBNull.Value;
            }
            CultureInfo inv = CultureInfo.InvariantCulture;
            // SQL Server 把 '' 转成数字时得 0
            object number = value is string && ((string)value).Trim().Length == 0 ? 0 : value;
            switch (type)
            {
                case SqlDbType.BigInt: return Convert.ToInt64(number, inv);
                case SqlDbType.Int: return Convert.ToInt32(number, inv);
                case SqlDbType.VarChar: case SqlDbType.NVarChar:
                    string text = Convert.ToString(value, inv);
                    return size > 0 && text.Length > size ? text.Substring(0, size) : text;
                default:
                    return value;
            }
        }
    }
}
