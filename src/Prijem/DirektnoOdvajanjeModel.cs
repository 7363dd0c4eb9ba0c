/*
 * Holds one bindable row, keeps rows in a list with a lookup by doID, and picks a color for a row.
 * DirektnoOdvajanjeModel raises PropertyChanged from every setter, so WPF bindings refresh on each
 * assignment. DirektnoOdvajanjeObservable<T> is an ObservableCollection that keeps a dictionary
 * from doID to one row, and it updates that dictionary on every clear, insert, replace and remove.
 * Items must implement IDirektnoOdvajanjeKey, or the casts in those overrides throw.
 * OdvajanjeBGRConverter compares a row's zaOdvajanje with its odvKolicina to choose a Color for a
 * one-way binding.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows.Data;
using System.Windows.Media;
using MSWData;
using MSWData.Prijem;

namespace SupervisorDashboards.Prijem
{
    /// <summary>
    /// Implements IDirektnoOdvajanjeKey, whose doID is the key DirektnoOdvajanjeObservable indexes
    /// rows by.
    /// </summary>
    public class DirektnoOdvajanjeModel : INotifyPropertyChanged, IDirektnoOdvajanjeKey
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName supplies the caller's name when none is passed, but the setters below
        /// pass their names explicitly.
        /// </summary>
        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        private int? _priDobID;
        private int _doId;
        private int _kupacId;
        private int _artId;
        private string _brojIsporukeDob;
        private int? _odvCount;
        private decimal _zaOdvajanje;
        private decimal? _odvKolicina;
        DateTime? _zaOdvVreme;
        DateTime? _odvVreme;
        /// <summary>
        /// Backs both zaOdvVersion and zaOdvVersionByte, so setting either one changes the other.
        /// </summary>
        SQLRowVersion _odvversion;

        private string _artikal;
        private string _brojKupca;
        private string _imeKupca;

        public int? priDobID
        {
            get { return _priDobID; }
            set
            {
                _priDobID = value;
                RaisePropertyChanged("priDobID");
            }
        }
        public int doID
        {
            get { return this._doId; }
            set
            {
                _doId = value;
                RaisePropertyChanged("doID");
            }
        }
        public int kupacID
        {
            get { return _kupacId; }
            set
            {
                _kupacId = value;
                RaisePropertyChanged("kupacID");
            }
        }
        public int artID
        {
            get { return _artId; }
            set
            {
                _artId = value;
                RaisePropertyChanged("artID");
            }
        }
        public string brojIsporukeDob
        {
            get { return _brojIsporukeDob; }
            set
            {
                _brojIsporukeDob = value;
                RaisePropertyChanged("brojIsporukeDob");
            }
        }

        public int? odvCount
        {
            get { return _odvCount; }
            set
            {
                _odvCount = value;
                RaisePropertyChanged("odvCount");
            }
        }
        public decimal zaOdvajanje
        {
            get { return _zaOdvajanje; }
            set
            {
                _zaOdvajanje = value;
                RaisePropertyChanged("zaOdvajanje");
            }
        }
        public decimal? odvKolicina
        {
            get { return _odvKolicina; }
            set
            {
                _odvKolicina = value;
                RaisePropertyChanged("odvKolicina");
            }
        }
        public DateTime? odvVreme
        {
            get { return _odvVreme; }
            set
            {
                _odvVreme = value;
                RaisePropertyChanged("odvVreme");
            }
        }

        public DateTime? zaOdvVreme
        {
            get { return _zaOdvVreme; }
            set
            {
                _zaOdvVreme = value;
                RaisePropertyChanged("zaOdvVreme");
            }
        }
        public SQLRowVersion zaOdvVersion
        {
            get { return _odvversion; }
            set
            {
                _odvversion = value;
                RaisePropertyChanged("zaOdvVersion");
            }
        }

        /// <summary>
        /// Byte-array view of the same row version. The getter yields null while no version is set,
        /// and the setter goes through SQLRowVersion's explicit conversion from byte[].
        /// </summary>
        public byte[] zaOdvVersionByte
        {
            get { return _odvversion?.bytevalue; }
            set
            {
                _odvversion = (SQLRowVersion)value;
                // Both properties share one field, so the notification raised here is the one for
                // zaOdvVersion.
                RaisePropertyChanged("zaOdvVersion");
            }
        }

        public string artikal
        {
            get
            {
                return _artikal;
            }
            set
            {
                _artikal = value;
                RaisePropertyChanged("artikal");
            }
        }
        public string brojKupca
        {
            get
            {
                return _brojKupca;
            }
            set
            {
                _brojKupca = value;
                RaisePropertyChanged("brojKupca");
            }
        }
        public string imeKupca
        {
            get
            {
                return _imeKupca;
            }
            set
            {
                _imeKupca = value;
                RaisePropertyChanged("imeKupca");
            }
        }

        /// <summary>
        /// Joins the four ids with " : ". A null priDobID prints as empty, so doID 5, kupacID 7 and
        /// artID 9 give " : 5 : 7 : 9".
        /// </summary>
        public override string ToString()
        {
            return $"{this.priDobID} : {this.doID} : {kupacID} : {artID}";
        }
    }
    public class DirektnoOdvajanjeObservable<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Maps each doID to a single row, even when several rows in the list share that doID. Null
        /// rows sit under key -1.
        /// </summary>
        private System.Collections.Generic.Dictionary<int, T> _inDic = new System.Collections.Generic.Dictionary<int, T>();
        protected override void ClearItems()
        {
            // Clears the dictionary together with the list so no lookup returns a row that is
            // gone.
            base.ClearItems();
            this._inDic.Clear();
        }

        protected override void InsertItem(int index, T item)
        {
            // The key is taken before the list changes, so an item that does not implement
            // IDirektnoOdvajanjeKey throws and leaves the list untouched.
            int inKey = getKey((IDirektnoOdvajanjeKey)item);
            base.InsertItem(index, item);
            // If row A and then row B are inserted, both with doID 5, getItemByKey(5) returns B.
            if (!_inDic.ContainsKey(inKey))
            {
                _inDic.Add(inKey, item);
            }
            else
            {//"dual" stavka uvek je zadnja i treba nam puljudna informacija, od takve:
                _inDic[inKey] = item;
            }
        }
        protected override void RemoveItem(int index)
        {
            // The old row is read before removal so odindeksiraj can compare it by reference.
            T stari = base[index];
            int inKey = getKey((IDirektnoOdvajanjeKey)stari);
            // Removing first means the rescan in odindeksiraj cannot pick the departing row again.
            base.RemoveItem(index);
            odindeksiraj(stari);
        }
        protected override void SetItem(int index, T item)
        {
            int inKey = getKey((IDirektnoOdvajanjeKey)item);
            T stari = base[index];
            base.SetItem(index, item);
            odindeksiraj(stari);
            // As on insert, the index points to the row set last among rows with equal doID.
            _inDic[inKey] = item;
        }

        /// <summary>
        /// Called after a row left the list. When the index pointed to it, its doID moves to the
        /// last row that still has it, or is dropped when no such row remains.
        /// </summary>
        private void odindeksiraj(T stari)
        {
            int inKey = getKey((IDirektnoOdvajanjeKey)stari);
            // ReferenceEquals leaves the entry alone when it points to a different row with the
            // same doID. Only the row actually indexed triggers a rescan.
            if (_inDic.ContainsKey(inKey) && ReferenceEquals(_inDic[inKey], stari))
            {
                _inDic.Remove(inKey);
                // Every match overwrites the entry, so the last match in list order wins. For
                // example, if rows at positions 1 and 4 share doID 5, the entry points to position
                // 4. This costs a full pass over the list.
                foreach (T ite in this)
                {
                    if (getKey((IDirektnoOdvajanjeKey)ite) == inKey)
                    {
                        _inDic[inKey] = ite;
                    }
                }
            }
        }
        /// <summary>
        /// A missing key gives default(T), which is null for reference types, instead of an
        /// exception.
        /// </summary>
        public T getItemByKey(int key)
        {
            if (_inDic.ContainsKey(key))
            {
                return _inDic[key];
            }
            else
            {
                return default(T);
            }
        }

        /// <summary>
        /// A null keyitem is looked up under -1.
        /// </summary>
        public T getItemByKey(IDirektnoOdvajanjeKey keyitem)
        {
            int inKey = getKey(keyitem);
            if (_inDic.ContainsKey(inKey))
            {
                return _inDic[inKey];
            }
            else
            {
                return default(T);
            }
        }

        public bool ContainsByKey(int key)
        {
            return _inDic.ContainsKey(key);
        }
        public bool ContainsByKey(IDirektnoOdvajanjeKey keyitem)
        {
            int inKey = getKey(keyitem);
            return _inDic.ContainsKey(inKey);
        }

        /// <summary>
        /// Any null item maps to -1, so all null rows share one key.
        /// </summary>
        private int getKey(IDirektnoOdvajanjeKey item)
        {
            if (item != null)
            {
                return item.doID;
            }
            return -1;
        }

        /// <summary>
        /// This does nothing unless the doID is already indexed. The row the index points to is
        /// replaced.
        /// </summary>
        public void setItemByKey(T rmtItm)
        {
            int inKey = getKey((IDirektnoOdvajanjeKey)rmtItm);
            if (_inDic.ContainsKey(inKey))
            {
                // Only the indexed instance is replaced. Other rows with the same doID stay as
                // they are.
                T indeksirana = _inDic[inKey];
                for (int i = 0; i < this.Count; i++)
                {
                    var ite = base[i];
                    if (ReferenceEquals(ite, indeksirana))
                    {
                        // Assigning through the indexer runs SetItem, so the dictionary is updated
                        // and a Replace notification is raised.
                        base[i] = rmtItm;
                        break;
                    }
                }
            }
        }
    }
    public class OdvajanjeBGRConverter : IValueConverter
    {
        /// <summary>
        /// These colors are public static fields, so a change to one affects every binding that
        /// uses this converter.
        /// </summary>
        public static Color UnderColor = Colors.DarkGray;
        public static Color OkColor = Colors.DarkGreen;
        public static Color OverColor = Colors.DarkRed;
        public static Color NoColor = Colors.Violet;
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DirektnoOdvajanjeModel dom)
            {
                // odvKolicina is nullable. When it is null, both == and > are false, so the row
                // falls through to UnderColor.
                if (dom.zaOdvajanje == dom.odvKolicina)
                {
                    return OkColor;
                }
                // With zaOdvajanje 10, an odvKolicina of 8 gives OverColor and 12 gives
                // UnderColor.
                if (dom.zaOdvajanje > dom.odvKolicina)
                {
                    return OverColor;
                }
                else
                {
                    return UnderColor;
                }
            }
            else
            {
                // Any value that is not a DirektnoOdvajanjeModel, including null, gets NoColor.
                return NoColor;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The converter is one-way, so binding a value back into the model throws.
            throw new NotSupportedException();
        }
    }
}
