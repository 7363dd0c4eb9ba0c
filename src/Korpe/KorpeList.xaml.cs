/*
 * Shows basket items in a grid and keeps them current by polling the database in a background
 * task. StartRefresh launches RunRefresh once, and a continuation clears runRef when the task
 * ends; StopRefresh cancels its token. The row-delete and empty-all actions stop polling, wait for
 * runRef to become null, change the database, then start polling again. RunRefresh runs off the UI
 * thread and touches ListaKorpeArtikli and StatusMessage only through Dispatcher.Invoke.
 */
using BasicUtils;
using MSWData;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using MSWData.DataFactories;

namespace SupervisorDashboards.Korpe
{
    /// <summary>
    /// Interaction logic for KorpeList.xaml
    /// </summary>
    public partial class KorpeList : UserControl
    {
        public static readonly DependencyProperty StatusMessageProperty = DependencyProperty.Register(
            nameof(StatusMessage), typeof(string), typeof(KorpeList));

        public string StatusMessage
        {
            get { return (string)GetValue(StatusMessageProperty); }
            set { SetValue(StatusMessageProperty, value); }
        }

        public static readonly DependencyProperty ListaKorpeArtikliProperty =
            DependencyProperty.Register(
                nameof(ListaKorpeArtikli), typeof(KorpeObservable<KorpeArtikliModel>), typeof(KorpeList));

        /// <summary>
        /// The bound collection that the refresh loop fills. RunRefresh captures this instance once
        /// when it starts, so a running loop does not see a later replacement of the property.
        /// </summary>
        public KorpeObservable<KorpeArtikliModel> ListaKorpeArtikli
        {
            get { return (KorpeObservable<KorpeArtikliModel>)GetValue(ListaKorpeArtikliProperty); }
            set { SetValue(ListaKorpeArtikliProperty, value); }
        }

        public static RoutedCommand DeleteRowCommand = new RoutedCommand();

        public static RoutedCommand EmptyBasketCommand = new RoutedCommand();

        /// <summary>
        /// The collection exists before InitializeComponent runs, and polling starts as soon as the
        /// control is constructed.
        /// </summary>
        public KorpeList()
        {
            StatusMessage = null;
            ListaKorpeArtikli = new KorpeObservable<KorpeArtikliModel>();
            InitializeComponent();

            StartRefresh();
        }

        /// <summary>
        /// Deletes all rows that have the selected item's kpID and pID; with no selection nothing
        /// happens. Polling is not stopped here, so the next poll sees the change through the
        /// count/version check.
        /// </summary>
        private void EmptyBasketCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            KorpeArtikliModel item = null;
            try
            {
                item = (KorpeArtikliModel)this.dgv_listaKorpi.SelectedItem;
                if (item != null)
                {
                    using (MSWEntities ent = ModelFactory.getMSWModel())
                    {
                        var ent1 = ent.KorpeArtikli.Where(i => i.pID == item.pID && i.kpID == item.kpID).ToList();
                        if (ent1.Any())
                        {
                            ent.KorpeArtikli.RemoveRange(ent1);
                            ent.SaveChanges();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.Dispatcher.Invoke(() =>
                {
                    // item?.kpID covers a failure that happens before item was assigned, such as a
                    // failed cast of the selection.
                    return StatusMessage = string.Format("Pojavio se problem prilikom pražnjenja korpe {0}. {1}",
                        item?.kpID, ExceptionProcessing.ExtractMessage(ex));
                });
            }
        }

        /// <summary>
        /// Removes each selected row matched by kpID, pID and artID, using one context and one
        /// SaveChanges per row, so rows deleted before an error stay deleted. Polling is stopped
        /// first and is restarted in finally whatever happens.
        /// </summary>
        private async void DeleteRowCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                StopRefresh();
                System.Collections.IEnumerator ie = this.dgv_listaKorpi.SelectedItems.GetEnumerator();
                while (ie.MoveNext())
                {
                    KorpeArtikliModel item = (KorpeArtikliModel)ie.Current;
                    if (item != null)
                    {
                        using (MSWEntities ent = ModelFactory.getMSWModel())
                        {
                            var ent1 = ent.KorpeArtikli.Where(i => i.pID == item.pID && i.kpID == item.kpID &&
                            i.artID == item.artID).FirstOrDefault();
                            if (ent1 != null)
                            {
                                ent.KorpeArtikli.Remove(ent1);
                                ent.SaveChanges();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.Dispatcher.Invoke(() =>
                {
                    StatusMessage = "Pojavio se problem prilikom brisanja korpi. " + ExceptionProcessing.ExtractMessage(ex);
                });
            }
            finally
            {
                // The stopped loop ends only once this handler frees the UI thread.
                int ctr = 1000;
                // Waits at most 1000 × 100 ms, about 100 s, for the continuation in StartRefresh
                // to clear runRef. StartRefresh is called after that either way.
                while (runRef != null && ctr-- > 0)
                {
                    await Task.Delay(100);
                }

                StartRefresh();
            }
        }

        /// <summary>
        /// Non-null while a refresh loop runs. StartRefresh uses it as the guard against starting a
        /// second loop, and RunRefresh also stops when it turns null.
        /// </summary>
        private Task runRef = null; // osvezavacki task
        private CancellationTokenSource cts; // source za cancel osvezavacki

        // svi zovu u dispatcher svi.
        private void StartRefresh()
        {
            // da se ne stvaraju nenadani novi taskovi ako se Start pozove
            // uzastopce mimo main threada
            if (runRef == null)
            {
                // A new source for each run, because a cancelled source stays cancelled.
                cts = new CancellationTokenSource();
                // Task.Run unwraps, so runRef stands for RunRefresh until it returns.
                runRef = Task.Run(() => RunRefresh(cts.Token), cts.Token);
                // The continuation runs however RunRefresh completes (finished, cancelled or
                // faulted). It clears runRef, which lets the waiting loops in the delete actions
                // proceed and lets StartRefresh start a new loop.
                runRef.ContinueWith<Task>((state) =>
                {
                    runRef = null;
                    return null;
                });
            }
        }

        /// <summary>
        /// Only requests cancellation; callers poll runRef to learn when the loop has actually
        /// ended. cts already exists because the constructor calls StartRefresh.
        /// </summary>
        private void StopRefresh()
        {
            cts.Cancel();
        }

        /// <summary>
        /// Polls about once per second. Each pass loads all three tables and builds a
        /// KorpeArtikliState from the basket rows. Only when that state differs from the previous
        /// one, or on the first pass, does it rebuild glavnaLista on the UI thread. Once cancelled
        /// it leaves the loop and clears the list.
        /// </summary>
        private async Task RunRefresh(CancellationToken token)
        {
            var firstPass = true;
            KorpeObservable<KorpeArtikliModel> glavnaLista = null;
            // The collection is read on the UI thread because the dependency property can only be
            // accessed there; the same instance is used for the whole run.
            this.Dispatcher.Invoke(() => glavnaLista = ListaKorpeArtikli);

            var localState = new KorpeArtikliState();

            while (!(token.IsCancellationRequested || runRef == null))
            {
                try
                {
                    using (MSWEntities context = ModelFactory.getMSWModel())
                    {
                        // EF6 allows one asynchronous operation on a context at a time, so each
                        // query is awaited before the next starts.
                        Task<List<MSWData.KorpeArtikli>> kpat = context.KorpeArtikli.AsNoTracking().ToListAsync(token);
                        await kpat;
                        Task<List<MSWData.Artikli>> at = context.Artikli.AsNoTracking().ToListAsync(token);
                        await at;
                        Task<List<MSWData.PorudzbineSignalling>> pt = context.PorudzbineSignalling.AsNoTracking().ToListAsync(token);
                        await pt;

                        // For example, with 5 rows and then one deleted, cnt becomes 4, the states
                        // differ and the list is rebuilt. An unchanged table gives an equal state,
                        // and the pass only runs updateLabel.
                        var newState = new KorpeArtikliState()
                        {
                            cnt = kpat.Result.Count,
                            ver = kpat.Result.Max(i => (SQLRowVersion)i.version)
                        };

                        if (firstPass || localState != newState)
                        {
                            localState = newState;

                            var korpeTrekingModel = ModelFactory.getKorpeTrekingModel(kpat.Result, at.Result, pt.Result).ToList();

                            // The first pass adds to the list as it stands; later passes clear it
                            // first, so each rebuild starts from empty.
                            if (!firstPass)
                            {
                                this.Dispatcher.Invoke(() => glavnaLista.Clear());
                            }

                            foreach (var itm in korpeTrekingModel)
                            {
                                // One Dispatcher.Invoke per item; each call blocks this task until
                                // the UI thread has added that item.
                                this.Dispatcher.Invoke(() => glavnaLista.Add(new KorpeArtikliModel(itm.kp, itm.art, itm.pr)));
                            }

                            // remove obsolite
                            for (var ix = glavnaLista.Count - 1; ix >= 0; ix--)
                            {
                                // Walks from the end so RemoveAt does not shift indexes still to
                                // be visited. An item whose key is not contained is removed when
                                // the key lookup finds it, and otherwise the looked-up item is
                                // added.
                                var km = glavnaLista.getItemByKey(glavnaLista[ix]);
                                bool kmpresent = false;
                                this.Dispatcher.Invoke(() => kmpresent = glavnaLista.ContainsByKey(km));

                                KorpeArtikliModel oitm = null;
                                this.Dispatcher.Invoke(() => oitm = glavnaLista.getItemByKey(km));
                                if (!kmpresent && oitm != null)
                                {
                                    // naiden brise se
                                    int i = ix;
                                    this.Dispatcher.Invoke(() => glavnaLista.RemoveAt(i));
                                }
                                else if (!kmpresent)
                                {
                                    this.Dispatcher.Invoke(() => glavnaLista.Add(km));
                                }
                            }
                        }
                    }

                    // Set only after a pass finishes without error, so a failed first pass is
                    // retried as a first pass.
                    firstPass = false;
                }
                catch (Exception ex)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        return StatusMessage = "Pojavio se problem prilikom osvežavanja liste korpi. " + ExceptionProcessing.ExtractMessage(ex);
                    });
                }

                // updateLabel runs after every pass, whether or not anything changed, and also
                // after errors.
                this.Dispatcher.Invoke(() =>
                {
                    glavnaLista.updateLabel();
                });

                try
                {
                    // Cancellation cuts the one-second wait short, so StopRefresh takes effect
                    // without waiting out the delay.
                    await Task.Delay(1000, token);
                }
                catch (TaskCanceledException)
                {
                    // StopRefresh cancelled the delay; the loop's condition ends the loop.
                }
            }

            // Leaving the loop empties the list, and the next StartRefresh refills it on its first
            // pass.
            this.Dispatcher.Invoke(() =>
            {
                glavnaLista.Clear();
            });
        }

        /// <summary>
        /// async void lets the click handler await; IsprazniKorpe catches its own exceptions.
        /// </summary>
        private async void Isprazni_Click(object sender, RoutedEventArgs e)
        {
            await IsprazniKorpe();
        }

        /// <summary>
        /// Deletes every KorpeArtikli row, not only the selected ones. Polling is stopped and
        /// waited for, up to about 100 s, before the delete.
        /// </summary>
        private async Task IsprazniKorpe()
        {
            try
            {
                StatusMessage = "Prazne se korpe...";
                this.Cursor = Cursors.Wait;

                int ctr = 1000;
                StopRefresh();
                while (runRef != null && ctr-- > 0)
                {
                    await Task.Delay(100);
                }

                using (MSWEntities ent = ModelFactory.getMSWModel())
                {
                    // RemoveRange over the set enumerates it, loading every row into the context
                    // and marking each deleted; SaveChangesAsync then sends the deletes.
                    ent.KorpeArtikli.RemoveRange(ent.KorpeArtikli);
                    await ent.SaveChangesAsync();
                }

                this.Cursor = Cursors.Arrow;
                StatusMessage = null;

                // Polling resumes once the delete has been saved, or after it failed.
                StartRefresh();
            }
            catch (Exception ex)
            {
                this.Dispatcher.Invoke(() =>
                {
                    return StatusMessage = "Pojavio se problem prilikom pražnjenja korpi. " + ExceptionProcessing.ExtractMessage(ex);
                });
                this.Cursor = Cursors.Arrow;
                StartRefresh();
            }
        }
    }
}
