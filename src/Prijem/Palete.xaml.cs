/*
 * A WPF control that lists a supplier delivery's pallet lines. Each line is one article on one
 * pallet, with its required and taken-off quantity. The Loaded event calls LoadPalete, which reads
 * the delivery header, a version summary and the rows, then starts a background loop. That loop
 * compares a fresh version summary with the stored one and reloads or partly refreshes the rows on
 * the UI thread. The import button stops the loop and shows an import control in a popup; when
 * that control signals closing, LoadPalete runs again and starts a new loop.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using BasicUtils.Interfaces;
using MSWData;
using MSWData.DataFactories;
using BasicUtils;
using System.Windows.Controls;
using System.Windows.Data;
using System.Data.SqlClient;
using System.Diagnostics;

namespace SupervisorDashboards.Prijem
{
    /// <summary>
    /// Interaction logic for Palete.xaml
    /// </summary>
    public partial class Palete : UserControl, IDisposable
    {
        /// <summary>
        /// Registered without metadata, so the value is null until a constructor assigns a new
        /// list.
        /// </summary>
        public static readonly DependencyProperty PaleteRedoviProperty =
            DependencyProperty.Register(
                nameof(PaleteRedovi),
                typeof(PaleteRedList),
                typeof(Palete)
            );

        /// <summary>
        /// Holds the rows and the version snapshot (PaleteRedoviVersion) that the change loop
        /// compares against.
        /// </summary>
        public PaleteRedList PaleteRedovi
        {
            get { return (PaleteRedList)GetValue(PaleteRedoviProperty); }
            set { SetValue(PaleteRedoviProperty, value); }
        }

        /// <summary>
        /// Copied from the delivery record on each load and handed to the import control.
        /// </summary>
        public static readonly DependencyProperty BrojIsporukeDobProperty =
            DependencyProperty.Register(
                nameof(BrojIsporukeDob),
                typeof(string),
                typeof(Palete)
            );

        public string BrojIsporukeDob
        {
            get { return (string) GetValue(BrojIsporukeDobProperty); }
            set { SetValue(BrojIsporukeDobProperty, value); }
        }

        public static readonly DependencyProperty VremeProperty =
            DependencyProperty.Register(
                nameof(Vreme),
                typeof(DateTime?),
                typeof(Palete)
            );

        public DateTime? Vreme
        {
            get { return (DateTime?) GetValue(VremeProperty); }
            set { SetValue(VremeProperty, value); }
        }

        /// <summary>
        /// Key of the delivery. While it is null LoadPalete does nothing, and every other method
        /// that reads .Value throws InvalidOperationException.
        /// </summary>
        private int? priDobID;
        /// <summary>
        /// Lock shared with WPF through EnableCollectionSynchronization for the row collection.
        /// </summary>
        private object prSyncObject = new object();
        /// <summary>
        /// While this is non-null, StartChangeMonitoring refuses to start another loop.
        /// StopChangeMonitoring clears it so that a later load can start one.
        /// </summary>
        private Task chMonitor;
        /// <summary>
        /// Replaced on each start; cancelling it ends only the loop that captured its token.
        /// </summary>
        private CancellationTokenSource cts;

        public Palete()
        {
            // The list is created and registered for synchronization before the markup is built,
            // so the property is already set when InitializeComponent runs.
            PaleteRedovi = new PaleteRedList();
            BindingOperations.EnableCollectionSynchronization(PaleteRedovi, prSyncObject);
            InitializeComponent();
        }

        /// <summary>
        /// Only stores the key; rows are loaded later, by the Loaded handler.
        /// </summary>
        public Palete(int priDobID)
        {
            PaleteRedovi = new PaleteRedList();
            BindingOperations.EnableCollectionSynchronization(PaleteRedovi, prSyncObject);
            this.priDobID = priDobID;
            InitializeComponent();
        }

        /// <summary>
        /// Lets a caller switch to another delivery. A running loop picks up the new key on its
        /// next pass, because FetchVersionData reads priDobID each time.
        /// </summary>
        public async Task LoadPalete(int priDobID)
        {
            this.priDobID = priDobID;
            await LoadPalete();
        }

        private void StartImport()
        {
            try
            {
                // The loop stays stopped while the popup is open; it only restarts through the
                // closing signal, which reloads. With no key, .Value throws and the message box
                // reports it.
                StopChangeMonitoring();
                var importPaleta = new PaleteImport(priDobID.Value);
                ((ISignalClosing)importPaleta).ClosingSignal += Palete_ClosingSignal;
                importPaleta.Vreme = Vreme;
                importPaleta.BrojIsporukeDob = BrojIsporukeDob;
                PopUcitaj.Items.Add(importPaleta);
                PopUcitaj.Visibility = Visibility.Visible;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        private void StartChangeMonitoring()
        {
            try
            {
                // The token is copied into a local, so the loop keeps watching this source even
                // after cts is replaced.
                cts = new CancellationTokenSource();
                var token = cts.Token;
                if (chMonitor == null)
                {
                    // Passing the token to Task.Run means the loop never starts if the token is
                    // already cancelled.
                    chMonitor = Task.Run(async () =>
                    {
                        // The loop tests its own token at each pass, so a later
                        // StartChangeMonitoring, which replaces cts, does not keep it running.
                        while (!token.IsCancellationRequested)
                        {
                            try
                            {
                                // The fetch runs on the pool thread. The stored version is read
                                // through the Dispatcher because the property belongs to the UI
                                // thread.
                                PaleteRedoviVersion npr = await FetchVersionData();
                                PaleteRedoviVersion opr = null;

                                await Dispatcher.InvokeAsync(() =>
                                    opr = PaleteRedovi?.PaleteRedoviVersion);

                                // opr is null until the first load stores a version; until then
                                // the loop only waits. What counts as a change depends on
                                // PaleteRedoviVersion.Equals.
                                if (opr != null && !opr.Equals(npr))
                                {
                                    // The new version is stored before the refresh, so the next
                                    // pass compares against it.
                                    await Dispatcher.InvokeAsync(() =>
                                        PaleteRedovi.PaleteRedoviVersion = npr);

                                    // Example: a new article on a pallet raises PA_Count, which
                                    // forces a full reload. A new take-off changes only PS_Count
                                    // and PS_MaxV, so just the quantities and times are synced.
                                    // After a change there is no delay before the next pass.
                                    if (opr.PT_Count != npr.PT_Count ||
                                        opr.PA_Count != npr.PA_Count ||
                                        opr.PT_MaxV != npr.PT_MaxV ||
                                        opr.PA_MaxV != npr.PA_MaxV)
                                    {
                                        await ReLoadPalete();
                                    }
                                    else
                                    {
                                        await SyncPaleteSkidanja();
                                    }

                                }
                                else
                                {
                                    await Task.Delay(500);
                                }

                                Trace.TraceInformation("Loop");
                            }
                            catch (OperationCanceledException)
                            {
                                // Only traced; the while condition then ends the loop if its token
                                // was cancelled.
                                Trace.TraceInformation("Cancelled");
                            }
                            catch (Exception e)
                            {
                                // A failed pass is traced and the loop polls again after the
                                // usual 500 ms, so a transient error does not end detection.
                                Trace.TraceError("Problem prilikom detekcije promena. " + e.ExtractMessage());
                                await Task.Delay(500);
                            }
                        }
                    }, token);
                }
                else
                {
                    // Caught just below and only traced, so a second start attempt is silent to
                    // the user.
                    throw new Exception("Nije moguće startovati detekciju promena, zato što je već startovana.");
                }

            }
            catch (Exception e)
            {
                Trace.TraceError("Problem prilikom startovanja detekcije promena. " + e.ExtractMessage());
            }
        }

        /// <summary>
        /// Reloads the rows when pallets or their articles were added, removed or changed.
        /// </summary>
        private async Task ReLoadPalete()
        {
            Trace.TraceInformation("PaleteReload");
            // Rows are queried off the UI thread and swapped in on it.
            var redovi = await UcitajRedove();
            await Dispatcher.InvokeAsync(() => ZameniRedove(redovi));
        }

        /// <summary>
        /// Sets the delivery's number and time, loads its pallet lines with the version of the
        /// data, and starts watching them for changes.
        /// </summary>
        private async Task LoadPalete()
        {
            try
            {
                if (priDobID == null)
                {
                    return;
                }

                int pdid = priDobID.Value;
                // AsNoTracking reads without change tracking. If no delivery matches, pd is null
                // and both fields become null.
                using (var ent = ModelFactory.getMSWModel())
                {
                    var pd = await ent.PrijemiDobavljaci.AsNoTracking().FirstOrDefaultAsync(i => i.priDobID == pdid);
                    BrojIsporukeDob = pd?.brojIsporukeDob;
                    Vreme = pd?.vreme;
                }

                // The version is read before the rows, so a change made in between is seen by the
                // monitor as a difference and loaded again.
                var verzija = await FetchVersionData();
                // Here the rows are replaced directly, without the Dispatcher, so this assumes
                // LoadPalete is running on the UI thread, as it does from its event handlers.
                ZameniRedove(await UcitajRedove());
                PaleteRedovi.PaleteRedoviVersion = verzija;

                // The disposedValue check keeps a load that finishes after Dispose from starting a
                // new loop.
                if (chMonitor == null && !disposedValue)
                {
                    StartChangeMonitoring();
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Nije moguće učitati palete. " + e.ExtractMessage());
            }
        }

        /// <summary>
        /// Counts and highest row versions of the delivery's pallets, pallet articles and take-offs.
        /// </summary>
        private async Task<PaleteRedoviVersion> FetchVersionData()
        {
            // Runs inside the loop's try, so a missing key is traced and retried rather than
            // ending the loop.
            int pdid = priDobID.Value;
            using (var ent = ModelFactory.getMSWModel())
            {
                var pt = ent.Palete.Where(pl => pl.priDobID == pdid);
                var pa = pt.SelectMany(pl => pl.PaleteArtikli);
                var ps = pa.SelectMany(a => a.PaleteSkidanja);

                // Six separate queries, not one snapshot. Version columns are loaded into memory
                // and their maximum taken there as SQLRowVersion values.
                return new PaleteRedoviVersion
                {
                    PT_Count = await pt.CountAsync(),
                    PA_Count = await pa.CountAsync(),
                    PS_Count = await ps.CountAsync(),
                    PT_MaxV = (await pt.Select(i => i.version).ToListAsync()).Max(v => (SQLRowVersion)v),
                    PA_MaxV = (await pa.Select(i => i.version).ToListAsync()).Max(v => (SQLRowVersion)v),
                    PS_MaxV = (await ps.Select(i => i.version).ToListAsync()).Max(v => (SQLRowVersion)v)
                };
            }
        }

        /// <summary>
        /// Updates the taken-off quantity and the first and last take-off time of the loaded rows.
        /// </summary>
        private async Task SyncPaleteSkidanja()
        {
            int pdid = priDobID.Value;
            using (var ent = ModelFactory.getMSWModel())
            {
                // Take-offs are joined to their pallet article and then to this delivery's
                // pallets. They are grouped per pallet article, giving the summed quantity and the
                // earliest and latest time.
                var skidanja = await ent.PaleteSkidanja
                    .Join(ent.PaleteArtikli, s => s.plArtID, a => a.plArtID, (s, a) => new { s, a.plID })
                    .Join(ent.Palete.Where(pl => pl.priDobID == pdid), i => i.plID, pl => pl.plID, (i, pl) => i.s)
                    .GroupBy(s => s.plArtID)
                    .Select(g => new { plArtID = g.Key, skinuto = g.Sum(s => s.kolicina), min = g.Min(s => s.vreme), max = g.Max(s => s.vreme) })
                    .ToDictionaryAsync(i => i.plArtID);

                await Dispatcher.InvokeAsync(() =>
                {
                    // A row with no entry in the dictionary gets 0 and null times, so deleted
                    // take-offs are cleared from the view.
                    foreach (var red in PaleteRedovi)
                    {
                        var ima = skidanja.TryGetValue(red.plArtID, out var sk);
                        red.Skinuto = ima ? sk.skinuto : 0;
                        red.MinVremeODV = ima ? sk.min : (DateTime?)null;
                        red.MaxVremeODV = ima ? sk.max : (DateTime?)null;
                    }
                });
            }
        }

        private async Task<List<PaleteRedModel>> UcitajRedove()
        {
            int pdid = priDobID.Value;
            using (var ent = ModelFactory.getMSWModel())
            {
                // The left join keeps a pallet article even when no article matches; its code and
                // description are then null. Rows are ordered by pallet reference, then article
                // code. The nullable casts make Sum, Min and Max over an empty set return null,
                // and Skinuto then becomes 0.
                var redovi = await (from pl in ent.Palete
                                    where pl.priDobID == pdid
                                    from pa in pl.PaleteArtikli
                                    join art in ent.Artikli on pa.artID equals art.artID into arts
                                    from art in arts.DefaultIfEmpty()
                                    orderby pl.palletReference, art.artikal
                                    select new
                                    {
                                        pl,
                                        pa,
                                        art.artikal,
                                        art.opis,
                                        skinuto = pa.PaleteSkidanja.Sum(s => (decimal?)s.kolicina),
                                        min = pa.PaleteSkidanja.Min(s => (DateTime?)s.vreme),
                                        max = pa.PaleteSkidanja.Max(s => (DateTime?)s.vreme)
                                    }).ToListAsync();

                // Mapping to PaleteRedModel happens in memory, after the query has run.
                return redovi.Select(i => new PaleteRedModel
                {
                    plID = i.pl.plID,
                    priDobID = i.pl.priDobID,
                    LoadNumber = i.pl.loadNumber,
                    PalletReference = i.pl.palletReference,
                    Vreme = i.pl.vreme,
                    plArtID = i.pa.plArtID,
                    ArtID = i.pa.artID,
                    Artikal = i.artikal,
                    Opis = i.opis,
                    Potrebno = i.pa.potrebno,
                    Skinuto = i.skinuto ?? 0,
                    MinVremeODV = i.min,
                    MaxVremeODV = i.max
                }).ToList();
            }
        }

        /// <summary>
        /// Clear-then-add replaces the whole set; callers run it on the UI thread.
        /// </summary>
        private void ZameniRedove(List<PaleteRedModel> redovi)
        {
            PaleteRedovi.Clear();
            redovi.ForEach(PaleteRedovi.Add);
        }

        /// <summary>
        /// Cancel only signals; the old loop ends at its next token check. chMonitor is cleared at
        /// once, not when that loop finishes.
        /// </summary>
        private void StopChangeMonitoring()
        {
            try
            {
                if (cts != null) cts.Cancel();
                chMonitor = null;
            }
            catch (Exception e)
            {
                Trace.TraceError("Problem prilikom zaustavljanja detekcije promena. " + e.ExtractMessage());
            }
        }
        
        /// <summary>
        /// async void, as an event handler. Awaiting the reload also restarts monitoring, because
        /// chMonitor was cleared when the import started.
        /// </summary>
        private async void Palete_ClosingSignal(object sender, EventArgs e)
        {
            PopUcitaj.Items.Clear();
            PopUcitaj.Visibility = Visibility.Hidden;
            await LoadPalete();
        }

        /// <summary>
        /// Loaded can fire more than once. Each time the rows are reloaded, but a new loop starts
        /// only while chMonitor is null.
        /// </summary>
        private async void Palete_OnLoaded(object sender, RoutedEventArgs e)
        {
            await LoadPalete();
        }

        private void UcitajButton_OnClick(object sender, RoutedEventArgs e)
        {
            StartImport();
        }
        
        #region IDisposable Support
        private bool disposedValue = false;

        /// <summary>
        /// The disposing flag is not read, and a second call does nothing because of disposedValue.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                StopChangeMonitoring();
                // Disposed after being cancelled in StopChangeMonitoring.
                cts?.Dispose();
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Не мењајте овај код. Ставите код чишћења у горе дефинисани Dispose(bool disposing).
            Dispose(true);
        }
        #endregion
    }
}
