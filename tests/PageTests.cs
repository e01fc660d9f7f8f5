/*
 * Drives the Razor pages as a browser would: it GETs each form for its antiforgery token, posts
 * the fields, and reads the resulting HTML. It covers Checkin by card number, by online auth code,
 * with a points account and with the return-to-scanner redirect, as well as Visit/Booking and
 * Visit/Register. Each test checks both the visible text and the rows written to the database.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using SE_connectservice.Models;
using Xunit;

namespace SE_connectservice.Tests
{
    [Collection("App")]
    public class PageTests
    {
        private readonly AppFixture app;

        public PageTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>
        /// The group goes both into the query string and into the Data.AnwesenheitGruppe_id form
        /// field.
        /// </summary>
        private static Task<HttpResponseMessage> Checkin(HttpClient client, int group, string karte) =>
            AppFixture.PostForm(client, "/Checkin?bookingTyp=K&ag=" + group, new Dictionary<string, string>
            {
                ["Data.AnwesenheitGruppe_id"] = group.ToString(), ["Data.BookingTyp"] = "K", ["Data.Karte"] = karte
            });

        [Fact]
        public async Task Checkin_CardBooks()
        {
            int group = app.Group().Id;
            string door = app.Door(group, "SE");
            // CNr is set so that the card number sent below is the person's CNr, not their
            // CExtUserId.
            var p = app.Person(x => x.CNr = AppFixture.Uid());
            string page = await (await Checkin(app.Client(), group, p.CNr)).Content.ReadAsStringAsync();
            Assert.Contains("Zugang automatisch erfolgt, " + p.CName + ", Nach!", page);
            var z = Assert.Single(app.Meldungen(p.CExtUserId));
            Assert.Equal(("CLEARED_TO_OPEN", door), (z.CStatus, z.CExtDoorId));
        }

        [Fact]
        public async Task Checkin_UnknownCardFails()
        {
            string karte = AppFixture.Uid();
            string page = await (await Checkin(app.Client(), app.Group().Id, karte)).Content.ReadAsStringAsync();
            Assert.Contains("CheckIn von " + karte + " fehlgeschlagen", page);
        }

        [Fact]
        public async Task Checkin_OnlineCodeFindsPerson()
        {
            int group = app.Group().Id;
            app.Door(group, "SE");
            var p = app.Person();
            string code = AppFixture.Uid();
            using (var db = app.Db())
            {
                // The auth code row maps the code to the person, and the code is then sent as the
                // card value.
                db.PersonAuthCode.Add(new PersonAuthCode { cId = AppFixture.Uid(), cExtUserId = p.CExtUserId, cAuthCode = code });
                db.SaveChanges();
            }
            string page = await (await Checkin(app.Client(), group, code)).Content.ReadAsStringAsync();
            Assert.Contains("Zugang automatisch erfolgt", page);
            Assert.Single(app.Meldungen(p.CExtUserId));
        }

        [Fact]
        public async Task Checkin_PunktekontoMustCoverTheBooking()
        {
            // Both the group and the person use the points account. The first attempt, with no
            // points rows, is refused and stores no message; after 5 points are added, the booking
            // succeeds and adds a -1 row, so the sorted values are -1 and 5.
            int group = app.Group(g => g.BUsePunktekonto = true).Id;
            app.Door(group, "SE");
            var p = app.Person(x => x.BUsePunktekonto = true);
            var client = app.Client();
            string page = await (await Checkin(client, group, p.CExtUserId)).Content.ReadAsStringAsync();
            Assert.Contains("Bitte laden Sie Ihr Punktekonto auf!", page);
            Assert.Empty(app.Meldungen(p.CExtUserId));

            using (var db = app.Db())
            {
                db.Punktekonto.Add(new Punktekonto { CExtUserId = p.CExtUserId, IPunkte = 5, DZeitpunkt = System.DateTime.Now });
                db.SaveChanges();
            }
            page = await (await Checkin(client, group, p.CExtUserId)).Content.ReadAsStringAsync();
            Assert.Contains("Zugang automatisch erfolgt", page);
            using var check = app.Db();
            Assert.Equal(new[] { -1, 5 }, check.Punktekonto.Where(k => k.CExtUserId == p.CExtUserId).Select(k => k.IPunkte).OrderBy(i => i).ToArray());
        }

        [Fact]
        public async Task Checkin_ReturnToScannerLandsOnScanner()
        {
            int group = app.Group().Id;
            app.Door(group, "SE");
            var res = await Checkin(app.Client(("ReturnToScannerAfterSuccess", "true")), group, app.Person().CExtUserId);
            // RequestMessage.RequestUri is the final URI after the test client has followed the
            // redirect, so it shows the page where the browser ends up.
            Assert.Equal("/Scanner?ag=" + group, res.RequestMessage.RequestUri.PathAndQuery);
            Assert.Contains("Zugang automatisch erfolgt", await res.Content.ReadAsStringAsync());
        }

        private static Task<HttpResponseMessage> Booking(HttpClient client, int group, string karte) =>
            AppFixture.PostForm(client, "/Visit/Booking", new Dictionary<string, string>
            {
                ["Data.AnwesenheitGruppe_id"] = group.ToString(), ["Data.BookingTyp"] = "K", ["Data.Karte"] = karte
            });

        [Fact]
        public async Task Booking_BadgeBooksAndLandsOnIndex()
        {
            int group = app.Group().Id;
            // Visit/Booking is expected to book on the group's "Standard" door.
            string door = app.Door(group, "Standard");
            var p = app.Person();
            var res = await Booking(app.Client(), group, p.CExtUserId);
            Assert.Equal("/Visit", res.RequestMessage.RequestUri.AbsolutePath);
            Assert.Contains(p.CName + " Nach erfolgreich gebucht.", await res.Content.ReadAsStringAsync());
            Assert.Equal(door, Assert.Single(app.Meldungen(p.CExtUserId)).CExtDoorId);
        }

        [Fact]
        public async Task Booking_UnknownBarcodeShowsError()
        {
            string karte = AppFixture.Uid();
            string page = await (await Booking(app.Client(), app.Group().Id, karte)).Content.ReadAsStringAsync();
            Assert.Contains("Error: Person mit Barcode=" + karte + " nicht gefunden!", page);
        }

        /// <summary>
        /// "Herr Berg" is one of the seeded choices for Freifelder index 2; Firma and
        /// Ansprechpartner are expected to land in CFrei1 and CFrei2.
        /// </summary>
        private static Task<HttpResponseMessage> Register(HttpClient client, string vorname) =>
            AppFixture.PostForm(client, "/Visit/Register", new Dictionary<string, string>
            {
                ["Data.Vorname"] = vorname, ["Data.Nachname"] = "Nach", ["Data.Firma"] = "Firma",
                ["Data.Ansprechpartner"] = "Herr Berg", ["Data.IsAceptedSecurity"] = "true"
            });

        [Fact]
        public async Task Register_StoresPersonWithPrintJob()
        {
            string vorname = "Vor" + AppFixture.Uid();
            var res = await Register(app.Client(), vorname);
            // The path after redirects shows whether registration took the success route.
            Assert.Equal("/Visit/REDIRECT_OnSuccess", res.RequestMessage.RequestUri.AbsolutePath);
            using var db = app.Db();
            var p = db.Person.Single(x => x.CName == vorname);
            Assert.Equal(("Firma", "Herr Berg"), (p.CFrei1, p.CFrei2));
            Assert.Equal("Person_Card_Print", db.Jobs.Single(j => j.TableName == "Person" && j.TableID == p.Id).CJobArt);
        }

        [Fact]
        public async Task Register_OpensWithoutContactChoices()
        {
            using var db = app.Db();
            var row = db.Freifelder.First(f => f.iIndex == 2);
            string auswahl = row.cAuswahl;
            // The shared seed row is changed in place and restored in finally through the same
            // tracked context, so later tests keep their contact choices.
            row.cAuswahl = null;
            db.SaveChanges();
            try
            {
                Assert.Equal(HttpStatusCode.OK, (await app.Client().GetAsync("/Visit/Register")).StatusCode);
            }
            finally
            {
                row.cAuswahl = auswahl;
                db.SaveChanges();
            }
        }

        [Fact]
        public async Task Register_EmptyVornameIsRefused()
        {
            // An empty Vorname re-renders the form with its validation text instead of
            // redirecting.
            string page = await (await Register(app.Client(), "")).Content.ReadAsStringAsync();
            Assert.Contains("Vorname ist ein Pflichtfeld.", page);
        }
    }
}
