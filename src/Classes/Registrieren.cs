/*
 * Registers a person from an Anmelden request, or renews the access of one that already exists.
 * Execute validates the names with ChkDS, then looks for a person matching first name, last name
 * and CFrei1. If there is no match, it creates a new Person with a generated ExtUserId; otherwise
 * it updates the match. Both paths set the access window through GibNeuePersonAus, using the
 * ValidDays configuration value, then save, and the resulting ExtUserId is handed back to the
 * caller as the card number used by Buchen.
 */
using System;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using SE_connectservice.Models;
using Microsoft.Extensions.Configuration;

namespace SE_connectservice.Classes
{
    public class Registrieren
    {
        private readonly SE_connectservice.Models.alviniaContext context;
        private readonly IConfiguration _config;
        private readonly SE_connectservice.Models.Person neuerDS;

        public Registrieren(SE_connectservice.Models.alviniaContext context, IConfiguration cfg)
        {
            this.context = context;
            _config = cfg;
            neuerDS = new Person();
        }

        /// <summary>
        /// Überprüft, ob eine Person mit Vorname, Nachname und Freifeld1 schon existiert; falls ja, wird sie den Eintrag benutzen
        /// </summary>
        /// <param name="person"></param>
        /// <returns></returns>
        Person PersonExistiert(Anmelden person)
        {
            // Person überprüfen
            var checkPerson = context.Person
                .Where(x => x.CName == person.cVorname &&
                x.CName2 == person.cNachname &&
                x.CFrei1 == person.cFrei1 
                )
                .FirstOrDefault();

            return checkPerson;
        }

        Person GibNeuePersonAus(Person neuerDS)
        {
            // das Ende des Zutritts konfigurieren

            if (!int.TryParse(_config["ValidDays"], out int curValidDays)) curValidDays = 0;
            // A missing, non-numeric, zero or negative ValidDays gives open-ended access. With
            // ValidDays=30, the end is midnight at the start of the day 30 days after today,
            // because DateTime.Today has no time part.
            if (curValidDays > 0)
            {
                // Zutrittsdatum
                neuerDS.BZutrittBis = true;
                neuerDS.DZutrittBis = DateTime.Today.AddDays(curValidDays);
            }
            else
            {
                neuerDS.BZutrittBis = false;
                // This date is stored but has no effect, because the access check in Buchen
                // ignores DZutrittBis while BZutrittBis is false.
                neuerDS.DZutrittBis = DateTime.Now;
            }

            return neuerDS;
        }

        /// <summary>
        /// Das angefragte Dataset auf Gültigkeit überprüfen
        /// </summary>
        /// <param name="neuerDS"></param>
        /// <returns></returns>
        bool ChkDS(out string res, Anmelden neuerDS)
        {
            res = string.Empty;

            // Nachname is checked before Vorname, so only the first empty field is reported.
            if (neuerDS.cNachname.Length == 0)
            {
                res = "Das Feld 'Nachname' ist leer";
                return false;
            }

            if (neuerDS.cVorname.Length == 0)
            {
                res = "Das Feld 'Vorname' ist leer";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Registriert ein Person.
        /// </summary>
        /// <param name="res">Liefert bei einem Rückgabewert von 'false' den Fehler</param>
        /// <param name="newExtUserId">Liefert die generierte ExtUserId</param>
        /// <param name="neuerDS">Enthält die Person, die erstellt werden soll</param>
        /// <returns></returns>
        public bool Execute(out string res, out string newExtUserId, Anmelden neuerDS)
        {
            res = string.Empty;
            newExtUserId = string.Empty;

            if (!ChkDS(out res, neuerDS))
            {
                // Daten sind nicht korrekt ausgefüllt
                return false;
            }

            Person checkPerson = PersonExistiert(neuerDS);

            if (checkPerson == null)
            {
                // Person gibt es noch nicht, wird neu angelegt
                Person newPerson = new Person();
                Guid g = Guid.NewGuid();
                // Removing the hyphens from the GUID's text leaves 32 hex characters. This becomes
                // the card number that Buchen looks up.
                newPerson.CExtUserId = g.ToString().Replace("-", string.Empty);
                newPerson.CName = neuerDS.cVorname;
                newPerson.CName2 = neuerDS.cNachname;
                newPerson.CEmail = neuerDS.cEmail;
                newPerson.CBemerkung = "Vom Ausweisleser angelegt am " + System.DateTime.Now.ToString();
                newPerson.DZutrittVon = System.DateTime.Now;
                newPerson.AnwesenheitGruppeId = neuerDS.iAnwesenheitGrpID;
                newPerson = GibNeuePersonAus(newPerson);
                newPerson.BBanned = false;
                newPerson.BPresence = true;
                newPerson.CFrei1 = neuerDS.cFrei1;
                newPerson.CFrei2 = neuerDS.cFrei2;
                newPerson.CEmail = neuerDS.cEmail;
                newPerson.BAktiv = true;

                context.Person.Add(newPerson);
                context.SaveChanges();

                newExtUserId = newPerson.CExtUserId;
            } else
            {
                // Person existiert bereits
                // den Eintrag überschreiben

                checkPerson.DZutrittVon = System.DateTime.Now;
                // Names and CFrei1 are left unchanged because they are the match key, and
                // CExtUserId is kept, so a returning registrant gets the same id back. BBanned is
                // not touched, so a banned person stays banned.
                checkPerson.AnwesenheitGruppeId = neuerDS.iAnwesenheitGrpID;
                checkPerson = GibNeuePersonAus(checkPerson);
                checkPerson.CFrei2 = neuerDS.cFrei2;
                checkPerson.CEmail = neuerDS.cEmail;
                checkPerson.BAktiv = true;

                context.Person.Update(checkPerson);
                context.SaveChanges();

                newExtUserId = checkPerson.CExtUserId;
            }

            // res is only ever set by ChkDS, whose failure returns earlier, so reaching this line
            // always returns true.
            return (res == string.Empty);
        }
    }
}
