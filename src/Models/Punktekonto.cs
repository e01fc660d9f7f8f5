/*
 * Holds one record of an int Id, a time, a string, an int IPunkte and CBemerkung as plain
 * properties.
 */
using System;

namespace SE_connectservice.Models
{
    public class Punktekonto
    {
        public int Id { get; set; }
        public DateTime DZeitpunkt { get; set; }
        public string CExtUserId { get; set; }
        public int IPunkte { get; set; }
        public string CBemerkung { get; set; }
    }
}
