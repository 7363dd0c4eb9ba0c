/*
 * Bindable receipt line filled by Prijem.LoadRedove. The four identifiers and the row version are
 * plain auto-properties without notifications, while the display fields raise PropertyChanged from
 * their setters. Nedostaje is computed from Potrebno and Primljeno, and both of those setters
 * announce it.
 */
namespace SupervisorDashboards.Prijem
{
  using System.ComponentModel;
  using System.Windows;
  using BasicUtils;
  using MSWData;
  using MSWData.DataFactories;
  using System.Linq.Expressions;
  using System.Data.SqlClient;
  using System.Data.Entity;
  using System.Runtime.CompilerServices;
  using Annotations;

  public class PrijemRedModel : INotifyPropertyChanged
  {
    private decimal _potrebno;
    private decimal _primljeno;
    private string _brojPrijema;
    private int _brojReda;
    private string _brojArtikla;
    private string _artikal;

    #region Notify Property Changed

    public event PropertyChangedEventHandler PropertyChanged;

    [NotifyPropertyChangedInvocator]
    protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
    {
      this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion

    /// <summary>
    /// Prijem sets these through the four-argument constructor. Changing them later notifies no
    /// bound view.
    /// </summary>
    public int priDobID { get; set; }
    public int prID { get; set; }
    public int praID { get; set; }
    public int artID { get; set; }

    public string BrojPrijema
    {
      get { return this._brojPrijema; }
      set
      {
        this._brojPrijema = value;
        this.OnPropertyChanged(nameof(BrojPrijema));
      }
    }
    public int BrojReda
    {
      get { return this._brojReda; }
      set
      {
        this._brojReda = value;
        this.OnPropertyChanged(nameof(BrojReda));
      }
    }
    public string BrojArtikla
    {
      get { return this._brojArtikla; }
      set
      {
        this._brojArtikla = value;
        this.OnPropertyChanged(nameof(BrojArtikla));
      }
    }
    public string Artikal
    {
      get { return this._artikal; }
      set
      {
        this._artikal = value;
        this.OnPropertyChanged(nameof(Artikal));
      }
    }
    public decimal Potrebno
    {
      get { return this._potrebno; }
      set
      {
        this._potrebno = value;
        this.OnPropertyChanged(nameof(Potrebno));
        this.OnPropertyChanged(nameof(Nedostaje));
      }
    }
    public decimal Primljeno
    {
      get { return this._primljeno; }
      set
      {
        this._primljeno = value;
        this.OnPropertyChanged(nameof(Primljeno));
        this.OnPropertyChanged(nameof(Nedostaje));
      }
    }
    public byte[] PR_version { get; set; }

    /// <summary>
    /// Needed minus received on each read, so 50 needed and 20 received give 30. It has no setter
    /// and relies on the two quantity setters to announce changes.
    /// </summary>
    public decimal Nedostaje
    {
      get
      {
        return this._potrebno - this._primljeno;
      }
    }
    /// <summary>
    /// Leaves all identifiers at 0 and all strings null.
    /// </summary>
    public PrijemRedModel()
    {
    }
    
    public PrijemRedModel(int priDobID, int prID, int praID, int artID)
    {
      this.priDobID = priDobID;
      this.prID = prID;
      this.praID = praID;
      this.artID = artID;
    }
  }
}
