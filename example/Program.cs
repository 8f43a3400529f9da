/*
 * Runs each codDepartNameService operation once against a database reached through the SqlClient
 * provider, printing every result to the console. It first registers the provider factory and the
 * AutoMapper profile. It then builds the service over a repository given the connection string and
 * provider name. Next it inserts two codDepartNameDTO rows, edits D02, runs a paged search, lists
 * all rows, fetches D02, deletes D01 and lists again. Finally it calls
 * codDepartNameTBase01.getSystemNo, which bypasses the service and takes the connection string
 * directly.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using AutoMapper;
using codDepartNameT.Biz;
using codDepartNameT.Domain.DTOs;
using codDepartNameT.Interface.AutoMapperProfile;
using codDepartNameT.Repository;
using codDepartNameT.Service;

namespace codDepartNameT.Example
{
    /// <summary>
    /// 範例：註冊資料提供者與 AutoMapper 設定後，執行每個作業一次
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            // The first command-line argument, if any, replaces the built-in local connection
            // string.
            string tmpConnectionTxt = args.Length > 0 ? args[0] : "Data Source=127.0.0.1,14330;User ID=sa;Password=sa;Encrypt=false";
            // The invariant name registered here is the same one handed to the repository below,
            // so registration has to come first.
            DbProviderFactories.RegisterFactory("System.Data.SqlClient", SqlClientFactory.Instance);
            // Configures the static AutoMapper instance once, before any service call that maps
            // DTOs.
            Mapper.Initialize(cfg => cfg.AddProfile<codDepartNameProfile>());
            codDepartNameService tmpService = new codDepartNameService(new codDepartNameRepository(tmpConnectionTxt, "System.Data.SqlClient"));

            Console.WriteLine("NewData: " + tmpService.NewData(new List<codDepartNameDTO>
            {
                new codDepartNameDTO { dptCode = "D01", dptName = "總務部", dptYear = 2024, dptCreateDate = new DateTime(2024, 1, 2) },
                new codDepartNameDTO { dptCode = "D02", dptName = "會計部", dptYear = 2024, dptOrderNo = 2 }
            }));
            // Edits the D02 row inserted above: the list carries the new values, and the last
            // argument names the key of the row to change.
            Console.WriteLine("EditData: " + tmpService.EditData(new List<codDepartNameDTO>
            {
                new codDepartNameDTO { dptCode = "D02", dptName = "會計二部", dptYear = 2024, dptOrderNo = 3 }
            }, "D02"));

            int tmpTotalCount;
            // Filters on dptName with a one-character value, passing 0 and 1 as the paging
            // arguments; the out parameter receives the total count of matches, which is printed
            // separately.
            Print("SelectDataWithSearchByPage", tmpService.SelectDataWithSearchByPage(new Dictionary<string, string> { { "dptName", "部" } }, 0, 1, out tmpTotalCount));
            Console.WriteLine("  total count: " + tmpTotalCount);
            Print("SelectAllData", tmpService.SelectAllData());
            Print("SelectDataByKeys(D02)", tmpService.SelectDataByKeys("D02"));
            // Listing again after the delete shows whether D01 is gone.
            Console.WriteLine("DeleteDataByKeys(D01): " + tmpService.DeleteDataByKeys("D01"));
            Print("SelectAllData", tmpService.SelectAllData());

            Console.WriteLine("getSystemNo(2024): " + new codDepartNameTBase01().getSystemNo(2024, tmpConnectionTxt));
        }

        /// <summary>
        /// Prints a title line, then one indented line per DTO.
        /// </summary>
        private static void Print(string pTitle, IEnumerable<codDepartNameDTO> pDataModels)
        {
            Console.WriteLine(pTitle + ":");
            foreach (codDepartNameDTO item in pDataModels)
            {
                Console.WriteLine("  " + item.dptCode + " " + item.dptName + " " + item.dptYear + " " + item.dptCreateDate + " " + item.dptOrderNo);
            }
        }
    }
}
