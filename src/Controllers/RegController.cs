/*
 * Accepts a registration as a JSON body and checks its model state. It then registers the person
 * through Registrieren with the configured presence group, queues print and mail jobs, and may
 * check the person in through Buchen. Each failure returns a text message that is also logged as a
 * warning, and success returns "<Result>0</Result>". RunJobs must run after Execute, because it
 * finds the new Person by first name, last name and Frei1 and stores it in the Person property
 * that the final log line reads.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using SE_connectservice.Classes;
using SE_connectservice.Models;
using VaFunc;

namespace SE_connectservice.Controllers
{
    [ApiController]
    [Route("api/[controller]")]
    public class RegController : Controller
    {
        private readonly alviniaContext _ctx;
        private readonly IConfiguration _cfg;
        private readonly ILogger _logger;
        private Person Person { get; set; }

        public RegController(alviniaContext ctx, IConfiguration cfg, ILogger<RegController> logger)
        {
            _ctx = ctx;
            _cfg = cfg;
            _logger = logger;
        }

        /// <summary>
        /// Reuses a job with the same table, id and kind or creates one, so a repeated registration
        /// resets the old job instead of adding a duplicate.
        /// </summary>
        private void addJob(string TableName, long TableID, string CJobArt)
        {
            var job = _ctx.Jobs.Where(p => (p.TableName == TableName) && (p.TableID == TableID) && (p.CJobArt == CJobArt))
                                    .FirstOrDefault();
            if (job == null)
            {
                job = new Jobs
                {
                    TableName = TableName,
                    TableID = TableID,
                    CJobArt = CJobArt
                };
            }
            // Whether found or new, the job is marked not done and committed straight away.
            job.BErledigt = false;
            _ctx.Jobs.Update(job);
            _ctx.SaveChanges();
        }
        private void RunJobs(Models.Anmelden neuerDS)
        {
            Person = _ctx.Person
                .Where(p => (p.CName == neuerDS.cVorname) && (p.CName2 == neuerDS.cNachname) && (p.CFrei1 == neuerDS.cFrei1))
                .FirstOrDefault();

            // Each flag queues its own job kind against the person's Id.
            if (neuerDS.bPrintCard)
            {
                addJob("Person", Person.Id, "Drucken");
            }
            if (neuerDS.bSendMail)
            {
                addJob("Person", Person.Id, "Mailen");
            }
        }
        [HttpPost]
        public ActionResult<string> Post([FromBody]Models.Anmelden neuerDS)
        {
            string Rueckgabe = string.Empty;
            // -------------------      gültige Daten?      -------------------------
            if (!ModelState.IsValid)
            {
                // Puts every validation message after the prefix, one per line.
                Rueckgabe = "Anmeldung  nicht akzeptiert: " + string.Join("\n", ModelState.Values.SelectMany(m => m.Errors).Select(e => e.ErrorMessage));
                _logger.LogWarning(Rueckgabe);
                return Rueckgabe;
            }

            // -------------------      eintragen und ggf. sofort buchen     ----------
            var registrieren = new SE_connectservice.Classes.Registrieren(_ctx, _cfg);
            int iAnwesenheitsgruppenID;

            // ------ falls nötig Anwesenheitsgruppen-ID holen
            iAnwesenheitsgruppenID = 0;
            // A missing or non-numeric setting leaves the group at 0.
            if (!int.TryParse(_cfg["SEReader:AnwesenheitsgruppenID"], out iAnwesenheitsgruppenID))
            { 
                iAnwesenheitsgruppenID = 0; 
            }
            // The group reaches Registrieren through the request object.
            neuerDS.iAnwesenheitGrpID = iAnwesenheitsgruppenID;



            string cErrMsg, newExtUserId;

            // On failure Execute fills cErrMsg. On success it gives the new external user id that
            // the check-in below uses.
            if (!registrieren.Execute(out cErrMsg, out newExtUserId, neuerDS))
            {
                Rueckgabe = "<ErrNo>" + cErrMsg;
                _logger.LogWarning(Rueckgabe);
                return Rueckgabe;
            }

            RunJobs(neuerDS);

            // -------------------      ggf. gleich einchecken      -------------------
            var cAutoEingecheckt = _cfg["SEReader:AutoEingecheckt"];
            if (cAutoEingecheckt != string.Empty)
            {
                var bu = new Buchen(_ctx);
                string errmsg;
                if (!bu.Execute(out errmsg, newExtUserId, cAutoEingecheckt))
                {
                    Rueckgabe = "Anmeldung nicht akzeptiert: " + errmsg;
                    _logger.LogWarning(Rueckgabe);
                    return Rueckgabe;
                }
            }

            // Person was filled by RunJobs.
            _logger.LogInformation("Herzlich Willkommen:" + Person.CExtUserId);
            return "<Result>0</Result>";
        }
    }
}
