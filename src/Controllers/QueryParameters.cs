/*
 * Holds the query-string parameters the controllers bind. Both constructors set every string to
 * empty, so an unsupplied field reads as empty instead of null. QueryParametersX carries only the
 * code that CheckController looks up.
 */
using System;

namespace SE_connectservice.Controllers
{
    public class QueryParameters
    {
        public QueryParameters() {
            table = string.Empty;
            cCode = string.Empty;
            GeraeteID = string.Empty;
            cZefTyp = string.Empty;
            checksum = string.Empty;
        }
        public string table { get; set; }
        public string cCode { get; set; }
        public string GeraeteID { get; set; }
        public string cZefTyp { get; set; }
        public string checksum { get; set; }
    }
    public class QueryParametersX
    {
        public QueryParametersX()
        {
            cCode = String.Empty;
        }
        public string cCode { get; set; }
    }
}
