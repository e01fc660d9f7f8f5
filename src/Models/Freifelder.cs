/*
 * Describes one configurable field: a numeric Id, a position iIndex, a label cBez, an active flag,
 * a field type string and a cAuswahl string. The class adds no logic, since every property reads
 * and writes its backing field directly. No value is checked or defaulted beyond the type's
 * default of 0, false or null.
 */
namespace SE_connectservice.Models
{
    public class Freifelder
    {
        private int _id;

        private int _iIndex;

        private string _cBez;

        private bool _bAktiv;

        private string _cFieldType;

        private string _cAuswahl;

        public Freifelder()
        {
        }

        public int Id
        {
            get => _id;
            set => _id = value;
        }

        public int iIndex
        {
            get => _iIndex;
            set => _iIndex = value;
        }

        public string cBez
        {
            get => _cBez;
            set => _cBez = value;
        }

        public bool bAktiv
        {
            get => _bAktiv;
            set => _bAktiv = value;
        }

        public string cFieldType
        {
            get => _cFieldType;
            set => _cFieldType = value;
        }

        public string cAuswahl
        {
            get => _cAuswahl;
            set => _cAuswahl = value;
        }
    }
}
