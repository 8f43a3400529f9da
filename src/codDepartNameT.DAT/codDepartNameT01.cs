/*
 * Runs one MsDbFun call on the actWay table, keyed by year, inside its own transaction, commits it
 * and returns the result as an int.
 */
using System;
using ToolsFun;
using System.Data.SqlClient;

namespace codDepartNameT.DAT
{
	public class codDepartNameT01
	{
		#region "系統"

		//# 00 取得系統編號 ###########################
		public int getSystemNo(int tmpDefault_Year,
			string tmpConnectionTxt)
		{
			SqlConnection mySqlConnection = 
				new SqlConnection(tmpConnectionTxt);
			SqlTransaction mySqlTransaction = null;

			mySqlConnection.Open();
			mySqlTransaction=mySqlConnection.BeginTransaction();
			try
			{
				int tmpReturnValue;

				// The result is turned to text and parsed, so a non-integer value throws before
				// the commit.
				tmpReturnValue=int.Parse(MsDbFun.
					GetDbTableYearInc("actWay","acwYear",
					tmpDefault_Year,"acwNo",1,false,
					ref mySqlConnection,ref mySqlTransaction).ToString());

				mySqlTransaction.Commit();
				return tmpReturnValue;
			}
			catch(Exception)
			{
				throw;
			}
			finally
			{
				// Runs on success and on failure; closing drops any uncommitted transaction.
				mySqlConnection.Close();
			}
		}

		#endregion

	}
}
