/*
 * Holds string identifiers, a flag and two dates as plain settable properties with no logic.
 */
using System;

namespace SE_connectservice.Models
{
    public class PersonGruppe
    {
        public string Cid { get; set; }
        public string CExtGroupId { get; set; }
        public string CExtUserId { get; set; }
        public string PermissionCid { get; set; }
        public bool BUsePeriod { get; set; }
        /// <summary>
        /// Unset dates read as DateTime.MinValue, since they are not nullable.
        /// </summary>
        public DateTime DPeriodStartDate { get; set; }
        public DateTime DPeriodEndDate { get; set; }
    }
}
