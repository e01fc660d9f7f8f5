/*
 * Holds one record as plain settable properties with no logic of its own, so each value keeps its
 * type's default until a caller assigns it: strings and Foto start as null, numbers at zero, bools
 * at false and the nullable types at null.
 */
using System;

namespace SE_connectservice.Models
{
    public class Person
    {
        public int Id { get; set; }
        public string CRomCode { get; set; }
        public string CName { get; set; }
        public string CName2 { get; set; }
        public string CStr { get; set; }
        public string CPlz { get; set; }
        public string COrt { get; set; }
        public string CTel { get; set; }
        public string CMobil { get; set; }
        public string CEmail { get; set; }
        public int ParentId { get; set; }
        /// <summary>
        /// Foto holds a reference to a byte array, so copying a Person property by property shares
        /// the same array rather than duplicating its bytes.
        /// </summary>
        public byte[] Foto { get; set; }
        public string CExtUserId { get; set; }
        /// <summary>
        /// IStatus and ICurrentKeyStatus are short, so they hold only -32768 to 32767, unlike the
        /// int fields.
        /// </summary>
        public short IStatus { get; set; }
        public string CGeschlecht { get; set; }
        public string CBemerkung { get; set; }
        /// <summary>
        /// DGeburtstag is nullable, so an unset value reads as null, whereas the non-nullable
        /// DZutrittVon and DZutrittBis read as DateTime.MinValue when unset.
        /// </summary>
        public DateTime? DGeburtstag { get; set; }
        public int? PersonenTypId { get; set; }
        public DateTime DZutrittVon { get; set; }
        public DateTime DZutrittBis { get; set; }
        public int AnwesenheitGruppeId { get; set; }
        public bool BDauerOeffnung { get; set; }
        public bool BZutrittBis { get; set; }
        public int IErneuerung { get; set; }
        public int IErneuerungTyp { get; set; }
        public short ICurrentKeyStatus { get; set; }
        public bool BErneuerung { get; set; }
        public bool BCurrentKeyExists { get; set; }
        public DateTime? DShipUpdate { get; set; }
        public string CUpdateGuid { get; set; }
        public bool BBanned { get; set; }
        public bool BPresence { get; set; }
        public string CReportFile { get; set; }
        /// <summary>
        /// CFrei1 through CFrei16 are sixteen separate string properties with no shared collection,
        /// so code that handles all of them must name each one.
        /// </summary>
        public string CFrei1 { get; set; }
        public string CFrei2 { get; set; }
        public string CFrei3 { get; set; }
        public string CFrei4 { get; set; }
        public string CFrei5 { get; set; }
        public string CFrei6 { get; set; }
        public string CFrei7 { get; set; }
        public string CFrei8 { get; set; }
        public string CFrei9 { get; set; }
        public string CFrei10 { get; set; }
        public string CFrei11 { get; set; }
        public string CFrei12 { get; set; }
        public string CFrei13 { get; set; }
        public string CFrei14 { get; set; }
        public string CFrei15 { get; set; }
        public string CFrei16 { get; set; }
        public string CNr { get; set; }
        /// <summary>
        /// BAktiv is the only nullable bool here, so it has three states (null, true, false), and
        /// code testing it must handle null.
        /// </summary>
        public bool? BAktiv { get; set; }
        public bool BZef { get; set; }
        public bool BPrinted { get; set; }
        public string CTitel { get; set; }
        public bool BUsePunktekonto { get; set; }
    }
}
