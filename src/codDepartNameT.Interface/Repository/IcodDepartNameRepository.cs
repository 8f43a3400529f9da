/*
 * Declares the data operations on codDepartName rows. Reads work either by example or by
 * caller-supplied SELECT, WHERE and ORDER fragments, and writes are batch insert, update and
 * delete that each return an int.
 */
using System.Collections.Generic;
using codDepartNameT.Domain;

namespace codDepartNameT.Interface.Repository
{
    public interface IcodDepartNameRepository
    {
        IEnumerable<codDepartName> SelectData(codDepartName pDataModel);
        IEnumerable<codDepartName> SelectAnyData(string pSELECT, string pWHERE, string pORDER);
        int InsertData(IEnumerable<codDepartName> pDataModels);
        int UpdateData(IEnumerable<codDepartName> pDataModels);
        int DeleteData(IEnumerable<codDepartName> pDataModels);
        /// <summary>
        /// A single-row delete overload beside the batch version.
        /// </summary>
        int DeleteData(codDepartName pDataModel);
    }
}
