using Core.Services;



namespace codDepartNameT.Interface.Service
{
    public interface IcodDepartNameService
    {
        int DeleteDataByKeys(string pdptCode);
    }
}
