/*
 * Answers a GET lookup by external user code with a text reply made of tag-like fragments. Get
 * looks up the Person by CExtUserId and returns "<Result>-1</Result>" when there is none.
 * Otherwise it joins a check result from GetCheckNo with a validity description from
 * GetGueltigkeiten, then logs the code. GetGueltigkeiten also reads the first vPresence row for
 * the same user id to report presence.
 */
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
            // Starts as valid, and any single failing condition below switches it to "0".
            string rCheckNo = "1";

            // wenn inaktiv oder unwiderruflich gesperrt oder abwesend dann Fehler
            if ((p.BAktiv == false) || (p.BBanned == true) || (p.BPresence == false) ||
                (p.DZutrittVon > DateTime.Now) || ((p.BZutrittBis == true) && (p.DZutrittBis < DateTime.Now)))
            {
                // Denied when inactive, banned, absent, not yet allowed, or past an end date; the
                // end date only counts when BZutrittBis is true.
                rCheckNo = "0";
            }
            // For a valid person this gives "<CheckRes>1</CheckRes>".
            return "<CheckRes>" + rCheckNo + "</CheckRes>";
        }
        private string GetGueltigkeiten(Person p)
        {
            // Ends each section of the reply: the name, each free field, the presence part and the
            // dates.
            string trenner = "</MNr>";
            string anwesend;
            string frei2 = string.Empty;

            // Free fields appear only when not empty, and Frei2 is written before Frei1.
            if (p.CFrei2 != string.Empty) {
                frei2 = "<Frei2>" + p.CFrei2 + "</Frei2>" + trenner;
            }
            string frei1 = string.Empty;
            if (p.CFrei1 != string.Empty) {
                frei1 = "<Frei1>" + p.CFrei1 + "</Frei1>" + trenner;
            }
            // Each status marker is a lone opening tag and appears only in its failing state, so
            // an active, unbanned, present person gets none.
            string nichtAktiv = (p.BAktiv == true) ? string.Empty : "<nonactive>";
            string gesperrt = (p.BBanned == true) ? "<Banned>" : string.Empty;
            string nichtAnwesend = (p.BPresence == true) ? string.Empty : "<nonpresent>";

            // IAnwesend selects the text by position, so 2 gives "<extern>".
            string[] anwesendTexte = new string[] { "<unbekannt>", "<intern>", "<extern>", "<Besucher>", "<Referent>", "<Fremdfirma>" };

            // Used when there is no presence row or it has no timestamp.
            anwesend = "<Anwesend>N" + trenner;
            var presence = _ctx.vPresence.Where(v => v.CExtUserId == p.CExtUserId)
                        .FirstOrDefault();
            if (presence != null)
            {
                if (presence.DZeitpunkt != null)
                {
                    // The array entry takes the place of "<Anwesend>", so IAnwesend 1 gives
                    // "<intern></Anwesend><Seit>…</Seit></MNr>".
                    anwesend = anwesendTexte[presence.IAnwesend] + "</Anwesend><Seit>" + presence.DZeitpunkt.ToString() + "</Seit>" + trenner;
                }
            }

            // Each date keeps the first ten characters of its string form.
            string res = p.CName + " " + p.CName2 + trenner + frei2 + frei1 + trenner + nichtAktiv + gesperrt + nichtAnwesend + anwesend
                       + "<Gültig von>" + p.DZutrittVon.Date.ToString().Substring(0, 10) + "</Gültig von><Gültig bis>" + p.DZutrittBis.Date.ToString().Substring(0, 10) + trenner;

            return res;
        }

        [HttpGet]
        public ActionResult<string> Get([FromQuery] QueryParametersX parameters = null)
        {
            string Rueckgabe = string.Empty;
            // -------------------      Code enthalten?      -------------------------
            var Person = _ctx.Person.Where(p => p.CExtUserId == parameters.cCode)
                              .FirstOrDefault();

            // An unknown code returns at once and is not logged.
            if (Person == null)
            {
                Rueckgabe = "<Result>-1</Result>";
                return Rueckgabe;
            }
            // The check result always comes before the validity text.
            Rueckgabe = GetCheckNo(Person) + GetGueltigkeiten(Person);

            _logger.LogInformation("Checken :" + Person.CExtUserId);
            return Rueckgabe;
        }
    }
}
