/*
 * Holds string identifiers, a short value, a flag and two dates as plain settable properties with
 * no logic.
 */
using System;

namespace SE_connectservice.Models
{
    public class PersonDoor
    {
        public string Cid { get; set; }
        public string CExtDoorId { get; set; }
        public string CExtUserId { get; set; }
        public short ITimeZoneTableId { get; set; }
        public string PermissionCid { get; set; }
        public bool BUsePeriod { get; set; }
        /// <summary>
        /// These dates are not nullable, so unset ones read as DateTime.MinValue.
        /// </summary>
        public DateTime DPeriodStartDate { get; set; }
        public DateTime DPeriodEndDate { get; set; }
    }
}
