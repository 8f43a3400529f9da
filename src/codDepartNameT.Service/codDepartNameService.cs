/*
 * Provides department-name create, edit, search and delete operations on top of a repository,
 * mapping between DTOs and entities with AutoMapper's static Mapper. Writes run inside a
 * TransactionScope. NewData validates and then inserts. EditData loads the rows stored under an
 * old code and splits the incoming list into updates, inserts and deletes, which it writes in that
 * order. Search builds a text fragment of AND ... LIKE clauses and a checked ORDER BY string,
 * passes both to the repository's SelectAnyData, then counts and pages the returned sequence with
 * LINQ. The only state is the repository reference set in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Transactions;
using AutoMapper;
using codDepartNameT.Domain;
using codDepartNameT.Domain.DTOs;
using codDepartNameT.Interface.Repository;
using codDepartNameT.Interface.Service;

namespace codDepartNameT.Service
{
    public class codDepartNameService : IcodDepartNameService
    {
        /// <summary>
        /// Assigned once by the constructor and used by every operation; nothing here checks it for
        /// null.
        /// </summary>
        private IcodDepartNameRepository _codDepartNameRepository;
        public codDepartNameService(IcodDepartNameRepository codDepartNameRepository)
        {
            _codDepartNameRepository = codDepartNameRepository;
        }
        #region -- Create --

        /// <summary>
        /// 新增資料
        /// </summary>
        /// <param name="pDataModels"></param>
        public int NewData(IList<codDepartNameDTO> pDataModels)
        {
            // Wraps validation and insert in one ambient transaction, so if an exception escapes
            // before Complete, disposing the scope rolls the work back.
            using (TransactionScope ts = new TransactionScope())
            {
                int result = 0;

                try
                {
                    // A null list skips all work: the scope still completes and the method returns
                    // 0.
                    if (pDataModels != null)
                    {
                        // Validation runs before mapping, so one blank dptCode aborts the whole
                        // batch before anything is inserted.
                        CheckDataBeforeSave(pDataModels);

                        var iData = Mapper.Map<IList<codDepartName>>(pDataModels);
                        result += _codDepartNameRepository.InsertData(iData);

                        CheckDataAfterSave(pDataModels);
                    }

                    // Reached only when every step above succeeded; this is what lets the
                    // transaction commit on dispose.
                    ts.Complete();

                }
                catch (Exception)
                {
                    throw;
                }
                return result;
            }
        }

        /// <summary>
        /// 編輯資料
        /// </summary>
        /// <param name="pDataModels"></param>
        public int EditData(IList<codDepartNameDTO> pDataModels, string pdptCodeOld)
        {
            using (TransactionScope ts = new TransactionScope())
            {
                int result = 0;

                try
                {
                    // The old key is required because it selects which stored rows the incoming
                    // list is reconciled against.
                    if (string.IsNullOrEmpty(pdptCodeOld))
                    {
                        throw new ArgumentNullException("pdptCodeOld");
                    }

                    if (pDataModels != null)
                    {
                        CheckDataBeforeSave(pDataModels);

                        // The filter entity carries only dptCode. The returned entities are
                        // changed in place below and later passed to UpdateData.
                        var iEditData = _codDepartNameRepository.SelectData(new codDepartName { dptCode = pdptCodeOld });

                        //新增：有傳值但不存在於資料庫 
                        List<codDepartName> dataForInsert = new List<codDepartName>();
                        foreach (var item in pDataModels)
                        {
                            // Rows are matched on the DTO's own dptCode, not the old code.
                            // Example: stored row "A01", old code "A01", incoming DTO with dptCode
                            // "A02". No match is found, so A02 is queued for insert and, in the
                            // loop below, A01 is queued for delete; a code change therefore
                            // becomes an insert plus a delete.
                            var dbItem = iEditData.Where(x => x.dptCode == item.dptCode).FirstOrDefault();
                            if (dbItem != null)
                            {
                                //Update
                                Mapper.Map<codDepartNameDTO, codDepartName>(item, dbItem);
                            }
                            else
                            {
                                //Insert
                                var newItem = Mapper.Map<codDepartName>(item);
                                dataForInsert.Add(newItem);
                            }
                        }

                        //刪除：DB有 但傳值沒有
                        List<codDepartName> dataForDelete = new List<codDepartName>();
                        // Any loaded row whose dptCode no incoming DTO carries is queued for
                        // deletion.
                        foreach (var item in iEditData)
                        {
                            var modelItem = pDataModels.Where(x => x.dptCode == item.dptCode).FirstOrDefault();
                            if (modelItem == null)
                            {
                                // The delete entity holds only the key, so only dptCode reaches
                                // DeleteData.
                                codDepartName NewDelItem = new codDepartName
                                {
                                    dptCode = item.dptCode
                                };
                                dataForDelete.Add(NewDelItem);
                            }
                        }

                        // UpdateData receives every loaded row, including rows also queued for
                        // deletion, which are sent unchanged. Update, then insert, then delete all
                        // run in this one scope, and the result is the sum of the three repository
                        // return values.
                        result += _codDepartNameRepository.UpdateData(iEditData);
                        result += _codDepartNameRepository.InsertData(dataForInsert);
                        result += _codDepartNameRepository.DeleteData(dataForDelete);

                        CheckDataAfterSave(pDataModels);
                    }

                    ts.Complete();

                }
                catch (Exception)
                {
                    throw;
                }
                return result;
            }
        }

        /// <summary>
        /// 新建修改前之資料檢查
        /// </summary>
        /// <param name="pDataModels">欲新增/修改的資料</param>
        public void CheckDataBeforeSave(IList<codDepartNameDTO> pDataModels)
        {
            // Created with the default option, this scope joins the caller's transaction when
            // called from NewData or EditData and creates its own when called directly.
            using (TransactionScope ts = new TransactionScope())
            {
                try
                {
                    string sCheckResult = string.Empty;
                    int count = 1;
                    foreach (var item in pDataModels)
                    {
                        // The 1-based position of the item in the list, as quoted in the message.
                        var index = pDataModels.IndexOf(item) + 1;
                        if (string.IsNullOrEmpty(item.dptCode))
                        {
                            // A newline goes in front of every error line except the first.
                            sCheckResult += (!string.IsNullOrEmpty(sCheckResult) ? Environment.NewLine : string.Empty) +
                                   string.Format("{0}. 第 {1} 筆資料，dptCode不得為空！", count.ToString(), index);
                            count++;
                        }
                    }

                    if (!string.IsNullOrEmpty(sCheckResult))
                    {
                        // All blank-code problems are reported together in one exception. Throwing
                        // before Complete also dooms any enclosing transaction.
                        throw new Exception(sCheckResult);
                    }

                    ts.Complete();
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        public void CheckDataAfterSave(IList<codDepartNameDTO> pDataModels)
        {
        }

        #endregion -- Create --

        #region -- Find --

        /// <summary>
        /// pPageIndex is zero-based. Example: index 2 with size 10 skips 20 items and returns items
        /// 21 to 30. pTotalCount is taken before paging, so it covers every match.
        /// </summary>
        public IEnumerable<codDepartNameDTO> SelectDataWithSearchByPage(Dictionary<string, string> pSearchValue, string pORDER, int pPageIndex, int pPageSize, out int pTotalCount)
        {
            //Search
            string sSearchingSQL = GetSearchFilterSQL(pSearchValue);

            // The order string is validated before any query runs, because it is passed on as raw
            // text.
            CheckOrderBySQL(pORDER);

            //select
            var data = _codDepartNameRepository.SelectAnyData("", sSearchingSQL, pORDER);

            //rowcount
            pTotalCount = data.Count();

            //paging
            data = data.Skip(pPageIndex * pPageSize).Take(pPageSize);

            return AutoMapper.Mapper.Map<IEnumerable<codDepartNameDTO>>(data);
        }

        /// <summary>
        /// Uses descending dptCode as the default order.
        /// </summary>
        public IEnumerable<codDepartNameDTO> SelectDataWithSearchByPage(Dictionary<string, string> pSearchValue, int pPageIndex, int pPageSize, out int pTotalCount)
        {
            //使用預設的 order by sql
            return SelectDataWithSearchByPage(pSearchValue, "A.dptCode DESC", pPageIndex, pPageSize, out pTotalCount);
        }

        /// <summary>
        /// 取得查詢用的SQL語法
        /// </summary>
        /// <param name="pSearchValue"></param>
        /// <returns></returns>
        private string GetSearchFilterSQL(Dictionary<string, string> pSearchValue)
        {
            // Returns an empty string when there are no search values. Every clause starts with
            // AND, so the fragment cannot stand alone as a WHERE clause.
            string sSearchingSQL = "";
            string sSearchKey = "";

            //Search
            if (pSearchValue != null && pSearchValue.Count > 0)
            {
                //dptCode
                sSearchKey = "dptCode";
                // A key that is absent or has an empty value adds no clause. Each present key adds
                // a substring match: a dptCode value of "ab" yields "AND A.dptCode LIKE '%ab%' "
                // plus a newline. The same pattern repeats for every field below.
                if (pSearchValue.ContainsKey(sSearchKey) && !string.IsNullOrEmpty(pSearchValue[sSearchKey]))
                {
                    sSearchingSQL += "AND A.dptCode LIKE '%" + EscapeSqlLiteral(pSearchValue[sSearchKey]) + "%' " + Environment.NewLine;
                }

                //dptName
                sSearchKey = "dptName";
                if (pSearchValue.ContainsKey(sSearchKey) && !string.IsNullOrEmpty(pSearchValue[sSearchKey]))
                {
                    sSearchingSQL += "AND A.dptName LIKE '%" + EscapeSqlLiteral(pSearchValue[sSearchKey]) + "%' " + Environment.NewLine;
                }

                //dptLevel
                sSearchKey = "dptLevel";
                if (pSearchValue.ContainsKey(sSearchKey) && !string.IsNullOrEmpty(pSearchValue[sSearchKey]))
                {
                    sSearchingSQL += "AND A.dptLevel LIKE '%" + EscapeSqlLiteral(pSearchValue[sSearchKey]) + "%' " + Environment.NewLine;
                }

                //dptBgtFlag
                sSearchKey = "dptBgtFlag";
                if (pSearchValue.ContainsKey(sSearchKey) && !string.IsNullOrEmpty(pSearchValue[sSearchKey]))
                {
                    sSearchingSQL += "AND A.dptBgtFlag LIKE '%" + EscapeSqlLiteral(pSearchValue[sSearchKey]) + "%' " + Environment.NewLine;
                }

                //dptWorkFlag
                sSearchKey = "dptWorkFlag";
                if (pSearchValue.ContainsKey(sSearchKey) && !string.IsNullOrEmpty(pSearchValue[sSearchKey]))
                {
                    sSearchingSQL += "AND A.dptWorkFlag LIKE '%" + EscapeSqlLiteral(pSearchValue[sSearchKey]) + "%' " + Environment.NewLine;
                }

                //depCtrlAllFlag
                sSearchKey = "depCtrlAllFlag";
                if (pSearchValue.ContainsKey(sSearchKey) && !string.IsNullOrEmpty(pSearchValue[sSearchKey]))
                {
                    sSearchingSQL += "AND A.depCtrlAllFlag LIKE '%" + EscapeSqlLiteral(pSearchValue[sSearchKey]) + "%' " + Environment.NewLine;
                }

                //dptTeamFlag
                sSearchKey = "dptTeamFlag";
                if (pSearchValue.ContainsKey(sSearchKey) && !string.IsNullOrEmpty(pSearchValue[sSearchKey]))
                {
                    sSearchingSQL += "AND A.dptTeamFlag LIKE '%" + EscapeSqlLiteral(pSearchValue[sSearchKey]) + "%' " + Environment.NewLine;
                }

                //teaCode
                sSearchKey = "teaCode";
                if (pSearchValue.ContainsKey(sSearchKey) && !string.IsNullOrEmpty(pSearchValue[sSearchKey]))
                {
                    sSearchingSQL += "AND A.teaCode LIKE '%" + EscapeSqlLiteral(pSearchValue[sSearchKey]) + "%' " + Environment.NewLine;
                }

                //dptAliasNo
                sSearchKey = "dptAliasNo";
                if (pSearchValue.ContainsKey(sSearchKey) && !string.IsNullOrEmpty(pSearchValue[sSearchKey]))
                {
                    sSearchingSQL += "AND A.dptAliasNo LIKE '%" + EscapeSqlLiteral(pSearchValue[sSearchKey]) + "%' " + Environment.NewLine;
                }

                //dptAliasName
                sSearchKey = "dptAliasName";
                if (pSearchValue.ContainsKey(sSearchKey) && !string.IsNullOrEmpty(pSearchValue[sSearchKey]))
                {
                    sSearchingSQL += "AND A.dptAliasName LIKE '%" + EscapeSqlLiteral(pSearchValue[sSearchKey]) + "%' " + Environment.NewLine;
                }

                //dptCreateDate
                sSearchKey = "dptCreateDate";
                if (pSearchValue.ContainsKey(sSearchKey) && !string.IsNullOrEmpty(pSearchValue[sSearchKey]))
                {
                    sSearchingSQL += "AND A.dptCreateDate LIKE '%" + EscapeSqlLiteral(pSearchValue[sSearchKey]) + "%' " + Environment.NewLine;
                }

                //dptStopFlag
                sSearchKey = "dptStopFlag";
                if (pSearchValue.ContainsKey(sSearchKey) && !string.IsNullOrEmpty(pSearchValue[sSearchKey]))
                {
                    sSearchingSQL += "AND A.dptStopFlag LIKE '%" + EscapeSqlLiteral(pSearchValue[sSearchKey]) + "%' " + Environment.NewLine;
                }

                //dptStopDate
                sSearchKey = "dptStopDate";
                if (pSearchValue.ContainsKey(sSearchKey) && !string.IsNullOrEmpty(pSearchValue[sSearchKey]))
                {
                    sSearchingSQL += "AND A.dptStopDate LIKE '%" + EscapeSqlLiteral(pSearchValue[sSearchKey]) + "%' " + Environment.NewLine;
                }

                //ageAgentNo
                sSearchKey = "ageAgentNo";
                if (pSearchValue.ContainsKey(sSearchKey) && !string.IsNullOrEmpty(pSearchValue[sSearchKey]))
                {
                    sSearchingSQL += "AND A.ageAgentNo LIKE '%" + EscapeSqlLiteral(pSearchValue[sSearchKey]) + "%' " + Environment.NewLine;
                }

                //dptYear
                sSearchKey = "dptYear";
                if (pSearchValue.ContainsKey(sSearchKey) && !string.IsNullOrEmpty(pSearchValue[sSearchKey]))
                {
                    sSearchingSQL += "AND A.dptYear LIKE '%" + EscapeSqlLiteral(pSearchValue[sSearchKey]) + "%' " + Environment.NewLine;
                }

                //dptChildCnt
                sSearchKey = "dptChildCnt";
                if (pSearchValue.ContainsKey(sSearchKey) && !string.IsNullOrEmpty(pSearchValue[sSearchKey]))
                {
                    sSearchingSQL += "AND A.dptChildCnt LIKE '%" + EscapeSqlLiteral(pSearchValue[sSearchKey]) + "%' " + Environment.NewLine;
                }

                //dptFax
                sSearchKey = "dptFax";
                if (pSearchValue.ContainsKey(sSearchKey) && !string.IsNullOrEmpty(pSearchValue[sSearchKey]))
                {
                    sSearchingSQL += "AND A.dptFax LIKE '%" + EscapeSqlLiteral(pSearchValue[sSearchKey]) + "%' " + Environment.NewLine;
                }

                //dptOrderNo
                sSearchKey = "dptOrderNo";
                if (pSearchValue.ContainsKey(sSearchKey) && !string.IsNullOrEmpty(pSearchValue[sSearchKey]))
                {
                    sSearchingSQL += "AND A.dptOrderNo LIKE '%" + EscapeSqlLiteral(pSearchValue[sSearchKey]) + "%' " + Environment.NewLine;
                }

                //dptParentCode
                sSearchKey = "dptParentCode";
                if (pSearchValue.ContainsKey(sSearchKey) && !string.IsNullOrEmpty(pSearchValue[sSearchKey]))
                {
                    sSearchingSQL += "AND A.dptParentCode LIKE '%" + EscapeSqlLiteral(pSearchValue[sSearchKey]) + "%' " + Environment.NewLine;
                }

                //dptTel
                sSearchKey = "dptTel";
                if (pSearchValue.ContainsKey(sSearchKey) && !string.IsNullOrEmpty(pSearchValue[sSearchKey]))
                {
                    sSearchingSQL += "AND A.dptTel LIKE '%" + EscapeSqlLiteral(pSearchValue[sSearchKey]) + "%' " + Environment.NewLine;
                }
            }

            return sSearchingSQL;
        }

        /// <summary>
        /// 將單引號轉義，避免查詢字串破壞SQL語法
        /// </summary>
        private static string EscapeSqlLiteral(string pValue)
        {
            // Doubles each single quote so the value stays inside its SQL string literal: O'Neil
            // becomes O''Neil. Null is returned unchanged.
            return pValue == null ? pValue : pValue.Replace("'", "''");
        }

        /// <summary>
        /// 檢查排序語法只包含資料欄位與 ASC/DESC
        /// </summary>
        private static void CheckOrderBySQL(string pORDER)
        {
            // A null or empty order is accepted and passed through as it is.
            if (string.IsNullOrEmpty(pORDER))
            {
                return;
            }

            // Each comma-separated term is checked on its own. Example: "A.dptName ASC, dptCode"
            // is checked as "A.dptName ASC" and then "dptCode".
            foreach (var part in pORDER.Split(','))
            {
                var tokens = part.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                // A term must be a column alone or a column plus a direction. An empty term, such
                // as the one after a trailing comma, has zero tokens and is rejected.
                if (tokens.Length < 1 || tokens.Length > 2)
                {
                    throw new ArgumentException("pORDER");
                }

                string column = tokens[0];
                // An optional "A." prefix, in any case, is removed so that the bare name can be
                // checked against the entity.
                if (column.StartsWith("A.", StringComparison.OrdinalIgnoreCase))
                {
                    column = column.Substring(2);
                }

                // The column must match a public instance property of codDepartName, ignoring
                // case, so "a.DPTNAME desc" passes.
                if (typeof(codDepartName).GetProperty(column, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase) == null)
                {
                    throw new ArgumentException("pORDER");
                }

                // A second token must be ASC or DESC, in any case.
                if (tokens.Length == 2 &&
                    !string.Equals(tokens[1], "ASC", StringComparison.OrdinalIgnoreCase) &&
                    !string.Equals(tokens[1], "DESC", StringComparison.OrdinalIgnoreCase))
                {
                    throw new ArgumentException("pORDER");
                }
            }
        }

        /// <summary>
        /// Passing empty filter and order strings to SelectAnyData returns every row the repository
        /// yields.
        /// </summary>
        public IEnumerable<codDepartNameDTO> SelectAllData()
        {
            //select
            return Mapper.Map<IEnumerable<codDepartNameDTO>>(_codDepartNameRepository.SelectAnyData("", "", ""));
        }

        /// <summary>
        /// Rejects a null or empty key, then queries with an entity that carries only dptCode.
        /// </summary>
        public IEnumerable<codDepartNameDTO> SelectDataByKeys(string pdptCode)
        {
            if (string.IsNullOrEmpty(pdptCode))
            {
                throw new ArgumentNullException("pdptCode");
            }

            //select
            return Mapper.Map<IEnumerable<codDepartNameDTO>>(_codDepartNameRepository.SelectData(new codDepartName { dptCode = pdptCode }));
        }

        #endregion -- Find --

        #region -- Delete --

        public int DeleteDataByKeys(string pdptCode)
        {
            // Checked before the scope opens, so a missing key throws without starting a
            // transaction.
            if (string.IsNullOrEmpty(pdptCode))
            {
                throw new ArgumentNullException("pdptCode");
            }

            using (TransactionScope ts = new TransactionScope())
            {
                int result = 0;

                try
                {
                    // Deletes by key alone and returns the repository's result as it is.
                    result = _codDepartNameRepository.DeleteData(new codDepartName { dptCode = pdptCode });


                    ts.Complete();

                }
                catch (Exception)
                {
                    throw;
                }
                return result;
            }
        }

        #endregion -- Delete --
    }
}
