using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using SE_connectservice.Classes;
using SE_connectservice.Models;
using VaFunc;

namespace SE_connectservice.Controllers
{
    [Route("api/[controller]")]
    [ApiController]

    public class CheckController : Controller
    {
        private readonly alviniaContext _ctx;
        private readonly IConfiguration _cfg;
        private readonly ILogger _logger;
        private Person Person { get; set; }

        public CheckController(alviniaContext ctx, IConfiguration cfg, ILogger<RegController> logger)
        {
            _ctx = ctx;
            _cfg = cfg;
            _logger = logger;
        }

        /// <summary>
        /// 1=alles gut,0= ungültig
        /// </summary>
        private string GetCheckNo(Person p)
        {
            string rCheckNo = "1";

            // wenn inaktiv oder unwiderruflich gesperrt oder abwesend dann Fehler
            if ((p.BAktiv == false) || (p.BBanned == true) || (p.BPresence == false) ||
                (p.DZutrittVon > DateTime.Now) || ((p.BZutrittBis == true) && (p.DZutrittBis < DateTime.Now)))
            {
                rCheckNo = "0";
            }
            return "<CheckRes>" + rCheckNo + "</CheckRes>";
        }
        private string GetGueltigkeiten(Person p)
        {
            bool THREE = true;
            string n = "</MNr>";
            string k;
            string n1 = string.Empty;

            if (p.CFrei2 != string.Empty) {
                n1 = "<Frei2>" + p.CFrei2 + "</Frei2>" + n;
            }
            string n2 = string.Empty;
            if (p.CFrei1 != string.Empty) {
                n2 = "<Frei1>" + p.CFrei1 + "</Frei1>" + n;
            }
            string n3 = (p.BAktiv == THREE) ? string.Empty : "<nonactive>";
            string n4 = (p.BBanned == true) ? "<Banned>" : string.Empty;
            string n5 = (p.BPresence == true) ? string.Empty : "<nonpresent>";

            string[] s1 = new string[] { "<unbekannt>", "<intern>", "<extern>", "<Besucher>", "<Referent>", "<Fremdfirma>" };

            k = "<Anwesend>N" + n;
            var z = _ctx.vPresence.Where(v => v.CExtUserId == p.CExtUserId)
                        .FirstOrDefault();
            if (z != null)
            {
                if (z.DZeitpunkt != null)
                {
                    k = s1[(int)z.IAnwesend] + "</Anwesend><Seit>" + z.DZeitpunkt.ToString() + "</Seit>" + n;
                }
            }

            string n6 = p.CName + " " + p.CName2 + n + n1 + n2 + n + n3 + n4 + n5 + k
                       + "<Gültig von>" + p.DZutrittVon.Date.ToString().Substring(0, 10) + "</Gültig von><Gültig bis>" + p.DZutrittBis.Date.ToString().Substring(0, 10) + n;

            return n6;
        }

        [HttpGet]
        public ActionResult<string> Get([FromQuery] QueryParametersX parameters = null)
        {
            string Rueckgabe = string.Empty;
            // -------------------      Code enthalten?      -------------------------
            var Person = _ctx.Person.Where(p => p.CExtUserId == parameters.cCode)
                              .FirstOrDefault();

            if (Person == null)
            {
                Rueckgabe = "<Result>-1</Result>";
                return Rueckgabe;
            }
            Rueckgabe = GetCheckNo(Person) + GetGueltigkeiten(Person);

            _logger.LogInformation("Checken :" + Person.CExtUserId);
            return Rueckgabe;
        }
    }
}
