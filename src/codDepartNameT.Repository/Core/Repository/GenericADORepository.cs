/*
 * Base ADO.NET repository whose subclasses supply only the SQL text, through the five abstract
 * builders. Each public method passes that text to ExecuteQuery or ExecuteNonQuery, and both open
 * a fresh connection from the provider factory for that one call. Every public property of T is
 * bound as an @name parameter. Query rows are turned back into T by matching column names to
 * property names. Batch writes run one command per item on a shared connection and add up the
 * affected-row counts.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Reflection;

namespace Core.Repository
{
    /// <summary>
    /// 以 ADO.NET 存取資料表：T 的每個公開屬性為 @屬性名 參數，查詢結果依欄位名稱填回 T
    /// </summary>
    public abstract class GenericADORepository<T> : IDisposable where T : class, new()
    {
        /// <summary>
        /// The connection string and the factory are the only state; both are set once in the
        /// constructor.
        /// </summary>
        private readonly string _ConnectionString;
        private readonly DbProviderFactory _DbProviderFactory;

        protected GenericADORepository(string pConnectionString, string pProviderName)
        {
            _ConnectionString = pConnectionString;
            // The provider name must already be registered (the tests register
            // System.Data.SqlClient first), or GetFactory throws.
            _DbProviderFactory = DbProviderFactories.GetFactory(pProviderName);
        }

        #region -- SQL --

        protected abstract string SelectSQL();
        protected abstract string SelectAnySQL(string pSELECT, string pWHERE, string pORDER);
        protected abstract string InsertSQL();
        protected abstract string DeleteSQL(string pWHERE);
        protected abstract string UpdateSQL(string pSET, string pWHERE);

        #endregion -- SQL --

        #region -- Find --

        public IEnumerable<T> SelectData(T pDataModel)
        {
            return ExecuteQuery(SelectSQL(), pDataModel);
        }

        public IEnumerable<T> SelectAnyData(string pSELECT, string pWHERE, string pORDER)
        {
            // The model is null, so no parameters are bound and the fragments reach the database
            // only as text.
            return ExecuteQuery(SelectAnySQL(pSELECT, pWHERE, pORDER), null);
        }

        #endregion -- Find --

        #region -- Save --

        public int InsertData(IEnumerable<T> pDataModels)
        {
            return ExecuteNonQuery(InsertSQL(), pDataModels);
        }

        public int UpdateData(IEnumerable<T> pDataModels)
        {
            // Empty SET and WHERE fragments are passed, so each item's values reach the statement
            // only through its @ parameters.
            return ExecuteNonQuery(UpdateSQL("", ""), pDataModels);
        }

        public int DeleteData(IEnumerable<T> pDataModels)
        {
            return ExecuteNonQuery(DeleteSQL(""), pDataModels);
        }

        public int DeleteData(T pDataModel)
        {
            // Wraps the item in a one-item list so a single delete takes the batch path and
            // returns that item's affected count.
            return DeleteData(new List<T> { pDataModel });
        }

        #endregion -- Save --

        /// <summary>
        /// 每次呼叫各自開關連線，交由呼叫端的 TransactionScope 管理交易
        /// </summary>
        private DbConnection OpenConnection()
        {
            DbConnection tmpConnection = _DbProviderFactory.CreateConnection();
            tmpConnection.ConnectionString = _ConnectionString;
            tmpConnection.Open();
            return tmpConnection;
        }

        private static DbCommand CreateCommand(DbConnection pConnection, string pSQL, T pDataModel)
        {
            DbCommand tmpCommand = pConnection.CreateCommand();
            tmpCommand.CommandText = pSQL;
            if (pDataModel != null)
            {
                // Every public property gets a parameter, even one the SQL never names. A null
                // value becomes DBNull.Value so it is sent as SQL NULL.
                foreach (PropertyInfo tmpProperty in typeof(T).GetProperties())
                {
                    DbParameter tmpParameter = tmpCommand.CreateParameter();
                    tmpParameter.ParameterName = "@" + tmpProperty.Name;
                    tmpParameter.Value = tmpProperty.GetValue(pDataModel) ?? DBNull.Value;
                    tmpCommand.Parameters.Add(tmpParameter);
                }
            }
            return tmpCommand;
        }

        private List<T> ExecuteQuery(string pSQL, T pDataModel)
        {
            List<T> tmpResult = new List<T>();
            // The rows are copied into a list before the reader and connection are disposed, so
            // the result stays usable after the connection closes.
            using (DbConnection tmpConnection = OpenConnection())
            using (DbDataReader tmpReader = CreateCommand(tmpConnection, pSQL, pDataModel).ExecuteReader())
            {
                while (tmpReader.Read())
                {
                    T tmpItem = new T();
                    for (int i = 0; i < tmpReader.FieldCount; i++)
                    {
                        // GetProperty matches names case-sensitively. A column with no same-named
                        // property is skipped, and a NULL column leaves the property at its
                        // default.
                        PropertyInfo tmpProperty = typeof(T).GetProperty(tmpReader.GetName(i));
                        if (tmpProperty != null && !tmpReader.IsDBNull(i))
                        {
                            // The reader's value is set without conversion, so the column's type
                            // must be assignable to the property's type or SetValue throws.
                            tmpProperty.SetValue(tmpItem, tmpReader.GetValue(i));
                        }
                    }
                    tmpResult.Add(tmpItem);
                }
            }
            return tmpResult;
        }

        private int ExecuteNonQuery(string pSQL, IEnumerable<T> pDataModels)
        {
            int tmpResult = 0;
            using (DbConnection tmpConnection = OpenConnection())
            {
                // Items run in order. An empty list opens a connection and returns 0. A failing
                // item throws out of the loop, and rows written before it stay unless an ambient
                // transaction rolls them back.
                foreach (T tmpItem in pDataModels)
                {
                    tmpResult += CreateCommand(tmpConnection, pSQL, tmpItem).ExecuteNonQuery();
                }
            }
            return tmpResult;
        }

        public void Dispose()
        {
            //連線已於每次呼叫後關閉，無其他資源需釋放
        }
    }
}
