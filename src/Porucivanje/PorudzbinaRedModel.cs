/*
 * Holds one line of an order as a bindable object, with quantities, article data, timestamps and a
 * version value. Every setter stores its value and raises PropertyChanged under a property name
 * written out as a string literal, so renaming a property also means editing that literal.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using MSWData;
using MSWData.Annotations;

namespace SupervisorDashboards.Porucivanje
{
	public class PorudzbinaRedModel : INotifyPropertyChanged
	{
		private int _paId;
		private int _pId;
		private int _brReda;
		private int _artId;
		private short _jmId;
		private decimal _trazeno;
		private decimal _odvojeno;
		private decimal _barkodStanje;
		private decimal _odstampano;
		private DateTime? _tlastchange;
		private DateTime? _tlastprint;
		/// <summary>
		/// Shared by version and versionbyte, which are two views of the same value.
		/// </summary>
		private SQLRowVersion _version;
		private string _opis;
		private string _artikal;
		private decimal _pikirano;

		public event PropertyChangedEventHandler PropertyChanged;

		[NotifyPropertyChangedInvocator]
		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)); }

		public int paID { get => _paId;
			set
			{
				_paId = value;
				OnPropertyChanged("paID");
			}
		}
		public int pID { get => _pId; 
			set
			{
				_pId = value;
				OnPropertyChanged("pID");
			}
		}
		public int brReda { get => _brReda;
			set
			{
				_brReda = value;
				OnPropertyChanged("brReda");
			}
		}
		public int artID { get => _artId;
			set
			{
				_artId = value;
				OnPropertyChanged("artID");
			}
		}
		public short jmID { get => _jmId;
			set
			{
				_jmId = value;
				OnPropertyChanged("jmID");
			}
		}
		public decimal trazeno { get => _trazeno;
			set
			{
				_trazeno = value;
				OnPropertyChanged("trazeno");
			}
		}
		public decimal odvojeno { get => _odvojeno;
			set
			{
				_odvojeno = value;
				OnPropertyChanged("odvojeno");
			}
		}
		public decimal barkodStanje { get => _barkodStanje;
			set
			{
				_barkodStanje = value;
				OnPropertyChanged("barkodStanje");
			}
		}
		public decimal odstampano { get => _odstampano;
			set
			{
				_odstampano = value;
				OnPropertyChanged("odstampano");
			}
		}
		public DateTime? tlastchange { get => _tlastchange;
			set
			{
				_tlastchange = value;
				OnPropertyChanged("tlastchange");
			}
		}
		public DateTime? tlastprint { get => _tlastprint;
			set
			{
				_tlastprint = value;
				OnPropertyChanged("tlastprint");
			}
		}
		public SQLRowVersion version { get => _version;
			set
			{
				_version = value;
				OnPropertyChanged("version");
			}
		}
		/// <summary>
		/// Gives null when no version is set, and otherwise the byte form held by SQLRowVersion.
		/// </summary>
		public byte[] versionbyte { get => _version?.bytevalue;
			set
			{
				// The array is turned into a SQLRowVersion by a cast, so the byte form and the
				// object form always match.
				_version = (SQLRowVersion) value;
				// Raises the change under "version", since the same field backs both properties.
				OnPropertyChanged("version");
			}
		}
		public string artikal { get => _artikal;
			set
			{
				_artikal = value;
				OnPropertyChanged("artikal");
			}
		}
		public string opis { get => _opis;
			set
			{
				_opis = value;
				OnPropertyChanged("opis");
			}
		}
		public decimal pikirano { get => _pikirano;
			set
			{
				_pikirano = value;
				OnPropertyChanged("pikirano");
			}
		}
	}
}
