/*
 * Carries the same twenty properties, with identical names and types, as codDepartNameDTO; it is a
 * plain data holder whose values are only set and read through auto-properties.
 */
using System;

namespace codDepartNameT.Domain
{
    [Serializable]
    public class codDepartName
    {
        public string dptCode { get; set; }
        public string dptName { get; set; }
        public string dptLevel { get; set; }
        public string dptBgtFlag { get; set; }
        public string dptWorkFlag { get; set; }
        public string depCtrlAllFlag { get; set; }
        public string dptTeamFlag { get; set; }
        public string teaCode { get; set; }
        public string dptAliasNo { get; set; }
        public string dptAliasName { get; set; }
        /// <summary>
        /// Nullable dates such as dptCreateDate and dptStopDate let a missing date stay null
        /// instead of defaulting to DateTime.MinValue.
        /// </summary>
        public DateTime? dptCreateDate { get; set; }
        public string dptStopFlag { get; set; }
        public DateTime? dptStopDate { get; set; }
        public string ageAgentNo { get; set; }
        public int dptYear { get; set; }
        public int? dptChildCnt { get; set; }
        public string dptFax { get; set; }
        public int? dptOrderNo { get; set; }
        public string dptParentCode { get; set; }
        public string dptTel { get; set; }
    }
}
