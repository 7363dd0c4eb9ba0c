/*
 * Holds one basket row for display and a snapshot type used to notice table changes.
 * KorpeArtikliModel copies fields from a KorpeArtikli row, its Artikli row and, optionally, a
 * PorudzbineSignalling row into properties that raise PropertyChanged on every set, so bound views
 * refresh. KorpeArtikliState records one read of the basket table: the row count and the highest
 * row version. Its equality decides, between two polls in the list control, whether the list is
 * rebuilt.
 */
using BasicUtils;
using MSWData;
using MSWData.DataFactories;
using System;
using System.Data.Entity;

namespace SupervisorDashboards.Korpe
{
    public class KorpeArtikliModel : System.ComponentModel.INotifyPropertyChanged
        , MSWData.KorpeTreking.IKorpeArtikliKey
    {
        /// <summary>
        /// Builds the model from a basket row, its article and an order signal. art and ps may be
        /// null, which leaves artikal and opis, or pID and BrojPorudzbine, as null.
        /// </summary>
        public KorpeArtikliModel(MSWData.KorpeArtikli kp, MSWData.Artikli art, MSWData.PorudzbineSignalling ps)
        {
            _kpID = kp.kpID;
            _artID = kp.artID;
            _kolicina = kp?.kolicina;
            _vreme = kp?.vreme;
            _version = (SQLRowVersion)kp?.version;

            _artikal = art?.artikal;
            _opis = art?.opis;

            _pID = ps?.pID;
            _brojPorudzbine = ps?.brojPorudzbine;
        }

        /// <summary>
        /// Same as the three-argument constructor without an order signal, so pID and
        /// BrojPorudzbine stay null and ToString leaves out the order part.
        /// </summary>
        public KorpeArtikliModel(MSWData.KorpeArtikli kp, MSWData.Artikli art)
        {
            _kpID = kp.kpID;
            _artID = kp.artID;
            _kolicina = kp?.kolicina;
            _vreme = kp?.vreme;
            _version = (SQLRowVersion)kp?.version;

            _artikal = art?.artikal;
            _opis = art?.opis;
        }

        private short _kpID;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public short kpID
        {
            get { return _kpID; }
            set { _kpID = value; RaisePropertyChanged(); }
        }

        private int _artID;

        public int artID
        {
            get { return _artID; }
            set { _artID = value; RaisePropertyChanged(); }
        }

        private int? _pID;

        public int? pID
        {
            get { return _pID; }
            set { _pID = value; RaisePropertyChanged(); }
        }

        private string _brojPorudzbine;

        public string BrojPorudzbine
        {
            get { return _brojPorudzbine; }
            set { _brojPorudzbine = value; RaisePropertyChanged(); }
        }

        private decimal? _kolicina;

        public decimal? kolicina
        {
            get { return _kolicina; }
            set { _kolicina = value; RaisePropertyChanged(); }
        }

        private DateTime? _vreme;

        public DateTime? vreme
        {
            get { return _vreme; }
            set { _vreme = value; RaisePropertyChanged(); }
        }

        private SQLRowVersion _version;

        public SQLRowVersion version
        {
            get { return _version; }
            set { _version = value; RaisePropertyChanged(); }
        }

        public string _artikal;

        public string artikal
        {
            get { return _artikal; }
            set { _artikal = value; RaisePropertyChanged(); }
        }

        public string _opis;

        public string opis
        {
            get { return _opis; }
            set { _opis = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// CallerMemberName fills name with the calling property's name, so each setter announces
        /// itself without a string literal.
        /// </summary>
        void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = null)
        {
            this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }

        public override string ToString()
        {
            // Formats kpID:artID and appends :pID only when pID has a value. For example, kpID 3,
            // artID 1205 and pID 77 give 3:1205:77, and with no pID the result is 3:1205.
            return $"{kpID}:{artID}{(_pID.HasValue ? $":{_pID}" : null)}";
        }
    }

    /// <summary>
    /// Snapshot compared between two reads of the basket table. Two states are equal only when both
    /// cnt and ver match, so a different row count or a different highest version each counts as a
    /// change.
    /// </summary>
    class KorpeArtikliState
    {
        public int cnt { get; set; }

        public SQLRowVersion ver { get; set; }

        /// <summary>
        /// Byte-array view of ver: it reads as null while ver is null, and setting it converts the
        /// bytes through the SQLRowVersion cast.
        /// </summary>
        public byte[] verbt
        {
            get { return ver?.bytevalue; }
            set { ver = (SQLRowVersion)value; }
        }

        public override bool Equals(object obj)
        {
            // Null and any object whose type name is not KorpeArtikliState compare unequal.
            if (obj == null || obj.GetType().Name != "KorpeArtikliState")
            {
                return false;
            }

            return ((KorpeArtikliState)obj).cnt == cnt && ((KorpeArtikliState)obj).ver == ver;
        }

        public static bool operator ==(KorpeArtikliState k1, KorpeArtikliState k2)
        {
            // If both are null, or both are same instance, return true.
            if (ReferenceEquals(k1, k2))
            {
                return true;
            }

            // If one is null, but not both, return false.
            if (((object)k1 == null) || ((object)k2 == null))
            {
                return false;
            }

            return k1.Equals(k2);
        }

        /// <summary>
        /// Gives the negation of Equals for two non-null states, with the same null handling as ==;
        /// KorpeList uses it to detect a changed table.
        /// </summary>
        public static bool operator !=(KorpeArtikliState k1, KorpeArtikliState k2)
        {
            if ((k1 == null) && (k2 == null)) return false;

            if ((k1 == null) || (k2 == null)) return true;

            return !k1.Equals(k2);
        }
    }
}
