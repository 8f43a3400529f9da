/*
 * Declares one operation that takes a single string key and returns an int.
 */
namespace codDepartNameT.Interface.Service
{
    public interface IcodDepartNameService
    {
        int DeleteDataByKeys(string pdptCode);
    }
}
