/*
 * Pairs an external group id with an external door id and a short ITimeZone value, under a 64-bit
 * Id. The properties are plain pass-throughs with no validation.
 */
namespace SE_connectservice.Models
{
	public class GruppeDoor
	{
        private long _id;
        private string _cExtGroupId;
        private string _cExtDoorId;
        private short _iTimeZone;

        public GruppeDoor()
		{
		}

		 public long Id
        {
            get => _id;
            set => _id = value;
        }

        public string CExtGroupId
        {
            get => _cExtGroupId;
            set => _cExtGroupId = value;
        }

        public string CExtDoorId
        {
            get => _cExtDoorId;
            set => _cExtDoorId = value;
        }

        public short ITimeZone
        {
            get => _iTimeZone;
            set => _iTimeZone = value;
        }
	}
}
