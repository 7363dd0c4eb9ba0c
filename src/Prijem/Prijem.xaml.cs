/*
 * Code-behind for a user control that lists supplier deliveries with their receipt totals and, for
 * the selected delivery, its receipt lines. Loading the control calls LoadPrijeme, changing
 * SelectedPrijem reloads the lines through LoadRedove, and toggling ShowSamoAktivne reloads the
 * delivery list. A selection change in the grid recomputes CanAuthorize and CanDirectAssign. The
 * approve button writes state 1 to the signalling rows of the selected deliveries and reloads,
 * while the pallet and direct-assignment buttons raise events carrying the delivery's PriDobID for
 * the host to handle. Database errors are reported through StatusMessage rather than thrown.
 */
namespace SupervisorDashboards.Prijem
{
  using System;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.Data.Entity;
  using System.Linq;
  using System.Windows;
  using System.Windows.Controls;
  using BasicUtils;
  using MSWData.DataFactories;

  /// <summary>
  /// Interaction logic for Prijem.xaml
  /// </summary>
  public partial class Prijem : UserControl
  {
    /// <summary>
    /// Its change callback reloads the receipt lines, so setting this property, including setting
    /// it to null, is what drives the line grid.
    /// </summary>
    public static readonly DependencyProperty SelectedPrijemProperty = DependencyProperty.Register("SelectedPrijem", typeof(PrijemModel), typeof(Prijem), new FrameworkPropertyMetadata(new PropertyChangedCallback(OnSelectedPrijemChanged)));
    public static readonly DependencyProperty PrijemiProperty = DependencyProperty.Register("Prijemi", typeof(ObservableCollection<PrijemModel>), typeof(Prijem));
    public static readonly DependencyProperty PrijemiRedoviProperty = DependencyProperty.Register("PrijemiRedovi", typeof(ObservableCollection<PrijemRedModel>), typeof(Prijem));
    /// <summary>
    /// The callback reloads deliveries only once Prijemi exists, which keeps the constructor's
    /// default assignment from querying the database.
    /// </summary>
    public static readonly DependencyProperty ShowSamoAktivneProperty = DependencyProperty.Register("ShowSamoAktivne", typeof(bool), typeof(Prijem), new FrameworkPropertyMetadata(new PropertyChangedCallback(OnSamoAktivneChanged)));
    public static readonly DependencyProperty IsLoadingProperty = DependencyProperty.Register("IsLoading", typeof(bool), typeof(Prijem));
    public static readonly DependencyProperty StatusMessageProperty = DependencyProperty.Register("StatusMessage", typeof(string), typeof(Prijem));
    public static readonly DependencyProperty CanAuthorizeProperty = DependencyProperty.Register("CanAuthorize", typeof(bool), typeof(Prijem));
    public static readonly DependencyProperty CanDirectAssignProperty = DependencyProperty.Register("CanDirectAssign", typeof(bool), typeof(Prijem));

    public PrijemModel SelectedPrijem
    {
      get { return (PrijemModel)GetValue(SelectedPrijemProperty); }
      set { SetValue(SelectedPrijemProperty, value); }
    }

    public ObservableCollection<PrijemModel> Prijemi
    {
      get { return (ObservableCollection<PrijemModel>)GetValue(PrijemiProperty); }
      set { SetValue(PrijemiProperty, value); }
    }

    public ObservableCollection<PrijemRedModel> PrijemiRedovi
    {
      get { return (ObservableCollection<PrijemRedModel>)GetValue(PrijemiRedoviProperty); }
      set { SetValue(PrijemiRedoviProperty, value); }
    }

    public bool ShowSamoAktivne
    {
      get { return (bool)GetValue(ShowSamoAktivneProperty); }
      set { SetValue(ShowSamoAktivneProperty, value); }
    }

    public bool IsLoading
    {
      get { return (bool)GetValue(IsLoadingProperty); }
      set { SetValue(IsLoadingProperty, value); }
    }

    public string StatusMessage
    {
      get { return (string)GetValue(StatusMessageProperty); }
      set { SetValue(StatusMessageProperty, value); }
    }

    public bool CanAuthorize
    {
      get { return (bool)GetValue(CanAuthorizeProperty); }
      set { SetValue(CanAuthorizeProperty, value); }
    }

    public bool CanDirectAssign
    {
      get { return (bool)GetValue(CanDirectAssignProperty); }
      set { SetValue(CanDirectAssignProperty, value); }
    }

    /// <summary>
    /// Both events pass the selected delivery's PriDobID. Acting on them is left to the
    /// subscribers.
    /// </summary>
    public event EventHandler<int> PokreniPalete;
    public event EventHandler<int> PokreniDirektnoOdvajanje;

    private static void OnSelectedPrijemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      Prijem ucPrijem = (Prijem)d;

      ucPrijem.LoadRedove();
    }

    private static void OnSamoAktivneChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      Prijem ucPrijem = (Prijem)d;

      if (ucPrijem.Prijemi != null)
      {
        ucPrijem.LoadPrijeme();
      }
    }

    /// <summary>
    /// Order matters: ShowSamoAktivne is set while Prijemi is still null, so OnSamoAktivneChanged
    /// skips loading and the first load comes from Prijem_OnLoaded. The two collections exist
    /// before InitializeComponent runs, and later loads clear and refill them instead of replacing
    /// them.
    /// </summary>
    public Prijem()
    {
      this.IsLoading = true;
      this.ShowSamoAktivne = true;
      this.Prijemi = new ObservableCollection<PrijemModel>();
      this.PrijemiRedovi = new ObservableCollection<PrijemRedModel>();

      this.InitializeComponent();
    }

    /// <summary>
    /// Derives both button flags from the whole grid selection, not just SelectedPrijem.
    /// CanAuthorize needs every selected delivery at MaxstID 6, while CanDirectAssign accepts 6 or
    /// 1. For example, selecting deliveries with MaxstID 6 and 1 gives CanAuthorize false and
    /// CanDirectAssign true. With nothing selected, both flags keep their previous values.
    /// </summary>
    private void ProcessSelectionChange()
    {
      System.Collections.IList selectedItems = this.dgv_prijemi.SelectedItems;

      if (selectedItems.Count > 0)
      {
        List<PrijemModel> pms = selectedItems.Cast<PrijemModel>().ToList();

        if (pms != null && pms.Any())
        {
          this.CanAuthorize = pms.All(i => i.MaxstID == 6);

          // da li svi u stanju
          this.CanDirectAssign = pms.All(i => (i.MaxstID == 6 || i.MaxstID == 1));
        }
        else
        {
          this.CanAuthorize = false;
          this.CanDirectAssign = false;
        }
      }
    }

    /// <summary>
    /// Sets stID to 1 on every signalling row whose header belongs to one of the selected
    /// deliveries and saves them all in a single SaveChanges. It then reloads the list so the new
    /// states and versions show. If anything throws, the message goes to StatusMessage and the list
    /// is not reloaded.
    /// </summary>
    private void OdobriPrijeme()
    {
      try
      {
        System.Collections.IList selectedItems = this.dgv_prijemi.SelectedItems;

        if (selectedItems.Count > 0)
        {
          List<PrijemModel> pms = selectedItems.Cast<PrijemModel>().ToList();

          if (pms != null && pms.Any())
          {
            List<int> pdList = pms.Select(i => i.PriDobID).ToList();

            using (MSWData.MSWEntities mswe = ModelFactory.getMSWModel())
            {
              DbSet<MSWData.PrijemiSignalling> psDbSet = mswe.PrijemiSignalling;
              DbSet<MSWData.PrijemiHederi> phDbSet = mswe.PrijemiHederi;

              // Signalling rows are reached through their header's prID. The pdList.Contains call
              // becomes an IN filter on the header's priDobID in the query sent to the database.
              var psSForUpdate =
              psDbSet.Join(phDbSet, (ps => ps.prID), (ph => ph.prID), ((ps, ph) => new { ps, ph })).Where(h => pdList.Contains(h.ph.priDobID.Value)).Select(h => h.ps);

              foreach (MSWData.PrijemiSignalling ps in psSForUpdate)
              {
                ps.stID = 1;
              }

              mswe.SaveChanges();
            }

            this.LoadPrijeme();
          }
        }
      }
      catch (Exception exc)
      {
        this.StatusMessage = ExceptionProcessing.ExtractMessage(exc);
      }
    }

    /// <summary>
    /// Fills Prijemi with one row per supplier delivery: its lines, articles, needed and received
    /// totals, the lowest and highest state of its receipts and the highest row versions. With
    /// ShowSamoAktivne only deliveries with a receipt that is not finished (state 5) are listed.
    /// </summary>
    private void LoadPrijeme()
    {
      try
      {
        this.IsLoading = true;
        this.Prijemi.Clear();

        using (MSWData.MSWEntities mswe = ModelFactory.getMSWModel())
        {
          // Both queries are materialized with ToList, so all header, signalling and delivery
          // rows, and all header lines, are read into memory and grouped there rather than in SQL.
          var prijemi =
            (from ph in mswe.PrijemiHederi
             join ps in mswe.PrijemiSignalling on ph.prID equals ps.prID
             join pd in mswe.PrijemiDobavljaci on ph.priDobID equals (int?)pd.priDobID
             select new { pd, ph, ps }).ToList();

          var redovi =
            (from ph in mswe.PrijemiHederi
             join pr in mswe.PrijemiRedovi on ph.prID equals pr.prID
             select new { ph.priDobID, pr }).ToList();

          // One group per delivery, newest first by the delivery's time. A delivery with several
          // receipt headers contributes several entries to its group.
          foreach (var grp in prijemi.GroupBy(i => i.pd.priDobID).OrderByDescending(g => g.First().pd.vreme))
          {
            // A delivery is skipped only when every one of its receipts is in state 5. A single
            // receipt in any other state keeps the delivery listed.
            if (this.ShowSamoAktivne && grp.All(i => i.ps.stID == 5))
            {
              continue;
            }

            // Lines are filtered in memory for each delivery. With no lines, BrojLinija is 0 and
            // both sums are 0.
            var linije = redovi.Where(i => i.priDobID == grp.Key).Select(i => i.pr).ToList();
            var pd = grp.First().pd;

            // MinstID and MaxstID span the states of the delivery's receipts, so receipts in
            // states 1 and 6 give 1 and 6. ProcessSelectionChange later reads MaxstID.
            this.Prijemi.Add(new PrijemModel
            {
              PriDobID = pd.priDobID,
              BrojIsporukeDob = pd.brojIsporukeDob,
              Vreme = pd.vreme,
              BrojLinija = linije.Count,
              BrojArtikala = linije.Select(i => i.artID).Distinct().Count(),
              UkupnoPotrebno = linije.Sum(i => i.potrebno),
              UkupnoPrimljeno = linije.Sum(i => i.primljeno),
              MinstID = grp.Min(i => i.ps.stID),
              MaxstID = grp.Max(i => i.ps.stID),
              PdVersion = pd.version,
              PhVersion = grp.Max(i => (MSWData.SQLRowVersion)i.ph.version),
              PsVersion = grp.Max(i => (MSWData.SQLRowVersion)i.ps.version),
              PrVersion = linije.Max(i => (MSWData.SQLRowVersion)i.version)
            });
          }
        }

        // Cleared only after a successful load, so an earlier error message disappears once data
        // has been read.
        this.StatusMessage = null;
      }
      catch (Exception exc)
      {
        this.StatusMessage = ExceptionProcessing.ExtractMessage(exc);
      }
      finally
      {
        // Runs on both success and failure, so the loading flag is reset even after an exception.
        this.IsLoading = false;
      }
    }

    /// <summary>
    /// Fills PrijemiRedovi with the lines of the selected delivery's receipts.
    /// </summary>
    private void LoadRedove()
    {
      try
      {
        // Cleared before the null check, so deselecting leaves the line grid empty. A failing
        // query also leaves it empty, because rows are added only after ToList completes.
        this.PrijemiRedovi.Clear();

        if (this.SelectedPrijem == null)
        {
          return;
        }

        int priDobID = this.SelectedPrijem.PriDobID;

        using (MSWData.MSWEntities mswe = ModelFactory.getMSWModel())
        {
          // The left join with Artikli keeps lines whose article is missing. Ordering by receipt
          // number, then line number, keeps each receipt's lines together.
          var redovi =
            (from ph in mswe.PrijemiHederi
             where ph.priDobID == priDobID
             join pr in mswe.PrijemiRedovi on ph.prID equals pr.prID
             join art in mswe.Artikli on pr.artID equals art.artID into arts
             from art in arts.DefaultIfEmpty()
             orderby ph.brojPrijema, pr.brReda
             select new { ph.brojPrijema, pr, art.artikal, art.opis }).ToList();

          foreach (var red in redovi)
          {
            // The identifiers go through the constructor. The display values are set afterwards,
            // and each of those setters raises its own notification.
            this.PrijemiRedovi.Add(new PrijemRedModel(priDobID, red.pr.prID, red.pr.praID, red.pr.artID)
            {
              BrojPrijema = red.brojPrijema,
              BrojReda = red.pr.brReda,
              BrojArtikla = red.artikal,
              Artikal = red.opis,
              Potrebno = red.pr.potrebno,
              Primljeno = red.pr.primljeno,
              PR_version = red.pr.version
            });
          }
        }
      }
      catch (Exception exc)
      {
        this.StatusMessage = ExceptionProcessing.ExtractMessage(exc);
      }
    }

    private void ShowPalete()
    {
      if (this.SelectedPrijem != null)
      {
        this.OnPokreniPalete(this.SelectedPrijem.PriDobID);
      }
    }

    private void PrikaziDirektnoOdvajanje()
    {
      if (this.SelectedPrijem != null)
      {
        this.OnPokreniDirektnoOdvajanje(SelectedPrijem.PriDobID);
      }
    }

    private void Prijem_OnLoaded(object sender, RoutedEventArgs e)
    {
      this.LoadPrijeme();
    }

    private void PaleteBTN_OnClick(object sender, RoutedEventArgs e)
    {
      this.ShowPalete();
    }

    /// <summary>
    /// Exceptions thrown by PokreniPalete handlers are shown in a message box instead of reaching
    /// the click handler.
    /// </summary>
    protected void OnPokreniPalete(int priDobID)
    {
      try
      {
        this.PokreniPalete?.Invoke(this, priDobID);
      }
      catch (Exception exc)
      {
        System.Windows.MessageBox.Show("Nije moguće pokrenuti upravljanje paletama. \n\r" + exc.Message);
      }
    }

    /// <summary>
    /// Checks CanDirectAssign, which reflects the whole grid selection, before raising the event;
    /// otherwise a message box explains the refusal. Exceptions thrown by handlers are caught here
    /// and shown.
    /// </summary>
    protected void OnPokreniDirektnoOdvajanje(int priDobID)
    {
      try
      {
        if (this.CanDirectAssign)
        {
          this.PokreniDirektnoOdvajanje?.Invoke(this, priDobID);
        }
        else
        {
          System.Windows.MessageBox.Show(
            "Nije moguće pokrenuti upravljanje direktnim odvajanjem zbog toga što je prijem već u obradi na čekerskim stanicama.");
        }
      }
      catch (Exception exc)
      {
        System.Windows.MessageBox.Show("Nije moguće pokrenuti upravljanje direktnim odvajanjem. \n\r" + exc.Message);
      }
    }

    private void Dgv_prijemi_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      this.ProcessSelectionChange();
    }

    private void BtnOdobri_OnClick(object sender, RoutedEventArgs e)
    {
      this.OdobriPrijeme();
    }

    private void btn_dirOdv_Click(object sender, RoutedEventArgs e)
    {
      this.PrikaziDirektnoOdvajanje();
    }
  }
}
