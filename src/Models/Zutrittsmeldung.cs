/*
 * Holds one record as plain settable properties with no logic; its Id is a long, so it reaches
 * beyond the int range used by the other models' Ids.
 */
using System;

namespace SE_connectservice.Models
{
    public class Zutrittsmeldung
    {
        public long Id { get; set; }
        public string CExtUserId { get; set; }
        public int IOperation { get; set; }
        /// <summary>
        /// DZeitpunkt is nullable here, unlike in Punktekonto, so code reading it must handle null.
        /// </summary>
        public DateTime? DZeitpunkt { get; set; }
        public string CStatus { get; set; }
        public string CExtDoorId { get; set; }
        public bool BIsExit { get; set; }
        public bool BManuell { get; set; }
        /// <summary>
        /// This is an int despite its B prefix, so zero is its unset value.
        /// </summary>
        public int BenutzerIdManuell { get; set; }
        public bool BMailGesendet { get; set; }
        public bool BSmsgesendet { get; set; }
        public string CBemerkung { get; set; }
        public string CZeftyp { get; set; }
        public short IZefstatus { get; set; }
        public int IEventId { get; set; }
        public bool BStatistik { get; set; }
    }
}
