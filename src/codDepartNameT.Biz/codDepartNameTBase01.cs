/*
 * Passes a year and connection text to a new codDepartNameT01 and returns its getSystemNo result
 * unchanged.
 */
using codDepartNameT.DAT;

namespace codDepartNameT.Biz
{
    public class codDepartNameTBase01
    {
        #region "系統"
        public int getSystemNo(int tmpDefault_Year,string tmpConnectionTxt)
        {
            // A new instance per call, so nothing persists between calls.
            codDepartNameT01 tmpcodDepartNameT01 = new codDepartNameT01();
            return tmpcodDepartNameT01.getSystemNo(tmpDefault_Year, tmpConnectionTxt);
        }
        #endregion
    }
}
