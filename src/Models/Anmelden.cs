/*
 * Carries the input for registering a person, with data annotations that model validation
 * enforces. cNachname and cVorname are required and limited to 150 characters, cFrei1 and cFrei2
 * to 200, and cEmail to 150. A group id and two flags complete the input.
 */
namespace SE_connectservice.Models
{
	using System.ComponentModel.DataAnnotations;

	public class Anmelden
	{
        private string _cNachname;
        private string _cVorname;
        private string _cFrei1;
        private string _cFrei2;
        private int _iAnwesenheitGrpID;
        private string _cEmail;
        private bool _bPrintCard;
        private bool _bSendMail;

        /// <summary>
        /// These defaults keep cEmail an empty string rather than null and leave both flags off
        /// when the client omits them.
        /// </summary>
        public Anmelden()
        {
            cEmail = string.Empty;
            bPrintCard = false;
            bSendMail = false;
        }

        [Required]
        [StringLength(150)]
        public string cNachname
        {
            get => _cNachname;
            set => _cNachname = value;
        }

        [StringLength(150)]
        [Required]
        public string cVorname
        {
            get => _cVorname;
            set => _cVorname = value;
        }

        [StringLength(200)]
        public string cFrei1
        {
            get => _cFrei1;
            set => _cFrei1 = value;
        }

        [StringLength(200)]
        public string cFrei2
        {
            get => _cFrei2;
            set => _cFrei2 = value;
		}

		/// <summary>
		/// Because this is a non-nullable int, an omitted value binds as 0 and still satisfies
		/// Required.
		/// </summary>
		[Required]
        public int iAnwesenheitGrpID
        {
            get => _iAnwesenheitGrpID;
            set => _iAnwesenheitGrpID = value;
        }

        [StringLength(150)]
        public string cEmail
        {
            get => _cEmail;
            set => _cEmail = value;
        }
        public bool bPrintCard
        {
            get => _bPrintCard;
            set => _bPrintCard = value;
        }

        public bool bSendMail
        {
            get => _bSendMail;
            set => _bSendMail = value;
        }
	}
}
