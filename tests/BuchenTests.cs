/*
 * Calls Buchen.Execute directly on a fresh context, bypassing HTTP, and checks which outcomes
 * write a Zutrittsmeldung row. Severe errors return false with a text and store nothing, while
 * refused persons return ACCESS_DENIED and store exactly one row. Success returns true with an
 * empty result.
 */
using System;
using SE_connectservice.Classes;
using SE_connectservice.Models;
using Xunit;

namespace SE_connectservice.Tests
{
    [Collection("App")]
    public class BuchenTests
    {
        private readonly AppFixture app;

        public BuchenTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>
        /// Each call uses a new context that is disposed afterwards; the result is the boolean that
        /// Execute returns together with its out text.
        /// </summary>
        private (bool Ok, string Res) Buche(string extUserId, string extDoorId)
        {
            using var db = app.Db();
            bool ok = new Buchen(db).Execute(out string res, extUserId, extDoorId);
            return (ok, res);
        }

        [Fact]
        public void SevereErrorsStoreNoMessage()
        {
            // With IMaxAnwesende 1 on a CAPACITY door, the first booking fills the group and the
            // second one hits the limit.
            var grp = app.Group(g => g.IMaxAnwesende = 1);
            string door = app.Door(grp.Id, "CAPACITY");
            // An empty card number is refused before any lookup.
            Assert.Equal((false, "Keine Kartennummer angegeben"), Buche("", door));
            string unknown = AppFixture.Uid();
            Assert.Equal((false, "User wurde nicht gefunden"), Buche(unknown, door));
            Assert.Empty(app.Meldungen(unknown));

            Assert.Equal((true, ""), Buche(app.Person().CExtUserId, door));
            var second = app.Person();
            Assert.Equal((false, "Maximale Anzahl anwesender Personen erreicht"), Buche(second.CExtUserId, door));
            Assert.Empty(app.Meldungen(second.CExtUserId));
        }

        [Fact]
        public void RefusedPersonsAreStoredAsAccessDenied()
        {
            string door = app.Door(app.Group().Id, "fz-typ-II");
            string checkedDoor = app.Door(app.Group(g => g.BPruefeBerechtigung = true).Id, "fz-typ-II");
            // Each case breaks one rule: banned, inactive, a start date in the future, an end date
            // in the past with BZutrittBis set, an unknown door id, and a door whose group has
            // BPruefeBerechtigung with no link to the person.
            var cases = new (Person Person, string Door)[]
            {
                (app.Person(p => p.BBanned = true), door),
                (app.Person(p => p.BAktiv = false), door),
                (app.Person(p => p.DZutrittVon = DateTime.Now.AddHours(1)), door),
                (app.Person(p => { p.BZutrittBis = true; p.DZutrittBis = DateTime.Now.AddHours(-1); }), door),
                (app.Person(), "D" + AppFixture.Uid()),
                (app.Person(), checkedDoor),
            };
            foreach (var c in cases)
            {
                Assert.Equal((false, "ACCESS_DENIED"), Buche(c.Person.CExtUserId, c.Door));
                var z = Assert.Single(app.Meldungen(c.Person.CExtUserId));
                // Each refusal is expected to be stored with IOperation 84.
                Assert.Equal(("ACCESS_DENIED", 84), (z.CStatus, z.IOperation));
            }
        }

        [Fact]
        public void GroupPermissionOpensCheckedDoor()
        {
            string door = app.Door(app.Group(g => g.BPruefeBerechtigung = true).Id, "fz-typ-II");
            var p = app.Person();
            using (var db = app.Db())
            {
                // Two person groups are created but only the one starting with "B" is linked to
                // the door, so one matching link is expected to be enough.
                foreach (string grp in new[] { "A" + AppFixture.Uid(), "B" + AppFixture.Uid() })
                {
                    db.PersonGruppe.Add(new PersonGruppe { Cid = AppFixture.Uid(), CExtGroupId = grp, CExtUserId = p.CExtUserId });
                    if (grp.StartsWith("B")) db.GruppeDoor.Add(new GruppeDoor { CExtGroupId = grp, CExtDoorId = door });
                }
                db.SaveChanges();
            }
            Assert.Equal((true, ""), Buche(p.CExtUserId, door));
        }
    }
}
