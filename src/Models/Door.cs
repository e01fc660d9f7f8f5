/*
 * Holds one door or reader row, keyed both by a numeric Id and by the string CExtDoorId that
 * ValuesController matches against the reader id. When ValuesController creates a row for an
 * unknown reader it fills only CExtDoorId, CName (set to the same string), BPermission false and
 * BManuell true. All other fields keep their defaults, so IBatteryStatus is 0 and the strings are
 * null for such rows.
 */
namespace SE_connectservice.Models
{
	using System;
	using System.ComponentModel.DataAnnotations;

	public class Door
	{
        private int _id;
        private string _cExtDoorId;
        private string _cName;
        private string _cDescription;
        private string _cGpf1;
        private string _cGpf2;
        private bool _bUpdateRequired;
        private short _iBatteryStatus;
        private DateTime _dUpdate;
        private string _cUpdateGuid;
        private string _cFacesImg;
        private bool _bPermission;
        private bool _bManuell;

        public Door()
		{
		}

		 public int Id
        {
            get => _id;
            set => _id = value;
        }

        public string CExtDoorId
        {
            get => _cExtDoorId;
            set => _cExtDoorId = value;
        }

        public string CName
        {
            get => _cName;
            set => _cName = value;
        }

        public string CDescription
        {
            get => _cDescription;
            set => _cDescription = value;
        }

        public string CGpf1
        {
            get => _cGpf1;
            set => _cGpf1 = value;
        }

        public string CGpf2
        {
            get => _cGpf2;
            set => _cGpf2 = value;
        }

        public bool BUpdateRequired
        {
            get => _bUpdateRequired;
            set => _bUpdateRequired = value;
        }

        public short IBatteryStatus
        {
            get => _iBatteryStatus;
            set => _iBatteryStatus = value;
        }

        /// <summary>
        /// DateTime is a value type, so a row without a set value holds DateTime.MinValue rather
        /// than null.
        /// </summary>
        public DateTime DUpdate
        {
            get => _dUpdate;
            set => _dUpdate = value;
        }

        public string CUpdateGuid
        {
            get => _cUpdateGuid;
            set => _cUpdateGuid = value;
        }

        public string CFacesImg
        {
            get => _cFacesImg;
            set => _cFacesImg = value;
        }

        public bool BPermission
        {
            get => _bPermission;
            set => _bPermission = value;
        }

        public bool BManuell
        {
            get => _bManuell;
            set => _bManuell = value;
        }
    }
}
