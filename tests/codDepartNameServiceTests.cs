using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using AutoMapper;
using codDepartNameT.Biz;
using codDepartNameT.Domain.DTOs;
using codDepartNameT.Interface.AutoMapperProfile;
using codDepartNameT.Interface.Service;
using codDepartNameT.Repository;
using codDepartNameT.Service;
using Xunit;

namespace codDepartNameT.Tests
{
    /// <summary>
    /// 每個作業經由程式庫本身，對 stubs/ 的 SQL Server 替身執行
    /// </summary>
    public class codDepartNameServiceTests
    {
        /// <summary>
        /// Runs once for the class. The port returned by Start goes into the connection string.
        /// </summary>
        private static readonly string ConnectionTxt = StartStandIn();
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets its own service and
        /// repository.
        /// </summary>
        private readonly codDepartNameService _Service = new codDepartNameService(new codDepartNameRepository(ConnectionTxt, "System.Data.SqlClient"));

        private static string StartStandIn()
        {
            // This registration must come before the repository constructor calls GetFactory. It
            // does, because ConnectionTxt is initialised before any instance field is built.
            DbProviderFactories.RegisterFactory("System.Data.SqlClient", SqlClientFactory.Instance);
            Mapper.Initialize(cfg => cfg.AddProfile<codDepartNameProfile>());
            int tmpPort = SqlServerStandIn.Program.Start(0, "codDepartName.sql", "actWay.sql");
            return "Data Source=127.0.0.1," + tmpPort + ";User ID=sa;Password=sa;Encrypt=false";
        }

        public codDepartNameServiceTests()
        {
            // Clearing both tables here makes each test independent of the order the tests run in.
            Exec("DELETE FROM codDepartName");
            Exec("DELETE FROM actWay");
        }

        private static object Exec(string pSQL)
        {
            using (SqlConnection tmpConnection = new SqlConnection(ConnectionTxt))
            {
                tmpConnection.Open();
                // ExecuteScalar returns the first column of the first row, or null for statements
                // that return no rows.
                return new SqlCommand(pSQL, tmpConnection).ExecuteScalar();
            }
        }

        private static int Count(string pWHERE)
        {
            return Convert.ToInt32(Exec("SELECT COUNT(*) FROM codDepartName WHERE " + pWHERE));
        }

        private static void Insert(string pdptCode, string pdptName)
        {
            // Quotes in the name are doubled so values like O'Brien insert correctly. The code is
            // inserted as given, and the year is always 2024.
            Exec("INSERT INTO codDepartName (dptCode, dptName, dptYear) VALUES ('" + pdptCode + "', '" + pdptName.Replace("'", "''") + "', 2024)");
        }

        private static codDepartNameDTO Dept(string pdptCode, string pdptName)
        {
            return new codDepartNameDTO { dptCode = pdptCode, dptName = pdptName, dptYear = 2024 };
        }

        private static string[] Codes(IEnumerable<codDepartNameDTO> pDataModels)
        {
            return pDataModels.Select(x => x.dptCode).ToArray();
        }

        #region -- jobs --

        [Fact]
        public void NewData_WritesEveryItem()
        {
            Assert.Equal(2, _Service.NewData(new List<codDepartNameDTO> { Dept("D01", "Sales"), Dept("D02", "Admin") }));
            Assert.Equal("Sales", Exec("SELECT dptName FROM codDepartName WHERE dptCode = 'D01'"));
            Assert.Equal("Admin", Exec("SELECT dptName FROM codDepartName WHERE dptCode = 'D02'"));
        }

        [Fact]
        public void EditData_UpdatesKeptCode_AddsNewCode_DropsOldCode()
        {
            Insert("D01", "Sales");
            // The second argument names the code being edited. D01 must get its new name and D02
            // must appear.
            Assert.Equal(2, _Service.EditData(new List<codDepartNameDTO> { Dept("D01", "Sales East"), Dept("D02", "Admin") }, "D01"));
            Assert.Equal("Sales East", Exec("SELECT dptName FROM codDepartName WHERE dptCode = 'D01'"));
            Assert.Equal(1, Count("dptCode = 'D02'"));

            // With key D02 and only D03 in the list, D02 must be removed while D01 stays and D03
            // is added.
            Assert.Equal(3, _Service.EditData(new List<codDepartNameDTO> { Dept("D03", "Stock") }, "D02"));
            Assert.Equal(0, Count("dptCode = 'D02'"));
            Assert.Equal(2, Count("dptCode IN ('D01', 'D03')"));
        }

        [Fact]
        public void SelectDataWithSearchByPage_FiltersOrdersPagesAndCounts()
        {
            Insert("D01", "Sales East");
            Insert("D02", "Sales West");
            Insert("D03", "Sales North");
            Insert("D04", "Admin");
            int tmpTotalCount;
            var tmpSearch = new Dictionary<string, string> { { "dptName", "sales" } };

            // "sales" matches three rows, so matching ignores case. Sorted by name these are East
            // D01, North D03, West D02. Page 1 with size 2 skips two rows, leaving only D02, which
            // shows pages count from 0.
            Assert.Equal(new[] { "D02" }, Codes(_Service.SelectDataWithSearchByPage(tmpSearch, "A.dptName ASC", 1, 2, out tmpTotalCount)));
            Assert.Equal(3, tmpTotalCount);
            // Without an order argument, the first page of the three matches must begin D03 then
            // D02.
            Assert.Equal(new[] { "D03", "D02" }, Codes(_Service.SelectDataWithSearchByPage(tmpSearch, 0, 2, out tmpTotalCount)));
        }

        [Fact]
        public void SelectAllData_ReturnsEveryRow()
        {
            Insert("D02", "Admin");
            Insert("D01", "Sales");
            // D02 is inserted first but D01 must come first, so the result is not returned in
            // insertion order.
            Assert.Equal(new[] { "D01", "D02" }, Codes(_Service.SelectAllData()));
        }

        [Fact]
        public void SelectDataByKeys_ReturnsThatRowOnly()
        {
            Insert("D01", "Sales");
            Insert("D02", "Admin");
            // Assert.Single fails unless exactly one item comes back, and returns that item.
            codDepartNameDTO tmpItem = Assert.Single(_Service.SelectDataByKeys("D02"));
            Assert.Equal("Admin", tmpItem.dptName);
        }

        [Fact]
        public void DeleteDataByKeys_DeletesThatRow()
        {
            Insert("D01", "Sales");
            Insert("D02", "Admin");
            // Calls through IcodDepartNameService so the interface mapping of DeleteDataByKeys is
            // what runs.
            IcodDepartNameService tmpService = _Service;
            Assert.Equal(1, tmpService.DeleteDataByKeys("D01"));
            Assert.Equal(0, Count("dptCode = 'D01'"));
            Assert.Equal(1, Count("dptCode = 'D02'"));
        }

        [Fact]
        public void getSystemNo_GivesLargestOfYearPlusOne()
        {
            // Year 2024 holds 3 and 7, giving 8. Year 2023 has no rows, giving 1. The 9 for 2025
            // is ignored because only the given year counts.
            Exec("INSERT INTO actWay (acwYear, acwNo) VALUES (2024, 3), (2024, 7), (2025, 9)");
            Assert.Equal(8, new codDepartNameTBase01().getSystemNo(2024, ConnectionTxt));
            Assert.Equal(1, new codDepartNameTBase01().getSystemNo(2023, ConnectionTxt));
        }

        #endregion -- jobs --

        #region -- rules --

        [Fact]
        public void NewData_EmptyCode_NamesTheRowAndWritesNothing()
        {
            // The error must name the second row, counting from 1. The whole table must stay
            // empty, so the valid first item is not kept.
            Exception tmpError = Assert.Throws<Exception>(() => _Service.NewData(new List<codDepartNameDTO> { Dept("D01", "Sales"), Dept("", "Admin") }));
            Assert.Contains("第 2 筆", tmpError.Message);
            Assert.Equal(0, Count("1 = 1"));
        }

        [Fact]
        public void NewData_FailedWrite_RollsBackTheCall()
        {
            Insert("D02", "Admin");
            // The existing D02 makes the second insert fail with SqlException. D01, written before
            // it, must then be absent, so the call's writes are undone together.
            Assert.Throws<SqlException>(() => _Service.NewData(new List<codDepartNameDTO> { Dept("D01", "Sales"), Dept("D02", "Admin") }));
            Assert.Equal(0, Count("dptCode = 'D01'"));
        }

        [Fact]
        public void EmptyCode_Throws()
        {
            // Both an empty string and null must be rejected with ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => _Service.EditData(new List<codDepartNameDTO>(), ""));
            Assert.Throws<ArgumentNullException>(() => _Service.SelectDataByKeys(""));
            Assert.Throws<ArgumentNullException>(() => _Service.DeleteDataByKeys(null));
        }

        [Fact]
        public void SelectDataWithSearchByPage_RefusesBadOrder_FindsQuotedValue()
        {
            Insert("D01", "O'Brien");
            int tmpTotalCount;
            // An order text carrying a semicolon and a second statement must be rejected with
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => _Service.SelectDataWithSearchByPage(null, "A.dptCode; DELETE FROM codDepartName", 0, 10, out tmpTotalCount));
            // A search value containing an apostrophe must still find its row.
            Assert.Single(_Service.SelectDataWithSearchByPage(new Dictionary<string, string> { { "dptName", "O'Brien" } }, 0, 10, out tmpTotalCount));
        }

        #endregion -- rules --
    }
}
