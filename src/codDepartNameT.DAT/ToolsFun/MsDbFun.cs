/*
 * Computes the next number for one year by running a single scalar query in the caller's open
 * connection and transaction, with the table, year column and number column given by name. The
 * names are joined into the SQL text, while the year and increment go in as parameters.
 */
using System.Data.SqlClient;

namespace ToolsFun
{
	public class MsDbFun
	{
		//# 取得某年度的下一個編號：該年度最大編號 + 遞增值，該年度無資料時為遞增值
		//# 在呼叫端的連線與交易內執行，連線與交易由呼叫端處理
		public static object GetDbTableYearInc(string pTableName, string pYearField,
			int pYear, string pNoField, int pInc, bool pFlag,
			ref SqlConnection pSqlConnection, ref SqlTransaction pSqlTransaction)
		{
			SqlCommand mySqlCommand = new SqlCommand(
				"SELECT ISNULL(MAX(" + pNoField + "), 0) + @pInc FROM " + pTableName +
				" WHERE " + pYearField + " = @pYear", pSqlConnection, pSqlTransaction);
			mySqlCommand.Parameters.AddWithValue("@pInc", pInc);
			mySqlCommand.Parameters.AddWithValue("@pYear", pYear);
			// Example: rows numbered 3 and 7 for 2024 with pInc 1 give 8, and a year with no rows
			// gives 0 + 1 = 1.
			return mySqlCommand.ExecuteScalar();
		}
	}
}
