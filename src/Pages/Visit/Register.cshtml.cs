/*
 * Registers a visitor from a form and queues follow-up work for the new person. GET and every
 * redisplay fill the contact-person dropdown from a comma-separated list stored in the Freifelder
 * row with index 2. A valid POST builds an Anmelden record with card printing switched on and the
 * configured fixed attendance group. Registrieren.Execute creates the person from it and returns
 * the person's external id. That id is used to queue jobs in the Jobs table and, when
 * "ExtDoorIDForRegisteredUsers" is set, to book the person at that door through Buchen; success
 * redirects, and errors show the form with a message.
 */
using System;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace SE_connectservice.Pages.Visit
{
    public class RegisterModel : PageModel
    {
        private readonly SE_connectservice.Models.alviniaContext _context;
        private readonly IConfiguration _iconfiguration;

        public RegisterModel(SE_connectservice.Models.alviniaContext ctx, IConfiguration cfg)
        {
            _context = ctx;
            _iconfiguration = cfg;
            Msg = string.Empty;
            // Every message this page shows is an error, so the warning style is set once here.
            MsgClass = "text-warning";
        }

        [BindProperty]
        public RegisterDto Data { get; set; }
        public SelectList AnsprechpartnerLst { get; set; }
        public string Msg { get; set; }
        public string MsgClass { get; set; }

        /// <summary>
        /// Passes only for a boolean true; false, null or a non-bool value fails, so an unticked
        /// checkbox blocks the form.
        /// </summary>
        public sealed class MustBeTrueAttribute : ValidationAttribute
        {
            public override bool IsValid(object value)
            {
                return value is bool b && b;
            }
        }

        public class RegisterDto
        {
            [Required(ErrorMessage = "Vorname ist ein Pflichtfeld.")]
            [Display(Name = "Vorname")]
            public string Vorname { get; set; }
            [Display(Name = "Nachname")]
            [Required(ErrorMessage = "Nachname ist ein Pflichtfeld.")]
            public string Nachname { get; set; }
            [MustBeTrue(ErrorMessage = "Die Sicherheitsbelehrungen müssen akzeptiert werden.")]
            [Display(Name = "Sicherheitsbelehrung")]
            public bool IsAceptedSecurity { get; set; }
            [Display(Name = "Firma")]
            public string Firma { get; set; }
            public string BookingTyp { get; set; }
            [Display(Name = "Ansprechpartner")]
            public string Ansprechpartner { get; set; }
        }

        /// <summary>
        /// Upserts a job keyed by table name, row id and job kind, so repeated calls never add a
        /// second row for the same key.
        /// </summary>
        private void AddJob(string tableName, long tableId, string jobArt)
        {
            var rec = _context.Jobs.Where(j => j.TableName == tableName
                                            && j.TableID == tableId
                                            && j.CJobArt == jobArt).FirstOrDefault();
            if (rec == null)
            {
                rec = new SE_connectservice.Models.Jobs
                {
                    TableName = tableName,
                    TableID = tableId,
                    CJobArt = jobArt
                };
            }
            // Resetting the done flag marks an existing job to run again; Update handles both a
            // new and a found record, and each call saves at once.
            rec.BErledigt = false;
            _context.Jobs.Update(rec);
            _context.SaveChanges();
        }

        private void SetRegisterJobs(SE_connectservice.Models.Anmelden aDt, string extId)
        {
            // Looks up the person that registration just created, by the external id it returned.
            var pers = _context.Person.Where(d => d.CExtUserId == extId).FirstOrDefault();
            // OnPost always sets bPrintCard, so a card print job is queued; the mail job depends
            // on bSendMail on the record.
            if (aDt.bPrintCard) AddJob("Person", pers.Id, "Person_Card_Print");
            if (aDt.bSendMail) AddJob("Person", pers.Id, "Person_Mail_NewUser");
        }

        public void Freifeld2AuswahlDropDownList(object selectedAuswahl = null)
        {
            var dataQuery = from b in _context.Freifelder
                            where b.iIndex == 2
                            select b.cAuswahl;
            // For example, "A,B,C" gives the options A, B and C, while no row or a null value
            // gives an empty list; the parts are not trimmed.
            var auswahl = (dataQuery.FirstOrDefault()?.Split(',') ?? Array.Empty<string>()).ToList();
            AnsprechpartnerLst = new SelectList(auswahl, selectedAuswahl);
        }

        public IActionResult OnGet()
        {
            Freifeld2AuswahlDropDownList(null);
            return Page();
        }

        public IActionResult OnPost()
        {
            if (ModelState.IsValid)
            {
                SE_connectservice.Models.Anmelden record;
                record = new SE_connectservice.Models.Anmelden();
                record.cFrei1 = Data.Firma;
                record.cFrei2 = Data.Ansprechpartner;
                record.cNachname = Data.Nachname;
                record.cVorname = Data.Vorname;
                record.bPrintCard = true;
                // A missing or non-numeric setting stores group 0 on the record.
                if (!int.TryParse(_iconfiguration["FixedAnwesenheitsgruppenID"], out int tempFixedAnwesenheitGruppen))
                {
                    tempFixedAnwesenheitGruppen = 0;
                }
                record.iAnwesenheitGrpID = tempFixedAnwesenheitGruppen;

                var registrieren = new SE_connectservice.Classes.Registrieren(_context, _iconfiguration);
                // On failure err holds the reason, and no jobs or booking follow.
                if (!registrieren.Execute(out string err, out string extId, record))
                {
                    Msg = "<b>Fehler!</b> " + err;
                    Freifeld2AuswahlDropDownList(selectedAuswahl: null);
                    return Page();
                }
                // Jobs are queued before the door booking, so a booking failure below still leaves
                // the registered person and its jobs in place.
                SetRegisterJobs(record, extId);
                var extIdF = _iconfiguration["ExtDoorIDForRegisteredUsers"];
                // A setting equal to the empty string skips the automatic door booking.
                if (extIdF != string.Empty)
                {
                    var buchenF = new SE_connectservice.Classes.Buchen(_context);
                    if (!buchenF.Execute(out string errB, extId, extIdF))
                    {
                        // The door booking error is shown, even though registration has already
                        // succeeded.
                        Msg = "<b>Fehler!</b> " + errB;
                        Freifeld2AuswahlDropDownList(selectedAuswahl: null);
                        return Page();
                    }
                }
                return RedirectToPage("./REDIRECT_OnSuccess");
            }
            //** Es ist ein Fehler aufgetreten. Das Formular erneut anzeigen.
            Freifeld2AuswahlDropDownList(selectedAuswahl: null);
            return Page();
        }
    }
}
