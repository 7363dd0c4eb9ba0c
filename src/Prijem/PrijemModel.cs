/*
 * Bindable summary of one supplier delivery, filled by Prijem.LoadPrijeme. It holds identifiers,
 * time, line and article counts, needed and received totals, the lowest and highest receipt state,
 * and four row versions. Setters raise PropertyChanged, and each state setter announces both state
 * properties. UkupnoNedostaje is derived from the two totals on each read. The version properties
 * store SQLRowVersion values but expose byte arrays, relying on conversions between the two types,
 * and raise no notifications.
 */
namespace SupervisorDashboards.Prijem
{
  using System;
  using System.ComponentModel;
  using System.Data.Entity;
  using System.Linq.Expressions;
  using System.Windows;
  using MSWData;
  using MSWData.DataFactories;
  using BasicUtils;
  using Annotations;

  public class PrijemModel : INotifyPropertyChanged
  {
    /// <summary>
    /// Lowest and highest receipt state of the delivery. Prijem allows authorization only when the
    /// highest state is 6 for every selected delivery.
    /// </summary>
    private short _minstId;
    private short _maxstId;
    private int _priDobId;
    private string _brojIsporukeDob;
    private int _brojLinija;
    private DateTime _vreme;
    private SQLRowVersion _phVersion;
    private SQLRowVersion _psVersion;
    private SQLRowVersion _prVersion;
    private SQLRowVersion _pdVersion;
    private int _brojArtikala;
    private decimal _ukupnoPotrebno;
    private decimal _ukupnoPrimljeno;
    private decimal _ukupnoNedostaje;

    #region Notify Property Changed

    public event PropertyChangedEventHandler PropertyChanged;

    [NotifyPropertyChangedInvocator]
    protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
    {
      this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion

    /// <summary>
    /// Also announces MaxstID, so anything bound to the pair refreshes even when only one of them
    /// changes.
    /// </summary>
    public short MinstID
    {
      get
      {
        return this._minstId;
      }

      set
      {
        this._minstId = value;

        this.OnPropertyChanged(nameof(MinstID));
        this.OnPropertyChanged(nameof(MaxstID));
      }
    }

    public short MaxstID
    {
      get
      {
        return this._maxstId;
      }

      set
      {
        this._maxstId = value;

        this.OnPropertyChanged(nameof(MaxstID));
        this.OnPropertyChanged(nameof(MinstID));
      }
    }

    public int PriDobID
    {
      get
      {
        return this._priDobId;
      }

      set
      {
        this._priDobId = value;
        this.OnPropertyChanged(nameof(PriDobID));
      }
    }

    public string BrojIsporukeDob
    {
      get
      {
        return this._brojIsporukeDob;
      }

      set
      {
        this._brojIsporukeDob = value;
        this.OnPropertyChanged(nameof(BrojIsporukeDob));
      }
    }

    public int BrojLinija
    {
      get
      {
        return this._brojLinija;
      }

      set
      {
        this._brojLinija = value;
        this.OnPropertyChanged(nameof(BrojLinija));
      }
    }

    public int BrojArtikala
    {
      get
      {
        return this._brojArtikala;
      }

      set
      {
        this._brojArtikala = value;
        this.OnPropertyChanged(nameof(BrojArtikala));
      }
    }

    public decimal UkupnoPotrebno
    {
      get
      {
        return this._ukupnoPotrebno;
      }

      set
      {
        this._ukupnoPotrebno = value;
        this.OnPropertyChanged(nameof(UkupnoPotrebno));
        this.OnPropertyChanged(nameof(UkupnoNedostaje));
      }
    }

    public decimal UkupnoPrimljeno
    {
      get
      {
        return this._ukupnoPrimljeno;
      }

      set
      {
        this._ukupnoPrimljeno = value;
        this.OnPropertyChanged(nameof(UkupnoPrimljeno));
        this.OnPropertyChanged(nameof(UkupnoNedostaje));
      }
    }

    /// <summary>
    /// Needed minus received, computed on each read: 120 needed and 80 received give 40. An
    /// over-receipt gives a negative value.
    /// </summary>
    public decimal UkupnoNedostaje
    {
      get
      {
        return this._ukupnoPotrebno - this._ukupnoPrimljeno;
      }
    }

    public DateTime Vreme
    {
      get
      {
        return this._vreme;
      }

      set
      {
        this._vreme = value;
        this.OnPropertyChanged(nameof(Vreme));
      }
    }

    /// <summary>
    /// The setter raises no PropertyChanged. Get and set convert between byte[] and the stored
    /// SQLRowVersion.
    /// </summary>
    public byte[] PdVersion
    {
      get
      {
        return this._pdVersion;
      }

      set
      {
        this._pdVersion = value;
      }
    }

    public byte[] PhVersion
    {
      get
      {
        return this._phVersion;
      }

      set
      {
        this._phVersion = value;
      }
    }

    public byte[] PsVersion
    {
      get
      {
        return this._psVersion;
      }

      set
      {
        this._psVersion = value;
      }
    }

    public byte[] PrVersion
    {
      get
      {
        return this._prVersion;
      }

      set
      {
        this._prVersion = value;
      }
    }
  }
}
