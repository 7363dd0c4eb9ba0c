/*
 * Holds one order row as a bindable object for the WPF views, with customer, delivery, booking,
 * time, state and group fields. Each property keeps its value in a private field and raises
 * PropertyChanged after every set, named through CallerMemberName. Setters do not compare old and
 * new values, so assigning the same value still notifies bindings.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using MSWData;
using MSWData.Annotations;

namespace SupervisorDashboards.Porucivanje
{
	/// <summary>
	/// GrupisanjePorudzbina copies these objects into its ListaRedova, so an edit made there
	/// reaches any other view holding the same instances.
	/// </summary>
	public class PorudzbinaModel : INotifyPropertyChanged
	{
		private int _pId;
		private string _brojKupca, _imeKupca, _imepr, _imepr2, _adresapr, _adresapr2, _gradpr, _pbrojpr;
		private DateTime? _datumknj;
		private string _grupaknj;
		private DateTime? _trok;
		private string _kodJezika;
		/// <summary>
		/// The byte array fields store the array reference that is passed in, so a caller that
		/// later changes the array also changes what the model holds.
		/// </summary>
		private byte[] _phVersion;
		private string _brojPorudzbine;
		private DateTime _tzapoceto;
		private DateTime? _tpreuzeto;
		private byte _stId;
		private byte[] _psVersion;
		private int? _pgrupaId;
		private string _pgrupaNaziv;
		private byte[] _pgrupaVersion;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// CallerMemberName fills in the calling property's name, so setters call this with no
		/// argument and a renamed property keeps notifying under its new name.
		/// </summary>
		[NotifyPropertyChangedInvocator]
		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)); }

		public int pID { get => _pId;
			set
			{
				_pId = value;
				OnPropertyChanged();
			}
		}
		public string imeKupca { get => _imeKupca;
			set
			{
				_imeKupca = value;
				OnPropertyChanged();
			}
		}

		public string brojKupca { get => _brojKupca;
			set
			{
				_brojKupca = value;
				OnPropertyChanged();
			}
		}

		public string imepr { get => _imepr;
			set
			{
				_imepr = value;
				OnPropertyChanged();
			}
		}

		public string imepr2 { get => _imepr2;
			set
			{
				_imepr2 = value;
				OnPropertyChanged();
			}
		}

		public string adresapr { get => _adresapr;
			set
			{
				_adresapr = value;
				OnPropertyChanged();
			}
		}

		public string adresapr2 { get => _adresapr2;
			set
			{
				_adresapr2 = value;
				OnPropertyChanged();
			}
		}

		public string gradpr { get => _gradpr;
			set
			{
				_gradpr = value;
				OnPropertyChanged();
			}
		}

		public string pbrojpr { get => _pbrojpr;
			set
			{
				_pbrojpr = value;
				OnPropertyChanged();
			}
		}

		public DateTime? datumknj { get => _datumknj;
			set
			{
				_datumknj = value;
				OnPropertyChanged();
			}
		}

		public string grupaknj { get => _grupaknj;
			set
			{
				_grupaknj = value;
				OnPropertyChanged();
			}
		}

		public DateTime? trok { get => _trok;
			set
			{
				_trok = value;
				OnPropertyChanged();
			}
		}

		public string kodJezika { get => _kodJezika;
			set
			{
				_kodJezika = value;
				OnPropertyChanged();
			}
		}

		public byte[] phVersion { get => _phVersion;
			set
			{
				_phVersion = value;
				OnPropertyChanged();
			}
		}

		public string brojporudzbine { get => _brojPorudzbine;
			set
			{
				_brojPorudzbine = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Not nullable, so an order with no value here holds DateTime.MinValue.
		/// </summary>
		public DateTime tzapoceto { get => _tzapoceto;
			set
			{
				_tzapoceto = value;
				OnPropertyChanged();
			}
		}

		public DateTime? tpreuzeto { get => _tpreuzeto;
			set
			{
				_tpreuzeto = value;
				OnPropertyChanged();
			}
		}

		public byte stID { get => _stId;
			set
			{
				_stId = value;
				OnPropertyChanged();
			}
		}

		public byte[] psVersion { get => _psVersion;
			set
			{
				_psVersion = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Null here means the order is in no group.
		/// </summary>
		public int? pgrupaID { get => _pgrupaId;
			set
			{
				_pgrupaId = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// LoadData in GrupisanjePorudzbina reads this to preselect the group name, using the first
		/// row where it is not null.
		/// </summary>
		public string pgrupaNaziv { get => _pgrupaNaziv;
			set
			{
				_pgrupaNaziv = value;
				OnPropertyChanged();
			}
		}

		public byte[] pgrupaVersion { get => _pgrupaVersion;
			set
			{
				_pgrupaVersion = value;
				OnPropertyChanged();
			}
		}
	}
}
