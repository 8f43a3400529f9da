/*
 * Extension methods that rewrite a base SQL string with regex and string joins. For a select, a
 * non-empty column list replaces the original, a non-empty order replaces any ORDER BY, and the
 * WHERE fragment is appended. For an update, the SET list can be replaced. For a delete, only the
 * WHERE fragment is appended. Every fragment is inserted exactly as given.
 */
using System;
using System.Text.RegularExpressions;

namespace MyLibrary
{
    /// <summary>
    /// 組合 SQL 語法：pWHERE 接在 WHERE 條件後，非空的 pSELECT/pSET/pORDER 取代原本的欄位清單/排序
    /// </summary>
    public static class SqlExtension
    {
        public static string SelectExtension(this string pSQL, string pSELECT, string pWHERE, string pORDER)
        {
            // The string is split at the first ORDER BY, in any case. Example: "SELECT a FROM t
            // ORDER BY a" with pORDER "b DESC" becomes head "SELECT a FROM t " plus "ORDER BY b
            // DESC".
            int tmpOrderIndex = pSQL.IndexOf("ORDER BY", StringComparison.OrdinalIgnoreCase);
            string tmpHead = tmpOrderIndex < 0 ? pSQL : pSQL.Substring(0, tmpOrderIndex);
            string tmpOrder = tmpOrderIndex < 0 ? "" : pSQL.Substring(tmpOrderIndex);
            if (!string.IsNullOrEmpty(pORDER))
            {
                tmpOrder = "ORDER BY " + pORDER;
            }
            // pWHERE goes after the head and before the order. No WHERE keyword is added, so the
            // fragment must carry its own WHERE or AND. An optional TOP n PERCENT after SELECT is
            // kept in front of the new list.
            return ReplaceList(tmpHead, @"SELECT(\s+TOP\s+\d+\s+PERCENT)?\s", pSELECT).WhereExtension(pWHERE) + tmpOrder;
        }

        public static string DeleteSqlExtension(this string pSQL, string pWHERE)
        {
            return pSQL.WhereExtension(pWHERE);
        }

        public static string UpdateSqlExtension(this string pSQL, string pSET, string pWHERE)
        {
            return ReplaceList(pSQL, @"\bSET\s", pSET).WhereExtension(pWHERE);
        }

        private static string WhereExtension(this string pSQL, string pWHERE)
        {
            return string.IsNullOrEmpty(pWHERE) ? pSQL : pSQL + Environment.NewLine + pWHERE + Environment.NewLine;
        }

        /// <summary>
        /// 以 pList 取代 pStart 之後到 FROM/WHERE 之前的清單
        /// </summary>
        private static string ReplaceList(string pSQL, string pStart, string pList)
        {
            if (string.IsNullOrEmpty(pList))
            {
                return pSQL;
            }
            // The lazy match runs to the first whole-word FROM or WHERE, and only one occurrence
            // is replaced. Example: "UPDATE t SET a=@a, b=@b WHERE k=@k" with pList "a=@a" becomes
            // "UPDATE t SET a=@a", then a newline, then "WHERE k=@k".
            return new Regex("(" + pStart + @")[\s\S]*?(?=\b(FROM|WHERE)\b)", RegexOptions.IgnoreCase)
                .Replace(pSQL, m => m.Groups[1].Value + pList + Environment.NewLine, 1);
        }
    }
}
