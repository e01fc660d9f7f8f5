/*
 * Holds one job entry: a 64-bit Id, a table name with a 64-bit TableID, a job type string CJobArt
 * and a BErledigt flag. All properties read and write their backing fields directly, so a new
 * instance has null strings, zero ids and BErledigt false.
 */
namespace SE_connectservice.Models
{
	public class Jobs
	{
        private long _id;
        private string _TableName;
        private long _TableID;
        private string _cJobArt;
        private bool _bErledigt;

        public Jobs()
		{
		}

		 public long Id
        {
            get => _id;
            set => _id = value;
        }

        public string TableName
        {
            get => _TableName;
            set => _TableName = value;
        }

        public long TableID
        {
            get => _TableID;
            set => _TableID = value;
        }

        public string CJobArt
        {
            get => _cJobArt;
            set => _cJobArt = value;
        }

        public bool BErledigt
        {
            get => _bErledigt;
            set => _bErledigt = value;
        }
    }
}
