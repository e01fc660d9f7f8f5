/*
 * Holds the settings of one presence group: a label CBez, in and out door ids stored as external
 * id strings, and IAutoAbmelden and IAutoAbmeldenDauer as short values. It also carries flags for
 * BBuchungsTerminal, BPruefeBerechtigung, BStatistik and BUsePunktekonto, plus an integer
 * IMaxAnwesende. Each property simply reads and writes its backing field with no checks, so unset
 * values keep the type defaults: 0, false or null.
 */
namespace SE_connectservice.Models
{
	using System.ComponentModel.DataAnnotations;

	public class AnwesenheitGruppe
	{
        private int _id;
        private string _cBez;
        private bool _bBuchungsTerminal;
        private string _cExtDoorIdIn;
        private string _cExtDoorIdOut;
        private short _iAutoAbmelden;
        private short _iAutoAbmeldenDauer;
        private bool _bPruefeBerechtigung;
        private bool _bStatistik;
        private int _iMaxAnwesende;
        private bool _bUsePunktekonto;

        public AnwesenheitGruppe()
		{
		}

		 public int Id
        {
            get => _id;
            set => _id = value;
        }

        public string CBez
        {
            get => _cBez;
            set => _cBez = value;
        }

        public bool BBuchungsTerminal
        {
            get => _bBuchungsTerminal;
            set => _bBuchungsTerminal = value;
        }

        public string CExtDoorIdIn
        {
            get => _cExtDoorIdIn;
            set => _cExtDoorIdIn = value;
        }

        public string CExtDoorIdOut
        {
            get => _cExtDoorIdOut;
            set => _cExtDoorIdOut = value;
        }

        public short IAutoAbmelden
        {
            get => _iAutoAbmelden;
            set => _iAutoAbmelden = value;
        }

        public short IAutoAbmeldenDauer
        {
            get => _iAutoAbmeldenDauer;
            set => _iAutoAbmeldenDauer = value;
        }

        public bool BPruefeBerechtigung
        {
            get => _bPruefeBerechtigung;
            set => _bPruefeBerechtigung = value;
        }

        public bool BStatistik
        {
            get => _bStatistik;
            set => _bStatistik = value;
        }

        public int IMaxAnwesende
        {
            get => _iMaxAnwesende;
            set => _iMaxAnwesende = value;
        }

        public bool BUsePunktekonto
        {
            get => _bUsePunktekonto;
            set => _bUsePunktekonto = value;
        }
    }
}
