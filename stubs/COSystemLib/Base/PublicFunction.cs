// 厂商框架 COSystemLib 的替身（stand-in），按本库的调用写成。
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Web;

namespace COSystemLib.Base
{
    /// <summary>参数、表与字符串的辅助方法</summary>
    public static class PublicFunction
    {
        /// <summary>记录分隔符；记录内为以 '±' 连接的 key=value</summary>
        public const char ars = '§';

        /// <summary>每项一个参数，键为参数名</summary>
        public static ParameterList Hashtable2Pl(Hashtable table)
        {
            ParameterList list = new ParameterList();
            foreach (DictionaryEntry entry in table)
            {
                list.addParameter(entry.Key.ToString(), entry.Value);
            }
            return list;
        }

        /// <summary>一列的值以逗号连接</summary>
        public static string Table2Str(DataTable table, string column)
        {
            return string.Join(",", table.Rows.Cast<DataRow>().Select(row => Convert.ToString(row[column])));
        }

        /// <summary>HTML 编码不可信的输入，null 仍为 null</summary>
        public static string UntrustedInput2Str(string value) => value == null ? null : HttpUtility.HtmlEncode(value);

        /// <summary>"k1=v1±k2=v2" 转成 Hashtable</summary>
        public static Hashtable Str2HashTable(string record)
        {
            Hashtable table = new Hashtable();
            foreach (string pair in record.Split('±'))
            {
                int i = pair.IndexOf('=');
                if (i > 0)
                {
                    table[pair.Substring(0, i)] = pair.Substring(i + 1);
                }
            }
            return table;
        }

        /// <summary>"Update table Set [k]=值,... Where ID=id"：值加引号（引号加倍），值为 null 的项不更新，GetDate() 原样保留</summary>
        public static string GetUpdateSql(Hashtable values, string table, long id)
        {
            List<string> sets = new List<string>();
            foreach (DictionaryEntry entry in values)
            {
                if (entry.Value == null)
                {
                    continue;
                }
                string text = Convert.ToString(entry.Value, CultureInfo.InvariantCulture);
                string sql = text.Equals("GetDate()", StringComparison.OrdinalIgnoreCase) ? text
                    : "'" + PublicFuction.CStrToSqlStr(text) + "'";
                sets.Add("[" + entry.Key + "]=" + sql);
            }
            return "Update " + table + " Set " + string.Join(",", sets) + " Where ID=" + id;
        }
    }
}
