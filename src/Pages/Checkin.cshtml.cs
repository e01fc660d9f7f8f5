/*
 * Handles a scan-based check-in page. A GET fills the group dropdown and the booking type. A POST
 * resolves the scanned value to a person, works out the effective booking option and a door, may
 * check and debit a points account, and then hands the booking to Buchen.Execute. The POST is a
 * chain of steps guarded by errOccured: the first failure sets Msg and every later step is
 * skipped. The finally block always clears the card field and rebuilds the dropdown so the form
 * renders again. Configuration keys switch on a minimum seconds gap, a general door lookup,
 * full-name display and a redirect to the scanner.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

using SE_connectservice.Models;
using SE_connectservice.Classes;
using SE_connectservice.Controllers;

namespace SE_connectservice.Pages
{
    public class CheckinModel : PageModel
    {
        private readonly Models.alviniaContext _context;
        private readonly IConfiguration _configuration;
        private readonly ILogger<RegController> _logger;
        /// <summary>
        /// Minimum gap read from PunktekontoMinDistanceSeconds when the page is built. It stays 0
        /// when the key is missing or not an integer, and 0 turns off the recency check in OnPost.
        /// </summary>
        private int _punktekontoMinDistanceSeconds;

        public CheckinModel(Models.alviniaContext ctx, IConfiguration cfg, ILogger<RegController> logger)
        {
            _context = ctx;
            _configuration = cfg;
            _logger = logger;
            Msg = string.Empty;
            _punktekontoMinDistanceSeconds = 0;
            if (int.TryParse(_configuration["PunktekontoMinDistanceSeconds"], out int pi))
            {
                _punktekontoMinDistanceSeconds = pi;
            }
        }

        private int PunktekontoDistanceInSeconds()
        {
            return _punktekontoMinDistanceSeconds;
        }

        /// <summary>
        /// Bound from the posted form; OnPost reads Karte, BookingTyp and AnwesenheitGruppe_id from
        /// it.
        /// </summary>
        [BindProperty]
        public CheckinDto Data { get; set; }

        public SelectList AnwesenheitGruppen { get; set; }
        public string BookingTyp { get; set; }
        public string RouteAgId { get; set; }
        public bool ShowHome { get; set; }
        /// <summary>
        /// Because Msg is TempData, it survives the redirect to the Scanner page after a successful
        /// booking.
        /// </summary>
        [TempData]
        public string Msg { get; set; }
        public string MsgClass { get; set; }

        /// <summary>
        /// Builds the group list ordered by CBez and decides the preselected entry. If the table
        /// holds exactly one group, that group replaces the argument. Otherwise, when
        /// DefaultAnwesenheitsGruppe is set, it is matched against Id as text and replaces the
        /// argument with that Id, or with null when nothing matches. Only these two cases overwrite
        /// RouteAgId. Example: groups 2 and 3 with default "3" gives selection 3 and RouteAgId "3".
        /// </summary>
        public void PopulateAnwesenheitGruppenDropDownList(object selectedAnwesenheitsGruppe = null)
        {
            string defAgbez = _configuration["DefaultAnwesenheitsGruppe"];

            var anwesGrpQuery = from aw in _context.AnwesenheitGruppe
                                orderby aw.CBez
                                select aw;

            if (anwesGrpQuery.Count() == 1)
            {
                //nur eine Ag in der Tabelle, nehm ich gleich...
                selectedAnwesenheitsGruppe = anwesGrpQuery.Select(aw => aw.Id).FirstOrDefault();
                RouteAgId = selectedAnwesenheitsGruppe.ToString(); //wird an URL angehängt beim Buchen
            }
            else if (!string.IsNullOrEmpty(defAgbez)) {
                //richtige ag mit Bezeichnung suchen und wenn vorhanden hier einstellen...
                selectedAnwesenheitsGruppe = _context.AnwesenheitGruppe.Where(aw => aw.Id.ToString() == defAgbez).Select(aw => (int?)aw.Id).FirstOrDefault();
                if (selectedAnwesenheitsGruppe != null) RouteAgId = defAgbez; //wird an URL angehängt beim Buchen
            }

            // AsNoTracking keeps the listed rows out of the context's change tracking, since they
            // are only displayed.
            AnwesenheitGruppen = new SelectList(anwesGrpQuery.AsNoTracking(), "Id", "CBez", selectedAnwesenheitsGruppe);
        }

        public void PopulateBookingTyp(string selectedBookingTyp = "")
        {
            BookingTyp = selectedBookingTyp;
        }

        public IActionResult OnGet(string bookingTyp = "", string ag = "", bool showHome = true)
        {
            Msg = string.Empty;

            RouteAgId = ag;
            ShowHome = showHome;
            // A missing or non-numeric ag gives 0, which matches no group unless one has Id 0.
            int.TryParse(ag, out int agi);

            PopulateAnwesenheitGruppenDropDownList(agi);
            PopulateBookingTyp(bookingTyp);

            return Page();
        }

        public async Task<IActionResult> OnPost(string ag = "", bool showHome = true, string bookingTyp = "")
        {
            try
            {
                // With invalid input nothing is booked, and the finally block still resets the
                // form.
                if (ModelState.IsValid)
                {
                    //Booking ausführen.
                    //Bei Fehler wird entsprechende Meldung im Msg hinterlegt. 
                    SE_connectservice.Classes.Buchen bc = new SE_connectservice.Classes.Buchen(_context);

                    //Anwesenheitsgruppe steht in URL-Parameter 'ag'
                    //BookingTyp kommt aus dem POST-Unterbau
                    string CExtDoorId = string.Empty;
                    string RealBookingOption = string.Empty;
                    string BookingText = string.Empty;
                    bool errOccured = false;

                    //Person mit Code finden:
                    SE_connectservice.Models.Person p = await _context.Person.Where(p => (p.CExtUserId == Data.Karte) || (p.CNr == Data.Karte) || (p.CRomCode == Data.Karte)).FirstOrDefaultAsync();
                    if (p == null)
                    {
                        //Online-Code?
                        SE_connectservice.Models.PersonAuthCode pc = await _context.PersonAuthCode.Where(pc => pc.cAuthCode == Data.Karte).FirstOrDefaultAsync();
                        if (pc != null)
                        {
                            p = await _context.Person.Where(p => p.CExtUserId == pc.cExtUserId).FirstOrDefaultAsync();
                        }
                        if (p == null)
                        {
                            errOccured = true;
                            Msg = "CheckIn von " + Data.Karte + " fehlgeschlagen";
                        }
                    }

                    AghasDoor door = null;
                    if (!errOccured)
                    {
                        //Person auto-entry oder -exit:
                        RealBookingOption = SwitchBuchungsart(p.CExtUserId, Data.BookingTyp);
                        BookingText = RealBookingOption == "SE" ? "automatisch" : "manuell";   //SE: AutoEntry oder AutoExit

                        if(PunktekontoDistanceInSeconds() > 0)
                        {
                            if (!(RePunktekontoValid(p.CExtUserId, PunktekontoDistanceInSeconds())))
                            {
                                //nicht erlaubt, Meldung geben...
                                _logger.LogInformation("Punktekontobuchung zu zeitnah");
                                errOccured = true;
                                Msg = string.Format("Trotz Punktekonto-Buchung zeitnah('{0}' Sekunden), aktuelle, alte Buchung wird entsprechend gültig genutzt.", PunktekontoDistanceInSeconds());
                                MsgClass = "SE-Moni";
                                // This early return still runs the finally block, so the form is
                                // reset the same way as on other outcomes.
                                return Page();
                            }
                        }

                        bool isGenAuth;
                        // A missing or unparsable GeneralDoorAuth leaves isGenAuth false.
                        bool.TryParse(_configuration["GeneralDoorAuth"], out isGenAuth);
                        // With general door auth, the door is looked up first in the person's own
                        // group. Otherwise, or when that finds none, it comes from the group
                        // chosen in the form. Both lookups require CZeftyp to equal the effective
                        // option.
                        if (isGenAuth)
                        {
                            door = await _context.AghasDoor
                                .Where(w => (w.AnwesenheitGruppeId == p.AnwesenheitGruppeId) && (w.CZeftyp == RealBookingOption)).FirstOrDefaultAsync();
                        }
                        if (door == null) {
                            door = await _context.AghasDoor
                                .Where(w => (w.AnwesenheitGruppeId == Data.AnwesenheitGruppe_id) && (w.CZeftyp == RealBookingOption)).FirstOrDefaultAsync();
                        }
                        if(door == null)
                        {
                            errOccured = true;
                            Msg = "Konnte keine Door-Zuordnung herrauslesen.";
                        }
                        else
                        {
                            CExtDoorId = door.CExtDoorId;
                        }
                    }

                    bool buchePk = false;
                    if (!errOccured)
                    {
                        // A point is due only for "SE" bookings of persons flagged
                        // BUsePunktekonto, and only when the door's group is flagged as well.
                        if (RealBookingOption == "SE" && p.BUsePunktekonto == true)
                        {
                            //Personenbezogen, ist buchungspflichtig:
                            var gruppe = await _context.AnwesenheitGruppe.Where(w => w.Id == door.AnwesenheitGruppeId).FirstOrDefaultAsync();
                            if (gruppe.BUsePunktekonto)
                            {
                                buchePk = true;
                                //eine direkte Bu heute?
                                var pk = _context.Punktekonto.Where(w => (w.CExtUserId == p.CExtUserId) && (w.IPunkte < 0)).OrderByDescending(o => o.DZeitpunkt).FirstOrDefault();
                                if (pk != null)
                                {
                                    if (pk.DZeitpunkt.Date == DateTime.Today)
                                    {
                                        //heute schon gebucht, ja entfällt! 
                                        buchePk = false;
                                    }
                                }
                            }
                        }
                    }

                    if (!errOccured && buchePk)
                    {
                        //Bei Buchungspflicht muss das Punktekonto gedeckt sein
                        if (_context.Punktekonto.Where(w => w.CExtUserId == p.CExtUserId).Select(w => w.IPunkte).Sum() < 1)
                        {
                            errOccured = true;
                            Msg = "Buchung zurückgewiesen. Bitte laden Sie Ihr Punktekonto auf!";
                        }
                    }

                    if (!errOccured)
                    {
                        string msg;
                        // A false result counts as failure, and the message from Execute is shown
                        // as is.
                        errOccured = !(bc.Execute(out msg, p.CExtUserId, CExtDoorId));
                        if (errOccured)
                        {
                            Msg = msg;
                        }
                        else
                        {
                            if (buchePk)
                            {
                                //keine Rückmeldung bzw Anzeige in der Bu2.0, wen PK-Führung stattfindet...
                                BuchePk(p.CExtUserId, door.AnwesenheitGruppeId);
                            }
                        }
                    }

                    if (!errOccured)
                    {
                        if (DisplayFullname())
                        {
                            Msg = "Zugang " + BookingText + " erfolgt, " + p.CName + ", " + p.CName2 + "! Ampel beachten!";
                        }
                        else
                        {
                            Msg = "Zugang " + BookingText + " erfolgt, danke. Ampel beachten!";
                        }
                        MsgClass = "SE-Ok";
                        if (GotoScanner())
                        {
                            // The finally block still runs before this redirect result is
                            // returned.
                            return RedirectToPage("Scanner", new { ag = ag });
                        }
                    }
                    else
                    {
                        MsgClass = "SE-Moni";
                    }
                }
            }
            finally
            {
                // The finally block restores the route values on every path. ModelState.Clear is
                // needed because Razor tag helpers prefer posted ModelState values, so without it
                // the old card value would show again.
                RouteAgId = ag;
                ShowHome = showHome;
                //void für das Feld 'Karte'
                Data.Karte = string.Empty;
                //Re-Render des Formulars:
                ModelState.Clear();
                //Aufruf, damit die Dropdown nach dem Buchen wieder stimmt, ansonsten immer Gruppe #1
                PopulateAnwesenheitGruppenDropDownList(Data.AnwesenheitGruppe_id);
                PopulateBookingTyp(Data.BookingTyp);
            }
            return Page();
        }

        /// <summary>
        /// Writes one entry of -1 points, timestamped now, whose remark names the door's group, and
        /// saves it at once, separately from the booking.
        /// </summary>
        private void BuchePk(string exuid, int anwesenheitGruppeId)
        {
            AnwesenheitGruppe ag = _context.AnwesenheitGruppe.Where(ag => ag.Id == anwesenheitGruppeId).FirstOrDefault();
            //Punktekonto für die PP 'exuid' mit dem Wert '-1'
            //Kommentar ist der Name der 'ag'
            Punktekonto pk = new Punktekonto();
            pk.DZeitpunkt = DateTime.Now;
            pk.CExtUserId = exuid;
            pk.IPunkte = -1;
            pk.CBemerkung = "Autom. Buchung aufgrund Gruppe '" + ag.CBez + "'";
            _context.Punktekonto.Add(pk);
            _context.SaveChanges();
        }

        /// <summary>
        /// Empty input yields "SE", and any value other than "K" is passed through unchanged. For
        /// "K", the user's newest Zutrittsmeldung by highest Id decides: none, or a last entry of
        /// "K", yields "SE"; otherwise "K" stays. Example: last "G" then a "K" request gives "K";
        /// last "K" then a "K" request gives "SE".
        /// </summary>
        private string SwitchBuchungsart(string exuid, string bookingTyp)
        {
            //Abfrage, ob das angefragte Buchen überhaupt Sinn macht:
            //z.Bsp. T-Code scannen bei der letzten Buchung wurde nicht ausgecheckt.
            //'T' wäre aktuell dann richtig, wg des Flows aber gar keine Aussage, als wenn die Buchung gar nicht erfolgt...
            //optionen:
            //K: kommt
            //G: geht
            //nach T bzw O wird nicht direkt gefragt.
            //T (tor/auto) sowie O Online wird nur delivered vom Tor. das weiß der Consumer.
            if (string.IsNullOrEmpty(bookingTyp))
            {
                return "SE";
            }
            if (bookingTyp != "K")
            {
                return bookingTyp;
            }

            Zutrittsmeldung z = _context.Zutrittsmeldung.OrderByDescending(o => o.Id).Where(w => w.CExtUserId == exuid).FirstOrDefault();
            if ((z == null) || (z.CZeftyp == "K"))
            {
                return "SE";
            }
            return "K";
        }

        /// <summary>
        /// Returns false when the user's first vPresence row has a DZeitpunkt within the last
        /// sekunden seconds, and true otherwise or when sekunden is not positive. Example: with
        /// sekunden 60, an entry at 10:00:30 checked at 10:01:00 is 30 seconds old and gives false.
        /// </summary>
        private bool RePunktekontoValid(string exuid, int sekunden)
        {
            if (sekunden > 0)
            {
                //wurde schon was gebucht in der letzten 
                vPresence vp = _context.vPresence.Where(w => w.CExtUserId == exuid).FirstOrDefault();
                if(vp != null)
                {
                    if(vp.DZeitpunkt > DateTime.Now.AddSeconds(sekunden * -1) ) 
                    //Wer jetzt denkt(e), die Grenze in die Database zu packen, sieht, dass das aber auch ungemütlich ist...
                    {
                        return false;
                    }
                }
                return true;
            }
            return true;
        }

        /// <summary>
        /// Defaults to false when ReturnToScannerAfterSuccess is missing or not a boolean.
        /// </summary>
        private bool GotoScanner()
        {
            var did = false;
            bool.TryParse(_configuration["ReturnToScannerAfterSuccess"], out did);
            return did;
        }

        /// <summary>
        /// Defaults to false when DisplayFullname is missing or not a boolean, so the short success
        /// text is shown.
        /// </summary>
        private bool DisplayFullname()
        {
            var i = false;
            bool.TryParse(_configuration["DisplayFullname"], out i);
            return i;
        }

        public class CheckinDto
        {
            /// <summary>
            /// The pattern admits exactly one character out of K, G and T.
            /// </summary>
            [Required]
            [RegularExpression(@"^[KGT]{1}$", ErrorMessage = "Booking-Typ not allowed.")]
            [Display(Name = "Booking-Typ")]
            public string BookingTyp { get; set; }

            /// <summary>
            /// Not required; when it is not posted it stays 0 and feeds the form-group door lookup
            /// with that value.
            /// </summary>
            [Display(Name = "Anwesenheits-Gruppe")]
            public int AnwesenheitGruppe_id { get; set; }

            [Display(Name = "Ausweis / Barcode scannen")]
            [Required]
            public string Karte { get; set; }
        }
    }
}
