/*
 * Holds three string values, each null until assigned, with no logic.
 */
namespace SE_connectservice.Models
{
    public class PersonAuthCode
    {
        public string cId { get; set; }
        public string cExtUserId { get; set; }
        public string cAuthCode { get; set; }
    }
}
