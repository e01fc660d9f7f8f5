/*
 * Decides whether a card holder may pass a given door and records each decision as a
 * Zutrittsmeldung row. Execute calls CheckIncreal20_Zutritt, which runs its checks in a fixed
 * order: card number, person exists, not banned, active, inside the access window, door known,
 * then the user-group-to-door permission (only when the room's group requires it), and finally
 * room capacity for CAPACITY doors. The message chosen by the first failing check decides what
 * Execute does: some failures store nothing, the rest are stored as ACCESS_DENIED with operation
 * 84. All queries go through the injected alviniaContext, and SaveChanges is called once per
 * stored event.
 */
using System;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using SE_connectservice.Models;

namespace SE_connectservice.Classes
{
    public class Buchen
    {
        private readonly alviniaContext context;

        public Buchen(alviniaContext context)
        {
            this.context = context;
        }

        /// <summary>
        /// Prüft, ob der Admin die Berechtigung hat, einen Increal20-Eingang zu öffnen
        /// </summary>
        /// <param name="AnwesenheitGruppeID">ID der Anwesenheitsgruppe, zu der der Admin die Berechtigung prüfen will</param>
        /// <returns></returns>
        bool ChkAdminIncrealBerechtigung(int AnwesenheitGruppeID)
        {
            // Returns the group's BPruefeBerechtigung flag. An unknown group yields false, so
            // CheckIncreal20_Zutritt then skips the user-level permission check entirely.
            var grp = context.AnwesenheitGruppe.FirstOrDefault(x => x.Id == AnwesenheitGruppeID);
            if (grp == null) return false;
            return grp.BPruefeBerechtigung;
        }

        /// <summary>
        /// Prüft, ob der Benutzer die Berechtigung hat, einen Increal20-Eingang zu öffnen
        /// </summary>
        /// <param name="ExtUserId">Kartennummer (User ID) vom Benutzer, für den die Berechtigung geprüft wird</param>
        /// <param name="ExtDoorId">ID der Tür, die geöffnet werden soll</param>
        /// <returns></returns>
        bool ChkBenutzerIncrealBerechtigung(string ExtUserId, string ExtDoorId)
        {

            var persGrps = context.PersonGruppe.Where(x => x.CExtUserId == ExtUserId);
            if (persGrps == null) return false;
            
            int Ergebnis = 0;
            // Runs one count query per group of the person and returns true at the first group
            // that GruppeDoor links to this door. A person with no groups falls through to false.
            foreach( var PersGrp in persGrps.ToList())
            {
                Ergebnis = context.GruppeDoor.Count(x => x.CExtDoorId == ExtDoorId && x.CExtGroupId == PersGrp.CExtGroupId);
                if (Ergebnis > 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Prüft, ob in dem Raum ein Maximum an Personen angemeldet ist.
        /// </summary>
        /// <param name="AnwesenheitGrpID">AnwesenheitsGroup-ID (Raum-Id), bis wieviel Personen ein Zutritt noch möglich ist</param>
        /// <returns></returns>
        bool ChkWieoft_anwesend(int AnwesenheitGrpID)
        {
            var anwG = context.AnwesenheitGruppe.FirstOrDefault(x => x.Id == AnwesenheitGrpID);
            if (anwG == null) return false;
            // A maximum below 1 means the room has no limit, so this returns false and capacity
            // never blocks. With a maximum of 10 and 10 present rows, the check at the end returns
            // true, meaning the room is full.
            if (anwG.IMaxAnwesende < 1) return false;

            int Anwesende = context.vPresence.Count(x => x.IstAnwesenheitGruppe_Id == AnwesenheitGrpID && x.IAnwesend == 1);
            return (Anwesende >= anwG.IMaxAnwesende);
        }

        /// <summary>
        /// Prüft, wie oft die Person zutrittsberechtigt ist
        /// </summary>
        /// <param name="ExtUserId">User Id/Kartennummer</param>
        /// <returns></returns>
        bool ChkWieoft_zutrittsberechtigt(string ExtUserId)
        {
            // True if the user has any present row in vPresence, in any room, not only the room
            // behind the requested door.
            int Anzahl = context.vPresence.Count(x => x.IAnwesend == 1 && x.CExtUserId == ExtUserId);
            return (Anzahl>0);
        }

        /// <summary>
        /// Prüft, ob ein Zutritt durch eine Schleuse erlaubt ist
        /// </summary>
        /// <param name="out res">Serverantwort</param>
        /// <param name="ExtUserId">Kartennummer</param>
        /// <param name="ExtDoorId">Id der Tür/Schleuse, durch die der Zutritt erfolgen soll</param>
        /// <returns></returns>
        bool CheckIncreal20_Zutritt(out string res, string ExtUserId, string ExtDoorId)
        {
            res = string.Empty;

            // An empty card number fails here, before any database query.
            if (ExtUserId.Length == 0)
            {
                res = "Keine Kartennummer angegeben";
                return false;
            }

            // Ist der User zutrittsberechtigt?
            var pers = context.Person.Where(x => x.CExtUserId == ExtUserId).FirstOrDefault();

            if (pers == null)
            {
                res = "User wurde nicht gefunden";
                // there is no user - room or gate permission checks are not required because access will be denied in any case
                return false;
            }

            if (pers.BBanned)
            {
                res = "User ist derzeit gesperrt";
                return false;
            }

            if (!pers.BAktiv == true)
            {
                res = "User ist nicht aktiv";
                return false;
            }

            // DZutrittBis only counts when BZutrittBis is set. For example, with DZutrittVon
            // yesterday, BZutrittBis false and DZutrittBis in the past, access is still allowed.
            if (pers.DZutrittVon > DateTime.Now || (pers.BZutrittBis && pers.DZutrittBis < DateTime.Now))
            {
                res = "User ist nicht zeitlich zutrittsberechtigt";
                // he user does not have access time right now - the room ID is not required because access will be denied in any case
                return false;
            }

            // Ist es eine Increal20 Tür?
            var dor = context.AghasDoor.Where(x=>x.CExtDoorId == ExtDoorId).Select( x => x.Cid).FirstOrDefault();
            if (dor == null)
            {
                // all transfers are treated as increal20 transfers until there is a non-increal20 API
                res = "Die Tür ist nicht verfügbar";
                return false;
            }
            
            // Raum-ID, wenn AJF-Tür != null
            var RaumId = context.AghasDoor.Where(x => x.CExtDoorId == ExtDoorId).Select(x => x.AnwesenheitGruppeId).FirstOrDefault();


            // Hat der Admin für den Raum überhaupt die Berechtigung, Personen ein- oder auszubuchen?
            if (ChkAdminIncrealBerechtigung(RaumId))
            {
                // Hat der User für das Tor eine Benutzerberechtigung?
                if (!ChkBenutzerIncrealBerechtigung(ExtUserId, ExtDoorId))
                {
                    res = "Keine Berechtigung auf Benutzerebene für " + pers.CName + " " + pers.CName2 + ".";
                    return false;
                }
            }

            // Hat die Tür, für die der Zugang verlangt wird, einen ZEFTY-Typ von "CAPACITY"?
            var Zefty = context.AghasDoor.Where(x => x.CExtDoorId == ExtDoorId && x.CZeftyp == "CAPACITY").Select(x => x.Cid).FirstOrDefault();

            // Capacity applies only to doors of type CAPACITY. A person who is already present
            // skips the limit, so a full room does not block someone who is already checked in.
            if (Zefty != null)
            {
                // Falls der Benutzer noch nicht zutrittsberechtigt ist, prüfe, ob ein Einchecken erlaubt ist
                if (!ChkWieoft_zutrittsberechtigt(ExtUserId))
                {
                    if (ChkWieoft_anwesend(RaumId))
                    {
                        res = "Maximale Anzahl anwesender Personen erreicht";
                        return false;
                    }
                }
            }

            // Success leaves res empty, which Execute relies on.
            return true;
        }

        public bool Execute(out string res, string ExtUserId, string ExtDoorId)
        {
            res = string.Empty;
            // These defaults are what gets stored when access is granted.
            string cStatus = "CLEARED_TO_OPEN";
            int iOperation = 17;

            if (!CheckIncreal20_Zutritt(out res, ExtUserId, ExtDoorId))
            {
                // These are exact string comparisons against the messages set in
                // CheckIncreal20_Zutritt, so changing those texts silently moves a failure into
                // the stored ACCESS_DENIED branch. For these three failures nothing is written,
                // and the caller gets false with the detailed message.
                if (res == "Keine Kartennummer angegeben" || 
                    res == "User wurde nicht gefunden" || 
                    res == "Maximale Anzahl anwesender Personen erreicht")
                {
                    // Bei schweren Fehlern wie in der Liste oben ist ein bistabiles Relais nicht erlaubt. Die Relays haben 17 als Standardwert
                    // dadurch ist es nicht notwendig, das Relay auf einen anderen Wert zu setzen
                    return false;
                }

                // All other failures (banned, inactive, outside the time window, unknown door, no
                // user permission) are stored as denied events.
                cStatus = "ACCESS_DENIED";

                // Wichtig um ein bistabiles Relay zu setzen; ist ein Default-Wert für ALL_RELAYS_FOR_DOOR: <RELAY_NUM>84</RELAY_NUM>
                // Damit wird der Status des bistabilen Relay umgeschaltet, obwohl "ACCESS_DENIED" zurückgegeben wird.
                iOperation = 84;
            }

            
            // Zutritt speichern (eine C# Anwendung mit einer Zeitplanung auf dem PC holt Einträge dann ab!
            var neuZutrittsmeldung = new Zutrittsmeldung
            {
                CExtUserId = ExtUserId,
                DZeitpunkt = DateTime.Now,
                CExtDoorId = ExtDoorId,
                IEventId = 0,
                CStatus = cStatus,
                IOperation = iOperation
            };

            // Every event is stored with IEventId 0.
            context.Zutrittsmeldung.Add(neuZutrittsmeldung);
            context.SaveChanges();

            // For denied events the detailed message is replaced by "ACCESS_DENIED", so res is no
            // longer empty and the method returns false. For granted events res stays empty and
            // the method returns true.
            if (neuZutrittsmeldung.IOperation != 17)
            {
                // Bistabiles Relay
                // Serverantwort kreiert. Falls aber eine andere Antwort gesetzt wurde, dann diese benutzen
                res = neuZutrittsmeldung.CStatus;
            }

            return (res == string.Empty);
        }
    }
}
