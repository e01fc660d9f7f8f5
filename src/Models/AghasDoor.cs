/*
 * Holds one row linking an external door id to a group id and a type string. ValuesController
 * matches CExtDoorId against the reader id and returns CZeftyp as the action type used in its
 * reply.
 */
namespace SE_connectservice.Models
{
	public class AghasDoor
	{
        private string _id;
        private int _anwesenheitGruppeId;
        private string _cExtDoorId;
        private string _cZeftyp;

        public AghasDoor()
		{
		}

		 public string Cid
        {
            get => _id;
            set => _id = value;
        }

        public int AnwesenheitGruppeId
        {
            get => _anwesenheitGruppeId;
            set => _anwesenheitGruppeId = value;
        }

        public string CExtDoorId
        {
            get => _cExtDoorId;
            set => _cExtDoorId = value;
        }

        public string CZeftyp
        {
            get => _cZeftyp;
            set => _cZeftyp = value;
        }
	}
}
