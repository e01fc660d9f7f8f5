/*
 * Starts the program in-process with src/ as its working directory and content root, and seeds the
 * Freifelder row with index 2 that the register page uses for contact choices. The helpers insert
 * groups, doors and persons with Uid-based unique values, each through its own short-lived
 * context, and read back the stored access messages. Client can layer extra configuration over the
 * app's own, which builds a separate host for that client. PostForm reproduces a browser's form
 * post, including the antiforgery token.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using SE_connectservice.Models;
using Xunit;

namespace SE_connectservice.Tests
{
    /// <summary>
    /// Hosts the program on the database that .ci/run prepares. The program reads connect.ini from
    /// the parent of its working directory, so the tests run it from src/ as README starts it.
    /// </summary>
    public class AppFixture
    {
        public WebApplicationFactory<Program> Factory { get; }

        public AppFixture()
        {
            // This goes four levels up from the test output folder and then into src.
            string src = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../src"));
            // This changes the current directory for the whole test process, and it must happen
            // before the host starts reading its configuration.
            Directory.SetCurrentDirectory(src);
            Factory = new WebApplicationFactory<Program>().WithWebHostBuilder(b => b.UseContentRoot(src));
            using var db = Db();
            // The row is seeded only when absent, so repeated runs on the same database add no
            // duplicates; PageTests posts "Herr Berg" as one of these choices.
            if (!db.Freifelder.Any(f => f.iIndex == 2))
            {
                db.Freifelder.Add(new Freifelder { iIndex = 2, cBez = "Ansprechpartner", bAktiv = true, cAuswahl = "Frau Abel,Herr Berg" });
                db.SaveChanges();
            }
        }

        /// <summary>
        /// Each call gives a new context from a new scope, so tracked entities are never shared
        /// between helpers and the test's own reads.
        /// </summary>
        public alviniaContext Db() => Factory.Services.CreateScope().ServiceProvider.GetRequiredService<alviniaContext>();

        /// <summary>
        /// With settings, WithWebHostBuilder creates another factory whose in-memory values are
        /// added last, so they override earlier sources for the same keys; each such call starts
        /// its own host.
        /// </summary>
        public HttpClient Client(params (string Key, string Value)[] settings) => settings.Length == 0 ? Factory.CreateClient() :
            Factory.WithWebHostBuilder(b => b.ConfigureAppConfiguration((_, c) =>
                c.AddInMemoryCollection(settings.ToDictionary(s => s.Key, s => s.Value)))).CreateClient();

        public static string Uid() => Guid.NewGuid().ToString("N");

        /// <summary>
        /// The change callback runs before the insert, so its values are stored, and SaveChanges
        /// fills in Id for the returned group.
        /// </summary>
        public AnwesenheitGruppe Group(Action<AnwesenheitGruppe> change = null)
        {
            var g = new AnwesenheitGruppe { CBez = "G" + Uid() };
            change?.Invoke(g);
            using var db = Db();
            db.AnwesenheitGruppe.Add(g);
            db.SaveChanges();
            return g;
        }

        public string Door(int group, string zeftyp, string extDoorId = null)
        {
            extDoorId ??= "D" + Uid();
            using var db = Db();
            db.AghasDoor.Add(new AghasDoor { Cid = Uid(), AnwesenheitGruppeId = group, CExtDoorId = extDoorId, CZeftyp = zeftyp });
            db.SaveChanges();
            return extDoorId;
        }

        public Person Person(Action<Person> change = null)
        {
            // By default a person is active and present, with a start date of yesterday and an end
            // date of tomorrow; the BZutrittBis flag stays off.
            var p = new Person
            {
                CExtUserId = Uid(), CName = "Vor" + Uid(), CName2 = "Nach", BAktiv = true, BPresence = true,
                DZutrittVon = DateTime.Today.AddDays(-1), DZutrittBis = DateTime.Today.AddDays(1)
            };
            change?.Invoke(p);
            using var db = Db();
            db.Person.Add(p);
            db.SaveChanges();
            return p;
        }

        public List<Zutrittsmeldung> Meldungen(string extUserId)
        {
            using var db = Db();
            return db.Zutrittsmeldung.Where(z => z.CExtUserId == extUserId).ToList();
        }

        /// <summary>
        /// Opens the page as a browser would and posts its form with the page's antiforgery token.
        /// </summary>
        public static async Task<HttpResponseMessage> PostForm(HttpClient client, string url, Dictionary<string, string> fields)
        {
            string page = await client.GetStringAsync(url);
            // The token is taken from the page's hidden input; if no match is found,
            // Groups[1].Value is an empty string and the post still goes out. This writes into the
            // caller's dictionary.
            fields["__RequestVerificationToken"] = Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
            return await client.PostAsync(url, new FormUrlEncodedContent(fields));
        }
    }

    /// <summary>
    /// Binding the fixture to the "App" collection makes xUnit create one AppFixture for all
    /// classes marked [Collection("App")].
    /// </summary>
    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }
}
