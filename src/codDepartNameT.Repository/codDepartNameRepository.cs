/*
 * Supplies the SQL text for the codDepartName table to the generic ADO repository base class,
 * which calls these overrides for its select, insert, delete and update work. The queries share
 * one filter, a dptCode comparison written with OR @dptCode IS NULL, so a null parameter removes
 * the filter. Each base WHERE starts with 1 = 1 so that further conditions can follow as AND
 * clauses.
 */
namespace codDepartNameT.Repository
{
    using Core.Repository;
    using codDepartNameT.Domain;
    using codDepartNameT.Interface.Repository;
    using System;
    using MyLibrary;

    public class codDepartNameRepository : GenericADORepository<codDepartName>, IcodDepartNameRepository, IDisposable
    {
        /// <summary>
        /// The connection string and provider name go straight to the base class.
        /// </summary>
        public codDepartNameRepository(string pConnectionString, string pProviderName)
            : base(pConnectionString, pProviderName)
        {
        }

        protected override string SelectSQL()
        {
            // TOP 100 PERCENT keeps all rows and allows the ORDER BY in this statement, so rows
            // come back sorted by dptCode. A null @dptCode returns the whole table, and a value
            // such as 'A01' returns only that row.
            const string selectSQL = @"
SELECT TOP 100 PERCENT *
    FROM codDepartName A
    WHERE 1 = 1
    --AND (A.bnkBankNo = @bnkBankNo OR @bnkBankNo IS NULL)
    --AND (A.bnksBankSubNo = @bnksBankSubNo OR @bnksBankSubNo IS NULL)
	  AND (A.dptCode = @dptCode OR @dptCode IS NULL)

    ORDER BY  A.dptCode    --A.bnkBankNo, A.bnksBankSubNo
";
            return selectSQL;
        }

        protected override string SelectAnySQL(string pSELECT, string pWHERE, string pORDER)
        {
            const string selectSQL = @"
SELECT TOP 100 PERCENT *
    FROM codDepartName A
    WHERE 1 = 1
    ORDER BY  A.dptCode    ---A.bnkBankNo, A.bnksBankSubNo
";
            // The fixed query has no dptCode parameter, and the caller's select list, filter and
            // ordering are merged in by SelectExtension.
            return selectSQL.SelectExtension(pSELECT, pWHERE, pORDER);
        }

        protected override string InsertSQL()
        {
            // The twenty columns and twenty parameters are listed in the same order, so a column
            // added to one list must go to the other in the same position.
            const string insertSQL = @"
INSERT INTO codDepartName
    (
	--  bnkBankNo, bnksBankSubNo, bnksBankSubName, bnksBankSubAlias, bnksToBankSubNo
    --, bnksToBankSubDate, bnksOldName, bnksMemo, bnksCreateDate, bnksStopFlag
    --, bnksStopDate
	  dptCode,
dptName,
dptLevel,
dptBgtFlag,
dptWorkFlag,
depCtrlAllFlag,
dptTeamFlag,
teaCode,
dptAliasNo,
dptAliasName,
dptCreateDate,
dptStopFlag,
dptStopDate,
ageAgentNo,
dptYear,
dptChildCnt,
dptFax,
dptOrderNo,
dptParentCode,
dptTel

	)
VALUES
    (
	--@bnkBankNo, @bnksBankSubNo, @bnksBankSubName, @bnksBankSubAlias, @bnksToBankSubNo
    --, @bnksToBankSubDate, @bnksOldName, @bnksMemo, @bnksCreateDate, @bnksStopFlag
    --, @bnksStopDate
	 @dptCode,
@dptName,
@dptLevel,
@dptBgtFlag,
@dptWorkFlag,
@depCtrlAllFlag,
@dptTeamFlag,
@teaCode,
@dptAliasNo,
@dptAliasName,
@dptCreateDate,
@dptStopFlag,
@dptStopDate,
@ageAgentNo,
@dptYear,
@dptChildCnt,
@dptFax,
@dptOrderNo,
@dptParentCode,
@dptTel

	)
";
            return insertSQL;
        }

        protected override string DeleteSQL(string pWHERE)
        {
            // With @dptCode null, the filter matches every row of the table before
            // DeleteSqlExtension adds any pWHERE text.
            const string deleteSQL = @"
DELETE A
    FROM codDepartName A
    WHERE 1 = 1
    --AND (A.bnkBankNo = @bnkBankNo OR @bnkBankNo IS NULL)
    --AND (A.bnksBankSubNo = @bnksBankSubNo OR @bnksBankSubNo IS NULL)
	AND (A.dptCode = @dptCode OR @dptCode IS NULL)

";
            return deleteSQL.DeleteSqlExtension(pWHERE);
        }

        protected override string UpdateSQL(string pSET, string pWHERE)
        {
            // @dptCode both sets the column and selects the row, so a matched row keeps its
            // dptCode, and a null value matches every row.
            const string updateSQL = @"
UPDATE A
    SET 
	    -- bnkBankNo = @bnkBankNo
        --,bnksBankSubNo = @bnksBankSubNo
        --,bnksBankSubName = @bnksBankSubName
        --,bnksBankSubAlias = @bnksBankSubAlias
        --,bnksToBankSubNo = @bnksToBankSubNo
        --,bnksToBankSubDate = @bnksToBankSubDate
        --,bnksOldName = @bnksOldName
        --,bnksMemo = @bnksMemo
        --,bnksCreateDate = @bnksCreateDate
        --,bnksStopFlag = @bnksStopFlag
        --,bnksStopDate = @bnksStopDate
		dptCode = @dptCode,
dptName = @dptName,
dptLevel = @dptLevel,
dptBgtFlag = @dptBgtFlag,
dptWorkFlag = @dptWorkFlag,
depCtrlAllFlag = @depCtrlAllFlag,
dptTeamFlag = @dptTeamFlag,
teaCode = @teaCode,
dptAliasNo = @dptAliasNo,
dptAliasName = @dptAliasName,
dptCreateDate = @dptCreateDate,
dptStopFlag = @dptStopFlag,
dptStopDate = @dptStopDate,
ageAgentNo = @ageAgentNo,
dptYear = @dptYear,
dptChildCnt = @dptChildCnt,
dptFax = @dptFax,
dptOrderNo = @dptOrderNo,
dptParentCode = @dptParentCode,
dptTel = @dptTel


    FROM codDepartName A
    WHERE 1 = 1
    --AND (A.bnkBankNo = @bnkBankNo OR @bnkBankNo IS NULL)
    --AND (A.bnksBankSubNo = @bnksBankSubNo OR @bnksBankSubNo IS NULL)
	AND (A.dptCode = @dptCode OR @dptCode IS NULL)

";
            return updateSQL.UpdateSqlExtension(pSET, pWHERE);
        }
    }
}
