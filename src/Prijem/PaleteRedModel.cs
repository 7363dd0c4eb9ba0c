/*
 * Holds one pallet line as a bindable row: delivery and line identifiers, article code and
 * description, needed and taken-off quantities, load and pallet references, a time, and an
 * optional earliest and latest time. Every setter stores its field and then raises PropertyChanged
 * with the property's name, so bound views refresh on each assignment, even when the value has not
 * changed. Preostalo has no field of its own and is computed on each read, so both quantity
 * setters announce it as well.
 */
namespace SupervisorDashboards.Prijem
{
  using System;
  using System.ComponentModel;
  using System.Windows;
  using BasicUtils;
  using MSWData;
  using MSWData.DataFactories;
  using System.Data.SqlClient;
  using System.Data.Entity;
  using Annotations;

  /// <summary>
  /// Values are assigned one property at a time by whoever fills the row. There is no constructor
  /// taking them, so each assignment raises its own notification.
  /// </summary>
  public class PaleteRedModel : INotifyPropertyChanged
  {
    private int _plId;
    private int _priDobId;
    private string _brojIsporukeDob;
    private int _plArtId;
    private int _artId;
    private decimal _skinuto;
    private decimal _potrebno;
    private string _loadNumber;
    private string _palletReference;
    private DateTime _vreme;
    private DateTime? _minVremeOdv;
    private DateTime? _maxVremeOdv;
    private string _artikal;
    private string _opis;

    #region Notify Property Changed

    public event PropertyChangedEventHandler PropertyChanged;

    [NotifyPropertyChangedInvocator]
    protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
    {
      this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion

    public int plID
    {
      get
      {
        return this._plId;
      }

      set
      {
        this._plId = value;
        this.OnPropertyChanged(nameof(plID));
      }
    }

    public int priDobID
    {
      get
      {
        return this._priDobId;
      }

      set
      {
        this._priDobId = value;
        this.OnPropertyChanged(nameof(priDobID));
      }
    }

    public string brojIsporukeDob
    {
      get
      {
        return this._brojIsporukeDob;
      }

      set
      {
        this._brojIsporukeDob = value;
        this.OnPropertyChanged(nameof(brojIsporukeDob));
      }
    }

    public int plArtID
    {
      get
      {
        return this._plArtId;
      }

      set
      {
        this._plArtId = value;
        this.OnPropertyChanged(nameof(plArtID));
      }
    }

    public int ArtID
    {
      get
      {
        return this._artId;
      }

      set
      {
        this._artId = value;
        this.OnPropertyChanged(nameof(ArtID));
      }
    }

    public string Artikal
    {
      get
      {
        return this._artikal;
      }

      set
      {
        this._artikal = value;
        this.OnPropertyChanged(nameof(Artikal));
      }
    }

    public string Opis
    {
      get
      {
        return this._opis;
      }

      set
      {
        this._opis = value;
        this.OnPropertyChanged(nameof(Opis));
      }
    }

    public decimal Skinuto
    {
      get
      {
        return this._skinuto;
      }

      // Announces Preostalo after Skinuto because the remaining quantity is derived from this
      // field and would otherwise show a stale value.
      set
      {
        this._skinuto = value;
        this.OnPropertyChanged(nameof(Skinuto));
        this.OnPropertyChanged(nameof(Preostalo));
      }
    }

    public decimal Potrebno
    {
      get
      {
        return this._potrebno;
      }

      set
      {
        this._potrebno = value;
        this.OnPropertyChanged(nameof(Potrebno));
        this.OnPropertyChanged(nameof(Preostalo));
      }
    }

    /// <summary>
    /// Read-only and computed on each access as needed minus taken off, so Potrebno 10 and Skinuto
    /// 4 give 6. Taking off more than needed gives a negative value: 10 and 12 give -2.
    /// </summary>
    public decimal Preostalo
    {
      get
      {
        return this._potrebno - this._skinuto;
      }
    }

    public string LoadNumber
    {
      get
      {
        return this._loadNumber;
      }

      set
      {
        this._loadNumber = value;
        this.OnPropertyChanged(nameof(LoadNumber));
      }
    }

    public string PalletReference
    {
      get
      {
        return this._palletReference;
      }

      set
      {
        this._palletReference = value;
        this.OnPropertyChanged(nameof(PalletReference));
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
    /// Nullable, unlike Vreme, so a row can carry no earliest or latest time. The two are set
    /// independently, and nothing here checks that the minimum precedes the maximum.
    /// </summary>
    public DateTime? MinVremeODV
    {
      get
      {
        return this._minVremeOdv;
      }

      set
      {
        this._minVremeOdv = value;
        this.OnPropertyChanged(nameof(MinVremeODV));
      }
    }

    public DateTime? MaxVremeODV
    {
      get
      {
        return this._maxVremeOdv;
      }

      set
      {
        this._maxVremeOdv = value;
        this.OnPropertyChanged(nameof(MaxVremeODV));
      }
    }
  }
}
