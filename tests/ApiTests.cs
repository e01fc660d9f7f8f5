/*
 * Exercises the HTTP API end to end through the host that AppFixture shares: /api/check, /api/reg
 * and /api/values. Each test creates its own rows with Uid-based names and codes, so tests can
 * share one database without colliding and can find their rows again by unique values. Responses
 * are compared as raw strings, and the database is then read through a fresh context to see what
 * the request stored. Settings such as ValidDays or doublepreventionseconds are set per client,
 * which starts a separate host with those values.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Xunit;

namespace SE_connectservice.Tests
{
    [Collection("App")]
    public class ApiTests
    {
        /// <summary>
        /// This is the single fixture instance of the "App" collection, so every test class in the
        /// collection uses the same host and database, and xUnit does not run them in parallel.
        /// </summary>
        private readonly AppFixture app;

        public ApiTests(AppFixture app)
        {
            this.app = app;
        }

        [Fact]
        public async Task Check_ValidPersonGivesOneWithName()
        {
            var p = app.Person();
            string res = await app.Client().GetStringAsync("/api/check?cCode=" + p.CExtUserId);
            // StartsWith is used because the body goes on after the name; the name part is the
            // person's CName, a space, and the fixture's fixed last name "Nach".
            Assert.StartsWith("<CheckRes>1</CheckRes>" + p.CName + " Nach", res);
        }

        [Fact]
        public async Task Check_BannedExpiredOrUnknownCodeIsRefused()
        {
            var client = app.Client();
            var banned = app.Person(p => p.BBanned = true);
            // Expiry needs both the BZutrittBis flag and a past DZutrittBis; the fixture's default
            // end date is tomorrow and the flag is off.
            var expired = app.Person(p => { p.BZutrittBis = true; p.DZutrittBis = DateTime.Today.AddDays(-1); });
            Assert.StartsWith("<CheckRes>0</CheckRes>", await client.GetStringAsync("/api/check?cCode=" + banned.CExtUserId));
            Assert.StartsWith("<CheckRes>0</CheckRes>", await client.GetStringAsync("/api/check?cCode=" + expired.CExtUserId));
            // An unknown code gets a different body from a refused person: an exact
            // "<Result>-1</Result>" rather than a CheckRes of 0.
            Assert.Equal("<Result>-1</Result>", await client.GetStringAsync("/api/check?cCode=" + AppFixture.Uid()));
        }

        [Fact]
        public async Task Reg_StoresPersonWithJobsAndUpdatesItOnRepeat()
        {
            var client = app.Client();
            var body = new { cVorname = "Vor" + AppFixture.Uid(), cNachname = "Nach", cFrei1 = "Firma", cFrei2 = "A", bPrintCard = true, bSendMail = true };
            var res = await client.PostAsJsonAsync("/api/reg", body);
            Assert.Equal("<Result>0</Result>", await res.Content.ReadAsStringAsync());
            // The repeat changes only cFrei2, and its response is not checked; the assertions
            // below expect the same row to be updated rather than a second one added.
            await client.PostAsJsonAsync("/api/reg", body with { cFrei2 = "B" });

            using var db = app.Db();
            var p = Assert.Single(db.Person.Where(x => x.CName == body.cVorname));
            // The server generates the external user id; 32 characters is also the length of a
            // Guid in "N" format.
            Assert.Equal(32, p.CExtUserId.Length);
            Assert.Equal("B", p.CFrei2);
            // Jobs are linked by TableName "Person" and the person's Id, and sorting makes the
            // comparison independent of insert order; exactly two entries after two posts means
            // the repeat added no duplicate jobs.
            var jobs = db.Jobs.Where(j => j.TableName == "Person" && j.TableID == p.Id).Select(j => j.CJobArt).OrderBy(j => j).ToList();
            Assert.Equal(new[] { "Drucken", "Mailen" }, jobs);
        }

        [Fact]
        public async Task Reg_EmptyNachnameIsRefused()
        {
            string vorname = "Vor" + AppFixture.Uid();
            var res = await app.Client().PostAsJsonAsync("/api/reg", new { cVorname = vorname, cNachname = "" });
            Assert.Equal(HttpStatusCode.BadRequest, res.StatusCode);
            using var db = app.Db();
            Assert.False(db.Person.Any(x => x.CName == vorname));
        }

        [Fact]
        public async Task Reg_AutoEingechecktBooksNewPersonValidForValidDays()
        {
            // The door's external id is what the SEReader:AutoEingecheckt setting below names.
            string door = app.Door(app.Group().Id, "fz-typ-II");
            string vorname = "Vor" + AppFixture.Uid();
            var res = await app.Client(("ValidDays", "3"), ("SEReader:AutoEingecheckt", door))
                .PostAsJsonAsync("/api/reg", new { cVorname = vorname, cNachname = "Nach" });
            Assert.Equal("<Result>0</Result>", await res.Content.ReadAsStringAsync());

            using var db = app.Db();
            var p = db.Person.Single(x => x.CName == vorname);
            Assert.True(p.BZutrittBis);
            // With ValidDays 3, a registration made on day D gets access until D+3 at midnight,
            // because only the date is compared.
            Assert.Equal(DateTime.Today.AddDays(3), p.DZutrittBis);
            var z = Assert.Single(app.Meldungen(p.CExtUserId));
            Assert.Equal(("CLEARED_TO_OPEN", door), (z.CStatus, z.CExtDoorId));
        }

        [Fact]
        public async Task Values_KnownReaderBooksPerson()
        {
            string reader = "R" + AppFixture.Uid();
            // The door id is the reader id followed by the cZefTyp, the same pair that the request
            // below sends as GeraeteID and cZefTyp.
            app.Door(app.Group().Id, "fz-typ-II", reader + "fz-typ-II");
            var p = app.Person();
            string res = await app.Client().GetStringAsync($"/api/values?table=t&cCode={p.CExtUserId}&GeraeteID={reader}&cZefTyp=fz-typ-II&checksum=AB");
            // The ABdata on success is "E" followed directly by the person's CName.
            Assert.Equal($"<Shift><Name>AuthSucc</Name><ABdata>E{p.CName}</ABdata></Shift>", res);
            var z = Assert.Single(app.Meldungen(p.CExtUserId));
            // The stored message is expected to have IOperation 17 together with CLEARED_TO_OPEN.
            Assert.Equal(("CLEARED_TO_OPEN", 17), (z.CStatus, z.IOperation));
        }

        [Fact]
        public async Task Values_UnknownReaderIsAddedToDoorAndFails()
        {
            string reader = "R" + AppFixture.Uid();
            var p = app.Person();
            string res = await app.Client().GetStringAsync($"/api/values?table=t&cCode={p.CExtUserId}&GeraeteID={reader}&cZefTyp=fz-typ-II&checksum=AB");
            Assert.Equal("<Shift><Name>AuthFail</Name><ABdata>Fehler Aktion im Reader nicht angelegt!</ABdata></Shift>", res);
            using var db = app.Db();
            // An unknown reader creates a Door row, not an AghasDoor row, marked BManuell, while
            // the booking itself fails and stores no message.
            Assert.True(db.Door.Single(d => d.CExtDoorId == reader + "fz-typ-II").BManuell);
            Assert.Empty(app.Meldungen(p.CExtUserId));
        }

        [Fact]
        public async Task Values_SecondEntryInsideDoublePreventionIsRefused()
        {
            string reader = "R" + AppFixture.Uid();
            app.Door(app.Group().Id, "fz-typ-II", reader + "fz-typ-II");
            var p = app.Person();
            // With a 60-second window, the second identical request is refused, and only the first
            // one stores a message.
            var client = app.Client(("doublepreventionseconds", "60"));
            string url = $"/api/values?table=t&cCode={p.CExtUserId}&GeraeteID={reader}&cZefTyp=fz-typ-II&checksum=AB";
            Assert.Contains("AuthSucc", await client.GetStringAsync(url));
            Assert.Contains("Benutzer ist bereits anwesend", await client.GetStringAsync(url));
            Assert.Single(app.Meldungen(p.CExtUserId));
        }
    }
}
