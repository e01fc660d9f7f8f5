/*
 * Books a visitor through an external door interface, using a scanned card barcode. GET fills the
 * attendance group dropdown and passes a booking type to the view; the dropdown is limited to one
 * group when the "FixedAnwesenheitsgruppenID" setting holds a positive number. POST looks up the
 * person by barcode, then picks the door record that matches the chosen group and booking type,
 * and hands both external ids to Buchen.Execute. Success stores a message in TempData and
 * redirects to Index. Any failure clears the barcode and the model state and shows the form again
 * with the same group and type.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace SE_connectservice.Pages.Visit
{
    public class BookingModel : PageModel
    {
        private readonly SE_connectservice.Models.alviniaContext _context;
        private readonly IConfiguration _iconfiguration;
        public BookingModel(SE_connectservice.Models.alviniaContext ctx, IConfiguration cfg)
        {
            _context = ctx;
            _iconfiguration = cfg;
            Msg = string.Empty;
        }

        [BindProperty]
        public BookingDto Data { get; set; }
        public SelectList AnwesenheitGruppen { get; set; }
        public int FixedAnwesenheitGruppenId { get; set; }
        public string BookingTyp { get; set; }
        [TempData]
        public string Msg { get; set; }
        public string MsgClass { get; set; }

        public void PopulateAnwesenheitGruppenDropDownList(object selectedAnwesenheitsGruppe = null)
        {
            var query = from d in _context.AnwesenheitGruppe
                        select d;
            // A missing or non-numeric setting becomes 0, which means no restriction.
            if (!int.TryParse(_iconfiguration["FixedAnwesenheitsgruppenID"], out int tempFixedAnwesenheitGruppen))
            {
                tempFixedAnwesenheitGruppen = 0;
            }
            // For example, a setting of 3 keeps only the group with Id 3 and exposes 3 to the view
            // as the fixed group.
            if (tempFixedAnwesenheitGruppen > 0)
            {
                query = query.Where(d => d.Id == tempFixedAnwesenheitGruppen);
                FixedAnwesenheitGruppenId = tempFixedAnwesenheitGruppen;
            }
            // Count runs a separate database query, and the groups are sorted by CBez only when
            // more than one remains.
            if (query.Count() > 1)
            {
                query = query.OrderBy(d => d.CBez);
            }
            // Options use Id as the value and CBez as the text, and the passed value preselects a
            // group.
            AnwesenheitGruppen = new SelectList(query.AsNoTracking(),
                "Id", "CBez", selectedAnwesenheitsGruppe);
        }

        public void PopulateBookingTyp(string selectedBookingTyp = "")
        {
            BookingTyp = selectedBookingTyp;
        }

        public class BookingDto
        {
            /// <summary>
            /// The pattern accepts exactly one character, K or G.
            /// </summary>
            [Required]
            [RegularExpression("^[KG]{1}$", ErrorMessage = "Booking-Typ not allowed.")]
            [Display(Name = "Booking-Typ")]
            public string BookingTyp { get; set; }

            /// <summary>
            /// Not required, so a missing value binds as 0.
            /// </summary>
            [Display(Name = "Anwesenheits-Gruppe")]
            public int AnwesenheitGruppe_id { get; set; }

            [Required]
            [Display(Name = "Ausweis-Barcode")]
            public string Karte { get; set; }
        }

        /// <summary>
        /// The booking type comes from the query string and is only handed on to the view here.
        /// </summary>
        public IActionResult OnGet(string bookingTyp = "")
        {
            Msg = string.Empty;
            PopulateAnwesenheitGruppenDropDownList(null);
            PopulateBookingTyp(bookingTyp);
            return Page();
        }

        public async Task<IActionResult> OnPost()
        {
            if (ModelState.IsValid)
            {
                SE_connectservice.Classes.Buchen buchen;
                buchen = new SE_connectservice.Classes.Buchen(_context);
                string extDoorId = string.Empty;
                var error = false;
                // Matches the barcode against the person's external user id and takes the first
                // match.
                var person = await _context.Person.Where(b => b.CExtUserId == Data.Karte).FirstOrDefaultAsync();

                if (person == null)
                {
                    error = true;
                    Msg = "Error: Person mit Barcode=" + Data.Karte + " nicht gefunden!";
                }

                if (!error)
                {
                    // Booking type G looks for a door of type "G", while K uses a door of type
                    // "Standard".
                    string extTyp = "Standard";
                    if (Data.BookingTyp == "G")
                    {
                        extTyp = "G";
                    }
                    // The door must belong to the chosen attendance group, and its external door
                    // id is what Buchen receives.
                    var rec = await _context.AghasDoor.Where(d => d.AnwesenheitGruppeId == Data.AnwesenheitGruppe_id && d.CZeftyp == extTyp).FirstOrDefaultAsync();
                    if (rec == null)
                    {
                        error = true;
                        Msg = "Error: keine externe Tür-Schnitstelle gefunden!";
                    }
                    else
                    {
                        extDoorId = rec.CExtDoorId;
                    }
                }
                if (!error)
                {
                    // person cannot be null here, because a missing person has already set error;
                    // Execute returns false and fills err on failure.
                    error = !buchen.Execute(out string err, person.CExtUserId, extDoorId);
                    if (error == true)
                    {
                        Msg = err;
                    }
                }
                if (!error)
                {
                    // Msg is TempData, so this text survives the redirect to Index.
                    Msg = person.CName + " " + person.CName2 + @" erfolgreich gebucht.";
                    MsgClass = "text-success";
                    return RedirectToPage("./Index");
                }
                MsgClass = "text-warning";
                buchen = null;
                extDoorId = null;
                person = null;
            }
            // Es ist ein Fehler aufgetreten. Das Formular erneut anzeigen.
            Data.Karte = string.Empty;
            // Clearing the model state makes the form show the emptied barcode instead of the
            // posted value, and it also drops the validation messages.
            ModelState.Clear();
            // Reselects the posted group and type, so the user only has to scan again.
            PopulateAnwesenheitGruppenDropDownList(Data.AnwesenheitGruppe_id);
            PopulateBookingTyp(Data.BookingTyp);
            return Page();
        }
    }
}
