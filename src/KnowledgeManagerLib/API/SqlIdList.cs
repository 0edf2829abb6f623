/*
 * Reduces a comma-separated ID string to the entries that parse as 64-bit integers, so the result
 * can be concatenated into SQL.
 */
using System;
using System.Collections.Generic;

namespace KnowledgeManagerLib
{
    /// <summary>
    /// 拼接到 SQL 语句中的 ID 列表只保留数字项
    /// </summary>
    internal static class SqlIdList
    {
        public static string Clean(string ids)
        {
            List<string> parts = new List<string>();
            if (ids != null)
            {
                foreach (string part in ids.Split(','))
                {
                    // Strips spaces, then single quotes, then spaces again, so " '12' " becomes
                    // "12".
                    string value = part.Trim().Trim('\'').Trim();
                    long number;
                    // long.TryParse rejects text such as "abc", values outside the long range and
                    // empty entries; a leading sign such as "-5" is accepted.
                    if (long.TryParse(value, out number))
                    {
                        // Keeps the trimmed text rather than the parsed number, so "007" stays
                        // "007".
                        parts.Add(value);
                    }
                }
            }
            // Example: " 12 , '34', abc" gives "12,34"; null or no valid entry gives an empty
            // string.
            return string.Join(",", parts);
        }
    }
}
