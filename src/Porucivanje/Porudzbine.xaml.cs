/*
 * WPF control that lists order headers from the data model, shows the rows of the orders selected
 * in its grid, and puts selected orders into a named group or takes them out of one. Headers load
 * when the control is loaded and again whenever ShowSamoAktivne changes. A change of selection
 * reloads the rows, and the button opens a GrupisanjePorudzbina dialog in ctl_overlay. That
 * dialog's Sacuvaj event writes the grouping, reloads the headers and closes the overlay, while
 * Odustani only closes it. Each operation opens its own model context and reports progress or
 * errors through StatusMessage and the cursor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BasicUtils;
using MSWData;
using MSWData.DataFactories;
using Z.EntityFramework.Plus;

namespace SupervisorDashboards.Porucivanje
{
    public partial class Porudzbine : UserControl
    {
        /// <summary>
        /// Registered with a change callback, OnSelectedPorudzbinaChanged, which has an empty body.
        /// </summary>
        public static readonly DependencyProperty SelectedPorudzbinaProperty =
            DependencyProperty.Register("SelectedPorudzbina", typeof(PorudzbinaModel), typeof(Porudzbine),
                new FrameworkPropertyMetadata(OnSelectedPorudzbinaChanged));

        public PorudzbinaModel SelectedPorudzbina
        {
            get => (PorudzbinaModel)GetValue(SelectedPorudzbinaProperty);
            set => SetValue(SelectedPorudzbinaProperty, value);
        }

        /// <summary>
        /// This control's code never replaces this collection after the constructor; it only clears
        /// and refills it, so anything bound to it sees each reload on the same instance.
        /// </summary>
        public static readonly DependencyProperty PorudzbineListProperty =
            DependencyProperty.Register("PorudzbineList", typeof(ObservableCollection<PorudzbinaModel>),
                typeof(Porudzbine));

        public ObservableCollection<PorudzbinaModel> PorudzbineList
        {
            get => (ObservableCollection<PorudzbinaModel>)GetValue(PorudzbineListProperty);
            set => SetValue(PorudzbineListProperty, value);
        }

        public static readonly DependencyProperty PorudzbineRedoviProperty =
            DependencyProperty.Register("PorudzbineRedovi", typeof(ObservableCollection<PorudzbinaRedModel>),
                typeof(Porudzbine));

        public ObservableCollection<PorudzbinaRedModel> PorudzbineRedovi
        {
            get => (ObservableCollection<PorudzbinaRedModel>)GetValue(PorudzbineRedoviProperty);
            set => SetValue(PorudzbineRedoviProperty, value);
        }

        /// <summary>
        /// Defaults to true, so the first load shows only active orders. A later change reloads the
        /// list through OnSamoAktivneChanged.
        /// </summary>
        public static readonly DependencyProperty ShowSamoAktivneProperty =
            DependencyProperty.Register("ShowSamoAktivne", typeof(bool), typeof(Porudzbine),
                new FrameworkPropertyMetadata(true, OnSamoAktivneChanged));

        public bool ShowSamoAktivne
        {
            get => (bool)GetValue(ShowSamoAktivneProperty);
            set => SetValue(ShowSamoAktivneProperty, value);
        }

        public static readonly DependencyProperty IsLoadingProperty =
            DependencyProperty.Register("IsLoading", typeof(bool), typeof(Porudzbine));

        public bool IsLoading
        {
            get => (bool)GetValue(IsLoadingProperty);
            set => SetValue(IsLoadingProperty, value);
        }

        public static readonly DependencyProperty StatusMessageProperty = DependencyProperty.Register("StatusMessage",
            typeof(string), typeof(Porudzbine));

        public string StatusMessage
        {
            get => (string)GetValue(StatusMessageProperty);
            set => SetValue(StatusMessageProperty, value);
        }

        /// <summary>
        /// Both collections are created before InitializeComponent, so any binding or handler set
        /// up from the XAML finds non-null collections.
        /// </summary>
        public Porudzbine()
        {
            PorudzbineList = new ObservableCollection<PorudzbinaModel>();
            PorudzbineRedovi = new ObservableCollection<PorudzbinaRedModel>();
            InitializeComponent();
        }

        public async Task LoadPorudzbine()
        {
            try
            {
                Cursor = Cursors.Wait;
                using var db = ModelFactory.getMSWModel();

                // The list is cleared before the query is awaited, so the grid stays empty while
                // loading. If the query fails, the list stays empty and the error appears in
                // StatusMessage. It is cleared again after the await, so when two loads overlap
                // only the rows of the one that ends last stay.
                PorudzbineList.Clear();

                // The active view keeps headers whose status is below 5 and whose org unit matches
                // the session user's. A true key sorts first under OrderByDescending, so the
                // status order is 1, 2, 3, 4. Within a status, headers with no group come first,
                // because false sorts before true, and then headers are ordered by group id and
                // order number. For example, an ungrouped status-2 header comes after every
                // status-1 header but before grouped status-2 headers.
                if (ShowSamoAktivne)
                {
                    var lista = await db.PorudzbineHederi
                                 .Where(i => i.PorudzbineSignalling.orgjedID == DataProvider.Session.User.OrgJedinice && i.PorudzbineSignalling.stID < 5)
                                 .OrderByDescending(i => i.PorudzbineSignalling.stID == 1)
                                 .ThenByDescending(i => i.PorudzbineSignalling.stID == 2)
                                 .ThenByDescending(i => i.PorudzbineSignalling.stID == 3)
                                 .ThenByDescending(i => i.PorudzbineSignalling.stID == 4)
                                 .ThenBy(i => i.pgrupaID.HasValue)
                                 .ThenBy(i => i.pgrupaID).ThenBy(i => i.brojporudzbine)
                                 .Select(i => new PorudzbinaModel() { pID = i.pID, pgrupaID = i.pgrupaID, brojporudzbine = i.brojporudzbine })
                                 .ToListAsync();
                    PorudzbineList.Clear();
                    foreach (var item in lista)
                    {
                        PorudzbineList.Add(item);
                    }
                }
                else
                {
                    // The full view has no org-unit or status filter and is ordered by order
                    // number alone.
                    var lista = await db.PorudzbineHederi.OrderBy(i => i.brojporudzbine)
                                 .Select(i => new PorudzbinaModel() { pID = i.pID, pgrupaID = i.pgrupaID, brojporudzbine = i.brojporudzbine })
                                 .ToListAsync();
                    PorudzbineList.Clear();
                    foreach (var item in lista)
                        PorudzbineList.Add(item);
                }

                // Cleared only when the query succeeds, so a message from an earlier failure
                // disappears after a good load.
                StatusMessage = null;
            }
            catch (Exception e)
            {
                StatusMessage = ExceptionProcessing.ExtractMessage(e);
            }
            finally
            {
                Cursor = Cursors.Arrow;
            }
        }

        private void DodajPorudzbinu(PorudzbinaModel i)
        {
            PorudzbineList.Add(i);
        }

        /// <summary>
        /// Contains no await, so despite being async it runs to completion on the UI thread before
        /// its caller continues, and two calls never interleave.
        /// </summary>
        private async Task LoadRedove()
        {
            try
            {
                Cursor = Cursors.Wait;

                StatusMessage = "Učitavaju se redovi...";

                // Cleared before the selection is checked, so an empty selection leaves the rows
                // grid empty.
                PorudzbineRedovi.Clear();
                using (var db = ModelFactory.getMSWModel())
                {
                    if (dgv_porudzbine.SelectedItems.Count > 0)
                    {
                        // Collects the pID of every selected header, so the rows of several orders
                        // are shown together.
                        var pids = new List<int>();

                        foreach (PorudzbinaModel por in dgv_porudzbine.SelectedItems)
                        {
                            pids.Add(por.pID);
                        }

                        // The inner join to Artikli drops rows whose artID has no matching
                        // article. The query runs while the foreach enumerates it, and the results
                        // are ordered by order and then by row number. The version column is
                        // copied into versionbyte.
                        foreach (var item in db.PorudzbineRazmena.Join(db.Artikli, pr => pr.artID, art => art.artID, (pr,art)=> new {pr,art})
                                     .Where(h=> pids.Contains(h.pr.pID))
                                     .OrderBy(h=>h.pr.pID)
                                     .ThenBy(i=>i.pr.brReda)
                                     .Select(h=>new PorudzbinaRedModel()
                                     {
                                         artID = h.pr.artID,
                                         artikal = h.art.artikal,
                                         pID = h.pr.pID,
                                         paID = h.pr.paID,
                                         trazeno = h.pr.trazeno,
                                         versionbyte = h.pr.version,
                                         brReda = h.pr.brReda,
                                         odvojeno = h.pr.odvojeno,
                                         opis = h.art.opis,
                                         barkodStanje = h.pr.barkodStanje,
                                         jmID = h.pr.jmID,
                                         odstampano = h.pr.odstampano,
                                         tlastchange = h.pr.tlastchange,
                                         tlastprint = h.pr.tlastprint
                                     }))
                        {
                            PorudzbineRedovi.Add(item);
                        }
                    }

                    StatusMessage = null;
                }
            }
            catch (Exception e)
            {
                StatusMessage = ExceptionProcessing.ExtractMessage(e);
            }
            finally
            {
                Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Clears any open dialog first, so the overlay holds at most one GrupisanjePorudzbina.
        /// </summary>
        private void GrupisiPorudzbine()
        {
            try
            {
                ClearOverlay();

                // Copies the selected headers into a plain list, so the dialog keeps its own list
                // even if the grid selection changes afterwards.
                var selectedItems = new List<PorudzbinaModel>();

                foreach (PorudzbinaModel item in dgv_porudzbine.SelectedItems)
                {
                    selectedItems.Add(item);
                }

                var gp = new GrupisanjePorudzbina(selectedItems);

                gp.Sacuvaj += Gp_Sacuvaj;
                gp.Odustani += Gp_Odustani;

                gp.VerticalAlignment = VerticalAlignment.Stretch;
                gp.HorizontalAlignment = HorizontalAlignment.Stretch;

                // Limits the dialog to 90% of the control's current size; a 1000 x 600 control
                // gives at most 900 x 540.
                gp.MaxWidth = ActualWidth * 0.9;
                gp.MaxHeight = ActualHeight * 0.9;

                ctl_overlay.Items.Add(gp);
            }
            catch (Exception e)
            {
                StatusMessage = ExceptionProcessing.ExtractMessage(e);
            }
        }

        private void ClearOverlay()
        {
            if (ctl_overlay.HasItems)
            {
                // Item 0 is cast to GrupisanjePorudzbina, the only type GrupisiPorudzbine adds.
                // Its handlers are detached so that a removed dialog no longer calls back into
                // this control.
                var gp = (GrupisanjePorudzbina)ctl_overlay.Items[0];

                gp.Sacuvaj -= Gp_Sacuvaj;
                gp.Odustani -= Gp_Odustani;
            }

            ctl_overlay.Items.Clear();
        }

        private void Gp_Odustani(object sender, EventArgs e)
        {
            ClearOverlay();
        }

        private void Gp_Sacuvaj(object sender, EventArgs e)
        {
            // SacuvajGrupisanje is async void, so this handler returns at its first await. The
            // overlay is closed there, and only after a successful save.
            var gp = (GrupisanjePorudzbina)sender;

            SacuvajGrupisanje(gp.ListaRedova, gp.NazivGrupe);
        }

        private async void SacuvajGrupisanje(ObservableCollection<PorudzbinaModel> gpListaRedova, string gpNazivGrupe)
        {
            using (var db = ModelFactory.getMSWModel())
            {
                try
                {
                    Cursor = Cursors.Wait;

                    var pids = gpListaRedova.Select(i => i.pID).ToList();

                    // A deferred query that the database runs again at each use below, so it
                    // always reflects the pIDs in the dialog's list.
                    var hederi = db.PorudzbineHederi.Where(ph => pids.Contains(ph.pID));

                    //8.1.2023 batchupdate extension
                    StatusMessage = "Uklanjanje neaktivnih grupa u toku...";

                    // Before any change, every header in status 5 loses its group.
                    // Z.EntityFramework.Plus runs this as a single UPDATE in the database, without
                    // loading entities.
                    await db.PorudzbineHederi.Join(db.PorudzbineSignalling, ph => ph.pID, ps => ps.pID, (ph, ps) => new { ph, ps })
                        .Where(h => h.ph.pgrupaID != null && h.ps.stID == 5).Select(h => h.ph)
                        .UpdateAsync(i=> new PorudzbineHederi() {pgrupaID = null});

                    // A blank or whitespace-only group name means ungroup. The selected headers
                    // lose their group, and then every group left with no header is deleted.
                    if (string.IsNullOrWhiteSpace(gpNazivGrupe))
                    {
                        StatusMessage = "Razdvajanje grupe u toku...";

                        await hederi.UpdateAsync(i => new PorudzbineHederi() {pgrupaID = null});
                        await db.PorudzbineGrupe.Where(grp=>!grp.PorudzbineHederi.Any()).DeleteAsync();
                    }
                    else
                    {
                        gpNazivGrupe = gpNazivGrupe.Trim();
                        StatusMessage = "Grupisanje u toku...";

                        // Compares names in lower case, so "Grupa A" reuses an existing "grupa a"
                        // instead of creating a second group.
                        var grp = await db.PorudzbineGrupe.FirstOrDefaultAsync(i => i.naziv.ToLower() == gpNazivGrupe.ToLower());

                        if (grp == null)
                        {
                            grp = new PorudzbineGrupe() { vreme = null, naziv = gpNazivGrupe.Trim() };
                            db.PorudzbineGrupe.Add(grp);
                        }

                        // Saves before pgrupaID is read below, so a newly added group is inserted
                        // first.
                        await db.SaveChangesAsync();

                        foreach (var p in hederi)
                        {
                            p.pgrupaID = grp.pgrupaID;
                        }

                        // Writes the group id to every selected header in a single batch UPDATE.
                        await hederi.UpdateAsync(i => new PorudzbineHederi() { pgrupaID = grp.pgrupaID });
                    }

                    StatusMessage = "Osvežavava se lista...";

                    // The list is reloaded before the overlay is closed. If an error is thrown
                    // earlier, the dialog stays open with the message. LoadPorudzbine clears the
                    // status when it succeeds and leaves its error otherwise.
                    await LoadPorudzbine();
                    ClearOverlay();
                }
                catch (Exception e)
                {
                    StatusMessage = ExceptionProcessing.ExtractMessage(e);
                }
                finally
                {
                    Cursor = Cursors.Arrow;
                }
            }
        }

        private static void OnSelectedPorudzbinaChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Runs on every selection change in the headers grid.
        /// </summary>
        private async void Dgv_porudzbine_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            await LoadRedove();
        }

        /// <summary>
        /// Called only when the value actually changes, so the default does not trigger a load. The
        /// first load comes from the Loaded handler.
        /// </summary>
        private static async void OnSamoAktivneChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            await ((Porudzbine)d).LoadPorudzbine();
        }

        /// <summary>
        /// WPF can raise Loaded again when the control re-enters the visual tree, and each time the
        /// list is reloaded.
        /// </summary>
        private async void Porudzbine_OnLoaded(object sender, RoutedEventArgs e)
        {
            await LoadPorudzbine();
        }

        /// <summary>
        /// Opens the grouping dialog for the rows currently selected in the headers grid.
        /// </summary>
        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            GrupisiPorudzbine();
        }
    }
}
