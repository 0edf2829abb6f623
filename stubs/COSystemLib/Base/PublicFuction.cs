// 厂商框架 COSystemLib 的替身（stand-in），按本库的调用写成。
using System;
using System.Globalization;
using System.Linq;
using System.Web;

namespace COSystemLib.Base
{
    /// <summary>常用转换（类名照原框架拼写）</summary>
    public static class PublicFuction
    {
        /// <summary>转成 int：null、DBNull、空串或非数字得 0</summary>
        public static int CNullToInt(object value) => (int)CNullToInt64(value);

        /// <summary>转成 long：null、DBNull、空串或非数字得 0</summary>
        public static long CNullToInt64(object value)
        {
            string text = Convert.ToString(value, CultureInfo.InvariantCulture);
            return decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal number) ? (long)number : 0;
        }

        /// <summary>转成字符串：null、DBNull 得 ""</summary>
        public static string CNullToStr(object value) => Convert.ToString(value);

        /// <summary>日期格式 yyyy-MM-dd HH:mm:ss</summary>
        public static string CDateToStr(DateTime value) => value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

        /// <summary>单引号加倍，供拼进 SQL 字符串</summary>
        public static string CStrToSqlStr(string value) => value.Replace("'", "''");

        /// <summary>逗号列表整理成 IN 列表：去掉空项，每项加引号</summary>
        public static string FormatIN(string list)
        {
            return string.Join(",", list.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).Select(s => "'" + CStrToSqlStr(s) + "'"));
        }

        /// <summary>把 Message 提示给用户：有当前响应时写一个 alert</summary>
        public static void PopMsg(ReturnCode returnCode)
        {
            HttpContext.Current?.Response.Write("<script>alert('" + HttpUtility.JavaScriptStringEncode(returnCode.Message) + "');</script>");
        }
    }
}
