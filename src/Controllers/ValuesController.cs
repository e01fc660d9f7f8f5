/*
 * Answers a device's GET request with an XML-like status fragment after booking a person at a
 * reader. Get runs a fixed chain of checks, and each one is skipped once an earlier one has
 * failed: parameter completeness, reader lookup (which may create a Door row), person lookup by
 * cCode, an optional repeat-presence window, and finally the booking through Buchen. The person
 * found is kept in a field that CheckIfAlreadyPresence and the booking step both read, so the
 * lookup must run before them. Whatever the outcome, CreateStatMessage builds the reply, carrying
 * either the person's name or the error text.
 */
namespace SE_connectservice.Controllers
{
	using System;
	using System.Linq;
	using Microsoft.AspNetCore.Mvc;
	using Microsoft.EntityFrameworkCore;
	using Microsoft.Extensions.Configuration;
	using Microsoft.Extensions.Logging;
	using SE_connectservice.Classes;
	using SE_connectservice.Models;

	[Route("api/[controller]")]
	[ApiController]
	public class ValuesController : ControllerBase
	{
		private readonly alviniaContext _context;

		private readonly IConfiguration _config;

		private readonly ILogger _logger;

		/// <summary>
		/// Set by Get from the cCode lookup. ASP.NET Core creates a controller instance per
		/// request, so this holds only the current request's person.
		/// </summary>
		private Person person;

		/// <summary>
		/// Initializes a new instance of the <see cref="ValuesController" /> class.
		/// </summary>
		/// <param name="ctx">Context to initiate the DB connection.</param>
		/// <param name="cfg">Configuration to read settings.</param>
		/// <param name="logger">Logger to log.</param>
		public ValuesController(alviniaContext ctx, IConfiguration cfg, ILogger<ValuesController> logger)
		{
			this._context = ctx;
			this._config = cfg;
			this._logger = logger;
		}

		/// <summary>
		/// Adds a Door whose name equals its external id, with BPermission false and BManuell true.
		/// It reports success only if SaveChanges wrote at least one row, and any exception is
		/// logged and returned as false.
		/// </summary>
		private bool CreateDoor(string ExtDoorID)
		{
			try
			{
				Door door = new Door();
				door.CExtDoorId = ExtDoorID;
				door.CName = ExtDoorID;
				door.BPermission = false;
				door.BManuell = true;
				this._context.Door.Add(door);

				return this._context.SaveChanges() > 0;
			}
			catch (Exception ex)
			{
				this._logger.LogError("Fehler beim Anlegen einer Door in alvinia, Eingabe: " + ex.Message);

				return false;
			}
		}

		/// <summary>
		/// Prüft den übergebenen Request-Parameter auf Vollständigkeit.
		/// </summary>
		/// <param name="parameters">Aufrufparameter.</param>
		/// <returns>true für erfolgreich, sonst false.</returns>
		private bool CheckParameters(QueryParameters parameters)
		{
			if (parameters.table.Length < 1)
			{
				return false;
			}

			if (parameters.cCode.Length < 1)
			{
				return false;
			}

			if (parameters.GeraeteID.Length < 1)
			{
				return false;
			}

			if (parameters.checksum.Length < 1)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Prüft ob der angemeldete Nutzer bereits anwesend ist.
		/// </summary>
		/// <param name="sec">Sekunden für den Zeintraum in dem geprüft wird.</param>
		/// <returns>true für Erfolgreich, sonst false.</returns>
		private bool CheckIfAlreadyPresence(int sec)
		{
			// A window of zero or less disables the check and lets the booking through.
			if (sec > 0)
			{
				vPresence vPresence = this._context.vPresence.Where(p => p.CExtUserId == this.person.CExtUserId).FirstOrDefault();

				if (vPresence != null)
				{
					// Rejects when the person is marked present and the last timestamp is inside
					// the window. For example, with sec 60 and the time now 10:00:00, a DZeitpunkt
					// of 09:59:30 is later than 09:59:00, so false is returned. Only the first
					// vPresence row for the user is examined.
					if (vPresence.IAnwesend == 1 && vPresence.DZeitpunkt > DateTime.Now.AddSeconds(sec * -1))
					{
						return false;
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Wraps the result as Shift, then Name (AuthSucc or AuthFail), then a data element whose
		/// tag name starts with the caller's checksum. On success the text gets a one-character
		/// prefix from CreateStatName. For example, checksum "AB", action "fz-typ-II" and name
		/// "Meier" give
		/// &lt;Shift&gt;&lt;Name&gt;AuthSucc&lt;/Name&gt;&lt;ABdata&gt;EMeier&lt;/ABdata&gt;&lt;/Shift&gt;.
		/// </summary>
		private string CreateStatMessage(bool bauth, string Name, string Action, string HexChecksum)
		{
			string sRet = string.Empty;
			string sData = "data";
			string shiftOpenTag = "<Shift>";
			string dataOpenTag = "<" + HexChecksum + sData + ">";
			string dataCloseTag = "</" + HexChecksum + sData + ">";
			string nameOpenTag = "<Name>";
			string nameCloseTag = "</Name>";
			string shiftCloseTag = "</Shift>";

			sRet = shiftOpenTag;
			if (bauth)
			{
				sRet += nameOpenTag + "AuthSucc" + nameCloseTag + dataOpenTag + CreateStatName(Action) + Name + dataCloseTag;
			}
			else
			{
				sRet += nameOpenTag + "AuthFail" + nameCloseTag + dataOpenTag + Name + dataCloseTag;
			}

			sRet += shiftCloseTag;

			return sRet;
		}

		/// <summary>
		/// Resolves a reader id to its type string in AghasDoor. An unknown reader first gets a
		/// Door row through CreateDoor. That row stays even when no AghasDoor entry exists and the
		/// method returns empty, which Get treats as a reader without a configured action.
		/// </summary>
		private string GetTypeDoorId(string ReaderId)
		{
			Door door = this._context.Door.Where(d => d.CExtDoorId == ReaderId).FirstOrDefault();

			if (door == null)
			{
				if (!this.CreateDoor(ReaderId))
				{
					this._logger.LogError("Fehler in die Tabelle Door, Es wurde kein Datensatz angelegt!");
					return string.Empty;
				}
			}

			AghasDoor aghasDoor = this._context.AghasDoor.Where(d => d.CExtDoorId == ReaderId).FirstOrDefault();

			if (aghasDoor != null)
			{
				return aghasDoor.CZeftyp;
			}

			return string.Empty;
		}

		// GET api/values
		[HttpGet]
		public ActionResult<string> Get([FromQuery]QueryParameters parameters = null)
		{
			string sMessage = string.Empty;
			string zefTyp = string.Empty;
			bool boError = !this.CheckParameters(parameters);

			if (!boError)
			{
				// The reader id is the device id with cZefTyp appended, so "R1" and "K" give
				// "R1K". The booking below uses the same concatenation.
				zefTyp = this.GetTypeDoorId(parameters.GeraeteID + parameters.cZefTyp);
				if (zefTyp == string.Empty)
				{
					boError = true;
					sMessage = "Fehler Aktion im Reader nicht angelegt!";
				}
			}

			if (!boError)
			{
				this.person = this._context.Person.Where(P => P.CExtUserId == parameters.cCode).FirstOrDefault();

				if (this.person == null)
				{
					boError = true;
					sMessage = "Der cCode wurde nicht gefunden!";
				}
			}

			// The repeat-presence check runs only for type "fz-typ-II" and only if the setting
			// doublepreventionseconds parses as an integer. A missing or non-numeric value skips
			// it.
			if (!boError && zefTyp == "fz-typ-II" && int.TryParse(this._config["doublepreventionseconds"], out int timeinsec))
			{
				if (!this.CheckIfAlreadyPresence(timeinsec))
				{
					this._logger.LogInformation("Benutzer restriction: ist bereits anwesend!");
					boError = true;
					sMessage = string.Format("Benutzer ist bereits anwesend; Eingeschänkte Zeit auf {0} sec.", timeinsec);
				}
			}

			if (!boError)
			{
				// Booking runs only after every earlier check has passed. On failure its error
				// text is logged, while the client sees only a generic message.
				Buchen buchen = new Buchen(this._context);

				if (buchen.Execute(out string error, this.person.CExtUserId, parameters.GeraeteID + parameters.cZefTyp))
				{
					sMessage = this.person.CName;
				}
				else
				{
					this._logger.LogInformation("Buchen: " + error);
					boError = true;
					sMessage = "Interner fehler";
				}
			}

			if (boError)
			{
				this._logger.LogWarning(parameters.cCode + " - " + sMessage);
			}
			else
			{
				this._logger.LogInformation(parameters.cCode + " - " + sMessage);
			}

			// On success zefTyp always holds the reader's type, which selects the name prefix.
			return this.CreateStatMessage(!boError, sMessage, zefTyp, parameters.checksum);
		}

		/// <summary>
		/// Maps the two known type strings to "E" and "A"; any other value, including empty, yields
		/// "_".
		/// </summary>
		private static string CreateStatName(string Action)
		{
			if (Action == "fz-typ-II")
			{
				return "E";
			}

			if (Action == "fz-typ-III")
			{
				return "A";
			}

			return "_";
		}

		// GET api/values/5
		[HttpGet("{id}")]
		public ActionResult<string> Get(int id)
		{
			return "value";
		}

		// POST api/values
		[HttpPost]
		public void Post([FromBody] string value)
		{
		}

		// PUT api/values/5
		[HttpPut("{id}")]
		public void Put(int id, [FromBody] string value)
		{
		}

		// DELETE api/values/5
		[HttpDelete("{id}")]
		public void Delete(int id)
		{
		}
	}
}
